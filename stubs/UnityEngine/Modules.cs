// Stand-ins for Unity's UI, EventSystems, SceneManagement and SocialPlatforms modules, and for the
// Unity IAP (Purchasing) billing service, which always answers unpaid.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public float fillAmount = 1f;
    }

    public class Text : Component
    {
        public string text;
    }

    /// <summary>
    /// The host presses a button only while it is shown and interactable.
    /// </summary>
    public class Button : Component
    {
        public bool interactable = true;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData _eventData);
    }

    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData _eventData);
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// IngameManager names this namespace; nothing in it is called.
    /// </summary>
    public static class SceneManager { }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> _callback);
    }

    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void LoadAchievements(Action<IAchievement[]> _callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }
}

namespace UnityEngine
{
    /// <summary>
    /// Hands each call to the active platform (set by PlayGamesPlatform.Activate).
    /// </summary>
    public static class Social
    {
        public static ISocialPlatform Active;

        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void LoadAchievements(Action<IAchievement[]> _callback) { Active.LoadAchievements(_callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
    }
}

namespace UnityEngine.Purchasing
{
    public class Product
    {
        public string id;
    }

    public enum PurchaseFailureReason { PaymentDeclined }

    /// <summary>
    /// Billing stand-in: nothing is paid here, so a purchase fails and no item is owned, unless a
    /// test marks it owned with SetOwned.
    /// </summary>
    public class CodelessIAPStoreListener
    {
        public static CodelessIAPStoreListener Instance { get; } = new CodelessIAPStoreListener();

        private readonly HashSet<string> owned = new HashSet<string>();

        public bool IsAlreadyBuyItem(string _productId) { return owned.Contains(_productId); }

        public void InitiatePurchase(string _productId, Action<Product> _onComplete, Action<Product, PurchaseFailureReason> _onFailed)
        {
            Product product = new Product { id = _productId };
            Debug.Log("[billing] purchase of " + _productId + (owned.Contains(_productId) ? " completed" : " declined"));
            if (owned.Contains(_productId)) _onComplete(product);
            else _onFailed(product, PurchaseFailureReason.PaymentDeclined);
        }

        public void RestoreTransactions(Action<bool> _onFinished)
        {
            Debug.Log("[billing] restore: " + owned.Count + " owned");
            _onFinished(true);
        }

        /// <summary>
        /// For tests only.
        /// </summary>
        public void SetOwned(string _productId, bool _owned)
        {
            if (_owned) owned.Add(_productId);
            else owned.Remove(_productId);
        }
    }
}

// Stand-ins for the ad service (Pritavel.ADxEvent) and the analytics services (TrackController,
// Pritavel.TapjoyEvent). Ads are always loaded and shown at once; analytics print each event.
using System;
using UnityEngine;

namespace Pritavel.ADxEvent
{
    public class ADxEvent
    {
        public static ADxEvent Instance { get; } = new ADxEvent();

        public bool IsLoadedRewaredVideo() { return true; }

        /// <summary>
        /// Calls back with an empty string: the reward was earned.
        /// </summary>
        public bool ShowRewaredVideo(Action<string> _callback)
        {
            Debug.Log("[ads] rewarded video shown");
            _callback(string.Empty);
            return true;
        }

        public bool ShowInterstitial(Action<string> _callback)
        {
            Debug.Log("[ads] interstitial shown");
            _callback("closed");
            return true;
        }

        public void LoadInterstitial() { Debug.Log("[ads] interstitial load"); }

        public void LoadRewarededVideo() { Debug.Log("[ads] rewarded video load"); }

        public void ShowBanner(bool _show) { Debug.Log("[ads] banner " + (_show ? "shown" : "hidden")); }
    }
}

namespace Pritavel
{
    public static class TapjoyEvent
    {
        public static void TrackCohort(int _index, int _value) { Debug.Log(string.Format("[tapjoy] cohort {0}: {1}", _index, _value)); }

        public static void PlacementCall(string[] _placements, bool _show) { Debug.Log("[tapjoy] placements " + string.Join(", ", _placements)); }
    }
}

public class TrackController
{
    public enum CATEGORY { GAMEPLAY, FUNNEL }

    public static TrackController Instance { get; } = new TrackController();

    public void TrackEvent(CATEGORY _category, string _action, string _label, string _text1, string _text2, long _number1, string _text3, long _number2, string _text4, long _number3)
    {
        Debug.Log(string.Format("[track] {0} {1} {2} {3}", _category, _action, _label, _text1).TrimEnd());
    }

    public void PlacementCall(string _placement, bool _show) { Debug.Log("[track] placement " + _placement); }
}

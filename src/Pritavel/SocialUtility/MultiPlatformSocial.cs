/*
 * Wraps Google Play Games sign-in, achievements and leaderboards behind one persistent singleton.
 * Start builds the client configuration, optionally with saved games, activates the platform and
 * can sign in automatically. The achievement and leaderboard UI and loading calls sign in first
 * when the user is not authenticated. They report to an optional callback with an empty string on
 * success or "Authenticate fail" on failure. Progress and score reports pass straight to the
 * platform without a sign-in check.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

namespace Pritavel.SocialUtility
{
    public class MultiPlatformSocial : MonoBehaviour
    {
        private static MultiPlatformSocial instance = null;
        public static MultiPlatformSocial Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// When set in the inspector, the configuration built in Start enables saved games.
        /// </summary>
        [SerializeField]
        private bool isEnableSave = default;
        [SerializeField]
        private bool isAutoSignIn = true;

        public bool IsAuthenticated
        {
            get
            {
                return Social.localUser.authenticated;
            }
        }

        /// <summary>
        /// The first instance is kept across scene loads. Any later copy destroys its GameObject
        /// and returns before DontDestroyOnLoad.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(this.gameObject);
                return;
            }
            DontDestroyOnLoad(this.gameObject);
        }

        void Start()
        {
            PlayGamesClientConfiguration config;
            if (isEnableSave)
            {
                config = new PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
            }
            else
            {
                config = new PlayGamesClientConfiguration.Builder().Build();
            }
            // The configuration is initialized before Activate so the activated platform uses it.
            // Activate makes Play Games the active Social implementation, which the
            // Social.localUser calls below rely on.
            PlayGamesPlatform.InitializeInstance(config);

            PlayGamesPlatform.DebugLogEnabled = true;

            PlayGamesPlatform.Activate();
            if (isAutoSignIn)
            {
                SignIn();
            }
        }

        /// <summary>
        /// The optional callback receives the authentication result after it has been logged.
        /// </summary>
        public void SignIn(System.Action<bool> callback = null)
        {
            Debug.Log("MultiPlatformSocial::SignIn()");
            Social.localUser.Authenticate(success =>
            {
                Debug.Log("MultiPlatformSocial::SignIn() success: " + success);
                if (callback != null)
                {
                    callback(success);
                }
            });
        }

        public void SignOut()
        {
            PlayGamesPlatform.Instance.SignOut();
        }

        public void LoadAchievements(System.Action<string, IAchievement[]> callback)
        {
            if (!IsAuthenticated)
            {
                // Achievements are loaded only after a successful sign-in. A failed sign-in passes
                // the error text and a null array instead.
                SignIn(success =>
                {
                    if (success)
                    {
                        Social.LoadAchievements(achievements =>
                        {
                            callback(string.Empty, achievements);
                        });
                    }
                    else
                    {
                        callback("Authenticate fail", null);
                    }
                });
            }
            else
            {
                Social.LoadAchievements(achievements =>
                {
                    callback(string.Empty, achievements);
                });
            }
        }

        /// <summary>
        /// The call is passed straight to Play Games with no sign-in check. The callback gets the
        /// platform's success flag.
        /// </summary>
        public void ReportAchievementProgress(string achievementID, float progressPercent, System.Action<bool> callback = null)
        {
            PlayGamesPlatform.Instance.ReportProgress(achievementID, progressPercent, callback);
        }

        /// <summary>
        /// The callback runs right after the UI is requested: an empty string means it was shown,
        /// and "Authenticate fail" means sign-in failed.
        /// </summary>
        public void ShowAchievementUI(System.Action<string> callback = null)
        {
            if (!IsAuthenticated)
            {
                SignIn(success =>
                {
                    if (success)
                    {
                        Social.ShowAchievementsUI();
                        if (callback != null)
                        {
                            callback(string.Empty);
                        }
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback("Authenticate fail");
                        }
                    }
                });
            }
            else
            {
                Social.ShowAchievementsUI();
                if (callback != null)
                {
                    callback(string.Empty);
                }
            }
        }

        public void ReportLeaderboardScore(string leaderboardID, int score, System.Action<bool> callback = null)
        {
            // The score is submitted without a sign-in check. The success flag is forwarded only
            // when a callback was given.
            PlayGamesPlatform.Instance.ReportScore(score, leaderboardID, success =>
            {
                if (callback != null)
                {
                    callback(success);
                }
            });
        }

        public void ShowLeaderboardUI(System.Action<string> callback = null)
        {
            if (!IsAuthenticated)
            {
                SignIn(success =>
                {
                    if (success)
                    {
                        Social.ShowLeaderboardUI();
                        if (callback != null)
                        {
                            callback(string.Empty);
                        }
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback("Authenticate fail");
                        }
                    }
                });
            }
            else
            {
                Social.ShowLeaderboardUI();
                if (callback != null)
                {
                    callback(string.Empty);
                }
            }
        }

        /// <summary>
        /// This overload opens one leaderboard by id through Play Games rather than the general
        /// Social leaderboard UI.
        /// </summary>
        public void ShowLeaderboardUI(string leaderboardID, System.Action<string> callback = null)
        {
            if (!IsAuthenticated)
            {
                SignIn(success =>
                {
                    if (success)
                    {
                        ShowLeaderboardUIEachPlatform(leaderboardID);
                        if (callback != null)
                        {
                            callback(string.Empty);
                        }
                    }
                    else
                    {
                        if (callback != null)
                        {
                            callback("Authenticate fail");
                        }
                    }
                });
            }
            else
            {
                ShowLeaderboardUIEachPlatform(leaderboardID);
                if (callback != null)
                {
                    callback(string.Empty);
                }
            }
        }

        /// <summary>
        /// This routes to Play Games only.
        /// </summary>
        private void ShowLeaderboardUIEachPlatform(string leaderboardID)
        {
            PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardID);
        }
    }
}

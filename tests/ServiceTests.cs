/*
 * Tests for the sound toggles, the no-ads purchase popup and the social sign-in service, each run
 * against a fresh GameHost. Every test drives the game through text commands passed to Execute. It
 * then checks component state, saved PlayerPrefs strings and lines written to the log. Tests that
 * restart call SecondStart and then build a second host, so the second half checks what was saved
 * before the restart rather than state kept in memory.
 */
using System.Collections.Generic;
using GooglePlayGames;
using Pritavel.SocialUtility;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ServiceTests : Fresh
{
    [Fact]
    public void MuteAndOptionTurnSoundOffAndOnAndASecondStartKeepsIt()
    {
        GameHost game = new GameHost(1, 1);
        AudioSource music = game.sound.GetComponent<AudioSource>();
        game.Execute("press mute");
        // Mute drives the volume, the music source, the sound icon and the saved string to the off
        // state in one press.
        Assert.Equal((0f, 0f, "sound_off", "off"), (game.sound.Volume, music.volume, game.ui.soundIconImg.sprite.name, PlayerPrefs.GetString(game.data.KEY_SOUND)));
        game.Execute("press option");
        // Here music plays at half volume while Volume reads 1, so the two values are asserted
        // separately.
        Assert.Equal((1f, 0.5f, true, false), (game.sound.Volume, music.volume, game.option.muteIcon[0].activeSelf, game.option.muteIcon[1].activeSelf));
        Assert.Equal("on", PlayerPrefs.GetString(game.data.KEY_SOUND));
        // This second option press turns sound off again, and the restarted host below must
        // rebuild that state from the saved value.
        game.Execute("press option");

        SecondStart();
        game = new GameHost(1, 1);
        music = game.sound.GetComponent<AudioSource>();
        // The music keeps playing at zero volume rather than stopping.
        Assert.Equal((0f, 0f, true), (game.sound.Volume, music.volume, music.isPlaying));
        Assert.Equal(("sound_off", false, true), (game.ui.soundIconImg.sprite.name, game.option.muteIcon[0].activeSelf, game.option.muteIcon[1].activeSelf));
    }

    [Fact]
    public void NoAdsPopupOpensAndClosesAndTheStoreAnswersUnpaid()
    {
        GameHost game = new GameHost(1, 1);
        game.Execute("press noads");
        Assert.True(game.ui.noadsPopup.activeSelf);
        // While the popup is open, a drag does not move the ball off z 0.
        game.Execute("drag 0 40");
        Assert.Equal(0f, game.manager.ballCtrl.transform.position.z);
        game.Execute("press close");
        Assert.False(game.ui.noadsPopup.activeSelf);
        Assert.True(game.ui.dragToStart.gameObject.activeSelf);
        game.Execute("press noads");
        // The escape key closes the popup the same way the close button does.
        game.Execute("key escape");
        Assert.False(game.ui.noadsPopup.activeSelf);

        game.Execute("press noads");
        // The default store does not own the product, so buy logs a failure, restore finishes, and
        // no-ads stays off.
        game.Execute("press buy");
        game.Execute("press restore");
        Assert.False(game.ui.noadsPopup.activeSelf);
        Assert.Contains("No ads buy failed...", log.ToString());
        Assert.Contains("Restore Finished :True", log.ToString());
        Assert.Equal((false, true, false), (game.data.noAdsActivate, game.ui.noAdsEanableBtn.activeSelf, game.ui.noAdsDisableBtn.activeSelf));
    }

    [Fact]
    public void BuyingOwnedNoAdsTurnsItOnSavesItAndHidesTheBanner()
    {
        // Ownership is reset in the finally block so that later tests see an unpaid store again.
        CodelessIAPStoreListener.Instance.SetOwned(GameHost.NoAdsProduct, true);
        try
        {
            GameHost game = new GameHost(1, 1);
            game.Execute("press noads");
            game.Execute("press buy");
            Assert.Equal((true, false, true), (game.data.noAdsActivate, game.ui.noAdsEanableBtn.activeSelf, game.ui.noAdsDisableBtn.activeSelf));
            Assert.Contains("[ads] banner hidden", log.ToString());
            // Once no-ads is active, asking to show the popup leaves it hidden.
            game.ui.SetActiveNoAdsPopup(true);
            Assert.False(game.ui.noadsPopup.activeSelf);

            SecondStart();
            game = new GameHost(1, 1);
            Assert.True(game.data.noAdsActivate);
        }
        finally
        {
            CodelessIAPStoreListener.Instance.SetOwned(GameHost.NoAdsProduct, false);
        }
    }

    [Fact]
    public void AchievementsButtonSignsInShowsThemAndWritesTheResult()
    {
        GameHost game = new GameHost(1, 1);
        // Signing out first makes the button do the sign-in itself.
        MultiPlatformSocial.Instance.SignOut();
        game.Execute("press achievements");
        Assert.True(MultiPlatformSocial.Instance.IsAuthenticated);
        // An empty startGuide text marks success.
        Assert.Equal(string.Empty, game.manager.objCtrl.startGuide.GetComponent<TextMesh>().text);
        Assert.Contains("[play games] shows the achievements", log.ToString());
    }

    [Fact]
    public void SocialSignsInAtStartAndReportsAndLoadsProgressAndScores()
    {
        new GameHost(1, 1);
        MultiPlatformSocial social = MultiPlatformSocial.Instance;
        Assert.True(social.IsAuthenticated);
        List<object> results = new List<object>();
        social.ReportAchievementProgress("first_clear", 100f, ok => results.Add(ok));
        social.SignOut();
        Assert.False(social.IsAuthenticated);
        social.LoadAchievements((error, achievements) => results.Add(error + achievements[0].id + achievements[0].percentCompleted));
        social.ReportLeaderboardScore("best", 42, ok => results.Add(ok));
        social.ShowLeaderboardUI(results.Add);
        social.ShowLeaderboardUI("best", results.Add);
        // Each callback result is traced in call order: report gives true, load gives an empty
        // error plus "first_clear" plus 100, the score report gives true, and both leaderboard
        // calls give an empty error.
        Assert.Equal(new object[] { true, "first_clear100", true, "", "" }, results);
        Assert.Contains("[play games] shows leaderboard best: 42", log.ToString());
    }

    [Fact]
    public void ARefusedSignInGivesAuthenticateFail()
    {
        // This flag makes sign-in fail for the host built next.
        PlayGamesPlatform.refuseSignIn = true;
        GameHost game = new GameHost(1, 1);
        MultiPlatformSocial social = MultiPlatformSocial.Instance;
        Assert.False(social.IsAuthenticated);
        List<string> errors = new List<string>();
        social.LoadAchievements((error, achievements) => errors.Add(error + (achievements == null)));
        social.ShowLeaderboardUI(errors.Add);
        social.ShowLeaderboardUI("best", errors.Add);
        game.Execute("press achievements");
        errors.Add(game.manager.objCtrl.startGuide.GetComponent<TextMesh>().text);
        // Each call fails with the same message, and LoadAchievements passes null achievements.
        Assert.Equal(new[] { "Authenticate failTrue", "Authenticate fail", "Authenticate fail", "Authenticate fail" }, errors);
    }
}

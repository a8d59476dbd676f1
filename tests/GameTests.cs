/*
 * Plays the game frame by frame through GameHost and checks what the player would see. That covers
 * the start and the stage loaded for it, steering and moving blocks, losing, the countdown and
 * continue, clearing a stage and resuming it after a second start, removing blocks, stage picks
 * and ads. The helpers read the ball, camera and block lines through game.manager. Ready is true
 * while the ready screen shows, which is the state between runs. Each test that sets noDead makes
 * the ball survive hits, so play can go on past blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class GameTests : Fresh
{
    private GameHost game;

    private Transform Ball { get { return game.manager.ballCtrl.transform; } }
    private Transform Cam { get { return game.manager.camCtrl.transform; } }
    private Transform Lines { get { return game.manager.objCtrl.objParent; } }
    private bool Ready { get { return game.ui.readyUI.gameObject.activeSelf; } }

    /// <summary>
    /// The piece of the block in that line and column.
    /// </summary>
    private Transform Piece(int _line, int _col)
    {
        // Lines holds one child per line. Within a line, each block is named by its column number
        // and its moving piece is that block's first child.
        Transform line = Lines.GetChild(_line);
        for (int i = 0; i < line.childCount; i++)
        {
            if (line.GetChild(i).name == _col.ToString()) return line.GetChild(i).GetChild(0);
        }
        return null;
    }

    /// <summary>
    /// A straight run on stage 1 hits the red block early in the middle column; returns when the
    /// blind waits.
    /// </summary>
    private void Die()
    {
        game.Execute("drag 0 40");
        // Waits until the blind is fully opaque, which is when its countdown is running.
        RunUntil(() => game.ui.blind.gameObject.activeSelf && game.ui.blind.GetComponent<CanvasGroup>().alpha == 1f);
    }

    [Fact]
    public void StartLoadsTheStageAndBuildsTwoPartsWithLaterLinesOff()
    {
        game = new GameHost();
        AudioSource music = game.sound.GetComponent<AudioSource>();
        Assert.Equal((1, "ingame_bgm", true, 0.5f), (game.manager.curStage, music.clip.name, music.isPlaying, music.volume));
        // The two parts of the stage are loaded from files named st01 or st02 with suffix _1 and
        // then _2, in that order.
        Assert.Matches(@"st0[12]_1.*\n.*st0[12]_2", log.ToString());
        // Two parts of 30 lines each give 60 lines, and only lines up to index 20 start switched
        // on.
        Assert.Equal(60, Lines.childCount);
        Assert.True(Lines.GetChild(20).gameObject.activeSelf);
        Assert.False(Lines.GetChild(21).gameObject.activeSelf);
        Assert.True(Ready);
        Assert.Equal(("1", 0f), (game.ui.progress.currentStage.text, game.ui.progress.barImg.fillAmount));
    }

    [Fact]
    public void DragStartsPlayAndBallAndCameraRunForward()
    {
        game = new GameHost(1, 1);
        game.manager.ballCtrl.noDead = true;
        game.Run(30);
        // Frames alone do not start play: the ball stays at z 0 until the first drag.
        Assert.Equal(0f, Ball.position.z);

        game.Execute("drag 0 40");
        game.Run(60);
        Assert.False(Ready);
        Assert.True(Ball.position.z > 20f && Cam.position.z > 10f);
        Assert.True(game.ui.progress.barImg.fillAmount > 0.1f);
        Assert.Contains("[track] FUNNEL Stage001Start", log.ToString());
        Assert.Contains("[tapjoy] cohort 0: 1", log.ToString());
    }

    [Fact]
    public void DraggingSteersWithinTheLaneAndReleaseFlicks()
    {
        game = new GameHost(1, 1);
        game.manager.ballCtrl.noDead = true;
        game.Execute("drag -700 0");
        float released = Ball.position.x;
        game.Run(30);
        // After the release the ball keeps drifting left by at least 0.1, but it stays right of
        // -7.
        Assert.InRange(Ball.position.x, -7f, released - 0.1f);

        // The ball is placed past the right limit. A drag to the right must not push it further
        // out, and a drag to the left must bring it inside.
        Ball.position = new Vector3(game.manager.xMaximum + 1f, 1f, Ball.position.z);
        game.Execute("drag 600 0");
        Assert.True(Ball.position.x <= game.manager.xMaximum + 1f);
        game.Execute("drag -600 0");
        Assert.True(Ball.position.x < game.manager.xMaximum);
    }

    [Fact]
    public void MovingBlocksMoveFromWhenTheirLineIsOnAndStopWhenHit()
    {
        game = new GameHost(2, 2);
        game.manager.ballCtrl.noDead = true;
        Transform oneDir = Piece(10, 3), later = Piece(23, 3), allDir = Piece(26, 5), spin = Piece(29, 2);
        float min = 0f, max = 0f;
        for (int i = 0; i < 150; i++)
        {
            game.Run(1);
            min = Mathf.Clamp(oneDir.position.x, -99f, min);
            max = Mathf.Clamp(oneDir.position.x, max, 99f);
        }
        Assert.InRange(min, -0.1f, 0f);
        Assert.InRange(max, 5.9f, 6.1f);
        Assert.Equal(0f, later.position.x);

        game.Execute("drag 0 20");
        game.Run(60);
        Assert.InRange(later.position.x, -6.1f, -1f);
        Assert.InRange(allDir.position.x, 3f, 9f);
        Assert.NotEqual(6f, allDir.position.x);
        float angle = spin.localEulerAngles.y;
        game.Run(10);
        // Over 10 frames the spinning block turns 15 degrees, which is 1.5 degrees a frame.
        Assert.InRange(spin.localEulerAngles.y - angle, 14.9f, 15.1f);

        // Putting the ball on the block makes it a hit. From then on the block's x freezes and it
        // falls below y -0.5.
        Ball.position = oneDir.position;
        game.Run(2);
        float hitX = oneDir.position.x;
        game.Run(30);
        Assert.Equal(hitX, oneDir.position.x);
        Assert.True(oneDir.position.y < -0.5f);
    }

    [Fact]
    public void HittingAColouredBlockLosesAndTheCountdownRestarts()
    {
        game = new GameHost(1, 1);
        game.Execute("drag 0 40");
        // Without noDead the red block in the middle column is hit. The time scale then drops
        // below 1, the white flash shows, the camera turns, and the blind appears.
        RunUntil(() => Time.timeScale < 1f, 60);
        Assert.True(game.ui.dieWhite.gameObject.activeSelf);
        RunUntil(() => Cam.localEulerAngles.y != 0f, 30);
        RunUntil(() => game.ui.blind.gameObject.activeSelf);
        Assert.Equal(("STAGE 1", "10"), (game.ui.blind.stageText.text, game.ui.blind.countText.text));
        Assert.Equal(0.7f, Time.timeScale);

        // Once the countdown runs from 10 to 0, the stage restarts as new: still stage 1, normal
        // time scale, and the ball back at z 0.
        RunUntil(() => Ready);
        Assert.Equal("0", game.ui.blind.countText.text);
        Assert.Equal((1, 1f, 0f), (game.manager.curStage, Time.timeScale, Ball.position.z));
        Assert.False(game.ui.blind.gameObject.activeSelf);
    }

    [Fact]
    public void ContinuePutsThingsBackAtThePointOfDeath()
    {
        game = new GameHost(1, 1);
        game.manager.ballCtrl.noDead = true;
        game.Execute("drag 0 40");
        RunUntil(() => Ball.position.z > 90f);
        game.manager.ballCtrl.noDead = false;
        RunUntil(() => Time.timeScale < 1f);
        float death = Ball.position.z;
        // Continue is pressed while the countdown shows 9.
        RunUntil(() => game.ui.blind.countText.text == "9");

        game.Execute("press continue");
        Assert.True(Ready && game.manager.objCtrl.best.gameObject.activeSelf);
        // After continue, the best marker sits at the point of death, with the start marker 20
        // behind it, the ball 25 behind and the camera 35 behind. That keeps the camera 10 behind
        // the ball, as at the start, where they sit at 0 and -10.
        Assert.Equal(death, game.manager.objCtrl.best.position.z);
        Assert.Equal(death - 20f, game.manager.objCtrl.start.position.z, 3);
        Assert.Equal(death - 25f, Ball.position.z, 3);
        Assert.Equal(death - 35f, Cam.position.z, 3);
        for (int line = 0; line < 60; line++)
        {
            float z = Lines.GetChild(line).position.z;
            // Every line more than 17 units behind the point of death must be emptied of blocks.
            Assert.True(z >= death - 17f || Lines.GetChild(line).childCount == 0);
        }
        Assert.True(Lines.GetChild(39).gameObject.activeSelf);
        Assert.False(Lines.GetChild(51).gameObject.activeSelf);

        // Waiting 900 frames without a drag changes nothing: the ready screen stays, the count
        // still reads 9, and the ball does not move.
        game.Run(900);
        Assert.True(Ready);
        Assert.Equal("9", game.ui.blind.countText.text);
        Assert.Equal(death - 25f, Ball.position.z, 3);
    }

    [Fact]
    public void RestartButtonOrEscapeOnTheBlindRestartsTheStage()
    {
        game = new GameHost(1, 1);
        Die();
        game.Execute("press restart");
        Assert.True(Ready);
        Assert.Equal((0f, -10f, 1f), (Ball.position.z, Cam.position.z, Time.timeScale));

        Die();
        game.Execute("key escape");
        Assert.True(Ready);
        Assert.Equal((0f, 1), (Ball.position.z, game.manager.curStage));
    }

    [Fact]
    public void PassingTheEndClearsTheStageAndTheNextStartResumesThere()
    {
        game = new GameHost(1, 1);
        game.Execute("drag -700 0");
        RunUntil(() => game.manager.curStage == 2, 700);
        Assert.Contains("[track] GAMEPLAY StageAnyClear 1 0", log.ToString());
        // The clear placement is tracked just before the app-launch placement.
        Assert.Contains("[track] placement ClearAny\n[track] placement AppLaunch", log.ToString());
        Assert.Equal(2, PlayerPrefs.GetInt(game.data.KEY_LAST_STAGE));
        game.Run(90);
        // The next stage's ready screen comes after more than 90 frames and within 110.
        Assert.False(Ready);
        RunUntil(() => Ready, 20);
        Assert.Equal(("2", 0f), (game.ui.progress.currentStage.text, Ball.position.z));

        SecondStart();
        game = new GameHost(1, 1);
        // The last stage was saved to PlayerPrefs, so a second start opens at stage 2.
        Assert.Equal(2, game.manager.curStage);
    }

    [Fact]
    public void BlocksBehindTheCameraAndFallenOnesAreRemoved()
    {
        game = new GameHost(2, 2);
        game.manager.ballCtrl.noDead = true;
        Transform hit = Piece(10, 3);
        Ball.position = hit.position;
        RunUntil(() => hit == null, 200);
        Assert.NotNull(Lines.GetChild(10).GetChild(0));

        game.Execute("drag 0 40");
        game.Run(150);
        Assert.True(Cam.position.z - 15f > Lines.GetChild(6).position.z);
        Assert.Equal(0, Lines.GetChild(6).childCount);
        Assert.Equal(3, Lines.GetChild(14).childCount);
    }

    [Fact]
    public void TheFpsTextCountsFramesAndTheTrailSwings()
    {
        game = new GameHost(1, 1);
        Transform trail = Ball.GetChild(1);
        float min = 0f, max = 0f;
        for (int i = 0; i < 130; i++)
        {
            game.Run(1);
            min = Mathf.Clamp(trail.localPosition.x, -99f, min);
            max = Mathf.Clamp(trail.localPosition.x, max, 99f);
        }
        Assert.Matches("^FPS : (59|60|61)$", game.fpsText.text);
        // The ball's second child, the trail, swings to about ±0.11 on x.
        Assert.InRange(min, -0.13f, -0.09f);
        Assert.InRange(max, 0.09f, 0.13f);
    }

    [Fact]
    public void PrevAndNextLoadTheStageBeforeOrAfterNeverBelowOne()
    {
        game = new GameHost(1, 1);
        // Prev on stage 1 stays on stage 1.
        game.Execute("press prev");
        Assert.Equal(1, game.manager.curStage);
        game.Execute("press next");
        game.Execute("press next");
        Assert.Equal((3, "3"), (game.manager.curStage, game.ui.progress.currentStage.text));
        game.Execute("press prev");
        Assert.Equal(2, game.manager.curStage);
        Assert.True(Ready);
    }

    [Fact]
    public void HiddenButtonsDoNothingAndUnknownCommandsPrintUsage()
    {
        game = new GameHost(1, 1);
        game.Execute("press restart");
        game.Execute("press buy");
        game.Execute("jump");
        game.Execute("press nothing");
        game.Execute("run x");
        // Hidden buttons print "is not shown", and the three unknown commands each print the usage
        // text that contains "run N".
        Assert.Contains("restart is not shown\nbuy is not shown\nusage: ", log.ToString());
        Assert.Equal(3, log.ToString().Split("usage: run N").Length - 1);
    }

    [Fact]
    public void LineGroupsSwitchOnWhenTheBallReachesTheirTrigger()
    {
        game = new GameHost(1, 1);
        game.manager.ballCtrl.noDead = true;
        game.Execute("drag 0 10");
        RunUntil(() => Lines.GetChild(29).gameObject.activeSelf, 120);
        // Lines up to 29 switch on when the ball reaches z 10, and lines up to 39 when it reaches
        // z 40.
        Assert.InRange(Ball.position.z, 10f, 10.5f);
        Assert.False(Lines.GetChild(30).gameObject.activeSelf);
        RunUntil(() => Lines.GetChild(39).gameObject.activeSelf, 200);
        Assert.InRange(Ball.position.z, 40f, 40.5f);
        Assert.False(Lines.GetChild(40).gameObject.activeSelf);

        string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(folder, "Resources", "MapData"));
        // SecondStart resets only the objects and PlayerPrefs, so the next host still reads the
        // stage files from this temporary folder.
        Application.dataPath = folder;
        Util.SaveBinaryDataList(new List<FieldTileData>(new FieldTileData[5 * 7]), "/Resources/MapData/", "st01_1");
        Util.SaveBinaryDataList(new List<FieldTileData>(new FieldTileData[30 * 7]), "/Resources/MapData/", "st01_2");
        SecondStart();
        game = new GameHost(1, 1);
        game.Execute("drag 0 10");
        RunUntil(() => Lines.GetChild(34).gameObject.activeSelf, 200);
        Assert.Equal(35, Lines.childCount);
        Directory.Delete(folder, true);
    }

    [Fact]
    public async Task StagePicksSkipRecentOnesAndTheHistoryNeverStarves()
    {
        game = new GameHost();
        ObjectControl objects = game.manager.objCtrl;
        MethodInfo pick = typeof(ObjectControl).GetMethod("GetRandomStage", BindingFlags.Instance | BindingFlags.NonPublic);
        int[] picks = new int[41];
        // The draws run on a worker task, so a pick that never returns fails the 5-second check
        // instead of hanging the test.
        Task draw = Task.Run(() =>
        {
            for (int i = 0; i < picks.Length; i++) picks[i] = (int)pick.Invoke(objects, new object[] { 1 });
        });
        Assert.Same(draw, await Task.WhenAny(draw, Task.Delay(5000)));
        for (int i = 1; i < picks.Length; i += 2)
        {
            // No two draws in a pair are the same. With 20 pairs, the counts below of 21 and 20
            // mean each pair holds exactly one draw equal to the first: 1 + 20 = 21.
            Assert.NotEqual(picks[i], picks[i + 1]);
        }
        Assert.Equal(new[] { 21, 20 }, new[] { Array.FindAll(picks, p => p == picks[0]).Length, Array.FindAll(picks, p => p != picks[0]).Length });
    }

    [Fact]
    public void EverySecondLossOrWinCallsAnInterstitialUnlessNoAds()
    {
        game = new GameHost(1, 1);
        Die();
        game.Execute("press restart");
        // The first loss shows no interstitial, and the second shows one; a Split length of 2
        // means one occurrence.
        Assert.DoesNotContain("[ads] interstitial shown", log.ToString());
        Die();
        game.Execute("press restart");
        Assert.Equal(2, log.ToString().Split("[ads] interstitial shown").Length);

        game.Execute("drag -700 0");
        RunUntil(() => Ready && game.manager.curStage == 2, 800);
        Assert.Equal(1, PlayerPrefs.GetInt(game.data.KEY_WIN_COUNT));
        // After the ad and a win, the win count is 1 and the lose count reads 0.
        Assert.Equal(0, PlayerPrefs.GetInt(game.data.KEY_LOSE_COUNT));

        // With no-ads set, the next win prints the no-ads message, and the interstitial count
        // stays at one.
        game.data.SetNoAds(true);
        game.Execute("drag -700 0");
        RunUntil(() => Ready && game.manager.curStage == 3, 800);
        Assert.Contains("Noads Activate. Interstitial ads not showing", log.ToString());
        Assert.Equal(2, log.ToString().Split("[ads] interstitial shown").Length);
    }
}

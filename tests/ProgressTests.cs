/*
 * Checks settings and progress kept in the saved preferences: sound, night mode, the best score
 * reported to the leaderboard, link buttons and the related-games panel. It also checks that coins
 * and help flags survive Player.Restart on the same preferences file.
 */
using Xunit;

public class ProgressTests
{
    [Fact]
    public void MuteSwitchesTheSoundButtonsAndSilences()
    {
        Player.Start("demowatched=1");
        var screen = Player.Do("click UIMuteUnmute");
        Assert.Contains("TitleSoundOff", screen);
        Assert.DoesNotContain("TitleSoundOn", screen);
        Assert.Contains("muted=1", Player.Prefs());
        // When muted, placing a tile prints no sound line, and the pause panel shows the sound-off
        // button.
        screen = Player.Do("click UIStartGame", "drag 2 -2 2 1.25", "click UIPause");
        Assert.DoesNotContain("[sound]", screen);
        Assert.Contains("PauseSoundOff", Player.Shown(screen));
        Assert.Contains("PauseSoundOn", Player.Shown(Player.Do("click UIMuteUnmute")));
    }

    [Fact]
    public void NewPlayersStartAtNightAndTheSwitchShowsTheOtherButton()
    {
        var screen = Player.Start();
        // With no preferences the game starts at night, showing the sun button; switching saves
        // nightmode=0.
        Assert.Contains("SunButton", screen);
        Assert.DoesNotContain("MoonButton", screen);
        screen = Player.Do("click UISwitchDayNight");
        Assert.Contains("MoonButton", screen);
        Assert.DoesNotContain("SunButton", screen);
        Assert.Contains("nightmode=0", Player.Prefs());
    }

    [Fact]
    public void GameOverReportsABestScoreToTheLeaderboard()
    {
        Player.Start("demowatched=1 bestscore=2");
        Player.Do("click UIStartGame");
        Player.Board(".....", ".....", ".....", "11...", ".....");
        Player.Deal(1);
        Player.Do("drag 2 -2 2 0.25");
        // Merging three 1s scores 3, over the saved best of 2, so game over reports it to
        // best_score. The next game's 0 does not beat 3 and reports nothing.
        Assert.Contains("[social] score 3 reported to best_score", Player.FillTheBoard());
        Player.Do("click UIRestartGame");
        Assert.DoesNotContain("[social]", Player.FillTheBoard());
        // The leaderboard lists the scores reported during this run, best first.
        Assert.Contains("[social] best_score: 3", Player.Do("click UIShowLeaderboard"));
    }

    [Fact]
    public void LinksOpenTheirPages()
    {
        Player.Start();
        var screen = Player.Do("click ShowPP", "click UIRateIt", "click UIPapersIO");
        Assert.Contains("[url] https://privacy.example/policy", screen);
        Assert.Contains("[url] market://details?id=com.example.dominoes", screen);
        Assert.Contains("[url] market://details?id=com.example.puzzle", screen);
    }

    [Fact]
    public void RelatedGamesShowAfterAFinishedGame()
    {
        Player.Start("demowatched=1");
        Player.Do("click UIStartGame");
        // The related games stay hidden on the continue panel and show once the player goes home.
        Assert.DoesNotContain("RelatedGames1", Player.FillTheBoard());
        Assert.Contains("RelatedGames1", Player.Do("click UIBackHome"));
    }

    [Fact]
    public void ProgressHoldsAcrossARestart()
    {
        Player.Start("demowatched=1 coins=40");
        // One run sets every flag: mute, day mode, trash help seen and demo seen. It then merges
        // for 3 coins and 3 points and reaches a game over, which saves them.
        Player.Do("click UIMuteUnmute", "click UISwitchDayNight", "click UIStartGame", "click UITrashFigure",
            "click ShowExplosionDemo", "click UIHideExplosionDemo");
        Player.Board(".....", ".....", ".....", "11...", ".....");
        Player.Deal(1);
        Player.Do("drag 2 -2 2 0.25");
        Player.FillTheBoard();

        var screen = Player.Restart();
        // 40 + 3 = 43 coins and a best of 3 survive the restart, and the score starts at 0.
        Assert.Contains("CoinsTextTitle=43 ScoreTextTitle=0 BestScoreTextTitle=3", screen);
        Assert.Contains("MoonButton", screen);
        Assert.Contains("TitleSoundOff", screen);
        screen = Player.Do("click UIStartGame");
        // The new game shows no hand or trash help, and a placed 7 shows no black-hole help, since
        // the preferences mark each one as seen.
        Assert.DoesNotContain("Hand", screen);
        Assert.DoesNotContain("TrashHelp", screen);
        Player.Deal(7);
        Assert.DoesNotContain("BlackHoleHelp", Player.Do("drag 2 -2 0 3.25"));
    }

    [Fact]
    public void CoinsFromAVideoHoldAfterAQuit()
    {
        Player.Start("", AdConfigServer.Serve("video:v1"));
        // The video pays 100 coins from 0, and escape on the title quits; Restart reads the coins
        // back from the same preferences file.
        Player.Do("click UIRewardedVideoForCoins", "key escape");
        Assert.Contains("CoinsTextTitle=100 ", Player.Restart());
    }
}

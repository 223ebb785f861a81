/*
 * xUnit tests that drive the game through a text harness: Player.Start launches it, optionally
 * with saved state, Player.Do sends one input and returns the rendered screen as text, and
 * assertions match substrings of that text. The second test needs the tutorial-finished state to
 * outlast Player.Restart.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void TitleShowsSavedCoinsAndBest()
    {
        // Saved values come as space-separated key=value pairs; the current score still shows 0.
        var screen = Player.Start("coins=250 bestscore=40");
        Assert.Contains("shown: UITitlePanel", screen);
        Assert.Contains("texts: CoinsTextTitle=250 ScoreTextTitle=0 BestScoreTextTitle=40", screen);
        // Start-up must carry on when the config request reports offline.
        Assert.Contains("[www] http://config.example/ads/ads.com.example.dominoes.php: offline", screen);
    }

    [Fact]
    public void TutorialRunsFromFirstFigureToEndOnce()
    {
        Player.Start();
        var screen = Player.Do("click UIStartGame");
        Assert.Contains("Hand Highlight1", screen);
        Assert.Contains("next: single 1", screen);
        Assert.Contains("next: double 2-1, the 2 left", Player.Do("drag 2 -2 2 1.25"));
        screen = Player.Do("drag 2 -2 1.5 0.25");
        Assert.Contains("1 | . 2 1 . .", screen);
        Assert.Contains("next: double 1-2, the 1 left", screen);
        // Tapping the held double turns it, so the 1 moves from left to top.
        Assert.Contains("next: double 1-2, the 1 on top", Player.Do("tap 2 -2"));
        screen = Player.Do("drag 2 -2 3 0.75");
        Assert.Contains("2 | . . . 2 .", screen);
        Assert.Contains("1 | . 2 . 2 .", screen);
        Assert.Contains("CoinsTextGame=3 ScoreTextGame=3", screen);
        Assert.Contains("Trash", screen);
        Assert.Contains("VideoAdsButton2x", screen);
        // With the last tutorial figure placed, the hand hint is gone.
        Assert.DoesNotContain("Hand", screen);
        Assert.Contains("next: ", screen);

        // Restart keeps the finished tutorial, so a second start shows no hand or highlight.
        Player.Restart();
        screen = Player.Do("click UIStartGame");
        Assert.DoesNotContain("Hand", screen);
        Assert.DoesNotContain("Highlight", screen);
    }
}

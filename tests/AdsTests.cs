/*
 * Checks the game's ad handling end to end. Each test serves a comma-separated list of key:id
 * pairs from AdConfigServer, starts the game through Player on that address, and reads the printed
 * ad and analytics lines and the line of shown buttons. Start serves banner, two interstitial and
 * video ids unless a test passes its own list.
 */
using Xunit;

public class AdsTests
{
    private const string Ids = "banner:b1,int1:i1,int2:i2,video:v1";

    private static string Start(string prefs = "", string ids = Ids)
    {
        return Player.Start(prefs, AdConfigServer.Serve(ids));
    }

    [Fact]
    public void IdsFromTheConfigServerShowTheBannerAndTheVideoButton()
    {
        var screen = Start();
        // The game requests this path from the config server, and the server records it as
        // LastPath.
        Assert.Equal("/ads/ads.com.example.dominoes.php", AdConfigServer.LastPath);
        Assert.Contains("[analytics] flex_ads", screen);
        Assert.Contains("[ads] banner b1 shown", screen);
        Assert.Contains("VideoAdsButton ", Player.Shown(screen));
    }

    [Fact]
    public void ParsingSkipsUnknownKeysAndStopsAtAMalformedEntry()
    {
        // The unknown key size is skipped and the banner id kept, but int1 has no colon, so
        // parsing ends there and the video id after it is never read.
        var screen = Start("", "size:big,banner:b1,int1,video:v1");
        Assert.Contains("[ads] banner b1 shown", screen);
        Assert.DoesNotContain("flex_ads", screen);
        Assert.DoesNotContain("VideoAdsButton ", Player.Shown(screen));

        // Nothing listens on loopback port 1, so the config request fails and no ad is shown.
        screen = Player.Start("", "http://127.0.0.1:1");
        Assert.DoesNotContain("[ads]", screen);
        Assert.DoesNotContain("VideoAdsButton ", Player.Shown(screen));
    }

    [Fact]
    public void VideoForCoinsPaysOnlyWhenLoaded()
    {
        // With no video id there is no video button. Clicking the video buttons anyway pays
        // nothing: coins stay 5, and the in-game double-coins mark never appears.
        var screen = Start("coins=5", "banner:b1,int1:i1,int2:i2");
        Assert.DoesNotContain("VideoAdsButton ", Player.Shown(screen));
        screen = Player.Do("click UIRewardedVideoForCoins", "click UIStartGame", "click UIRewardedVideoFor2xOneGame");
        Assert.DoesNotContain("[ads] rewarded", screen);
        Assert.Contains("CoinsTextTitle=5 ", screen);
        Assert.DoesNotContain("CoinsX2TextGame", Player.Shown(screen));
    }

    [Fact]
    public void VideoAfterAVideoDoublesCoinsThroughARevive()
    {
        Start("demowatched=1 coins=500");
        // The coin video adds 100: 500 + 100 = 600.
        Assert.Contains("CoinsTextTitle=600 ", Player.Do("click UIRewardedVideoForCoins"));
        var screen = Player.Do("click UIStartGame", "click UIRewardedVideoFor2xOneGame");
        Assert.Contains("[ads] rewarded video v1 shown", screen);
        Assert.Contains("CoinsX2TextGame", screen);
        Assert.DoesNotContain("VideoAdsButton2x", Player.Shown(screen));
        Player.Board(".....", ".....", ".....", "11...", ".....");
        Player.Deal(1);
        // Three 1s merge for 3 coins, doubled for this game: 600 + 6 = 606.
        Assert.Contains("CoinsTextGame=606", Player.Do("drag 2 -2 2 0.25"));

        Player.FillTheBoard();
        // Three 7s and six tiles around them, all doubled.
        Assert.Contains("CoinsTextGame=124", Player.Do("click UIContinueForCoins"));
        Player.FillTheBoard();
        // After the revive this game over goes to the title, and the next game starts without
        // doubled coins.
        Assert.DoesNotContain("CoinsX2TextGame", Player.Shown(Player.Do("click UIStartGame")));
    }

    [Fact]
    public void VideoRevives()
    {
        Start("demowatched=1");
        Player.Do("click UIStartGame");
        Player.FillTheBoard();
        var screen = Player.Do("click UIContinueAfterVideo");
        Assert.Contains("[ads] rewarded video v1 shown", screen);
        // A watched video revives the game: cells explode and the continue panel closes.
        Assert.Contains("[sound] Exploded", screen);
        Assert.DoesNotContain("ContinuePanel", screen);
    }

    [Fact]
    public void InterstitialsShowWhereTheGameLeavesUntilAdsAreRemoved()
    {
        Start("demowatched=1");
        Player.Do("click UIStartGame");
        // The first game over shows the interstitial with id i2. Leaving later, by going home, by
        // restarting from pause or through another game over, shows i1's. Going home from the
        // panel right after an interstitial shows none.
        Assert.Contains("[ads] interstitial i2 shown", Player.FillTheBoard());
        Assert.DoesNotContain("[ads]", Player.Do("click UIBackHome"));
        Assert.Contains("[ads] interstitial i1 shown", Player.Do("click UIStartGame", "click UIBackHome"));
        Assert.Contains("[ads] interstitial i1 shown", Player.Do("click UIStartGame", "click UIPause", "click UIRestartGame"));
        Assert.Contains("[ads] interstitial i1 shown", Player.FillTheBoard());

        // noads=1 in the saved preferences drops the banner and every interstitial.
        var screen = Start("demowatched=1 noads=1");
        Assert.DoesNotContain("[ads] banner", screen);
        Player.Do("click UIStartGame");
        Assert.DoesNotContain("[ads]", Player.FillTheBoard());
        Assert.DoesNotContain("[ads]", Player.Do("click UIStartGame", "click UIBackHome"));
    }
}

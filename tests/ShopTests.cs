using UnityEngine.Purchasing;
using Xunit;

public class ShopTests
{
    [Fact]
    public void ShopShowsStorePricesAndTheStoreDeclinesPayment()
    {
        Player.Start("coins=7");
        var screen = Player.Do("click UIOpenStore");
        Assert.Contains("PopupShop", screen);
        Assert.Contains("StorePrice1=$0.99 StorePrice2=$1.99 StorePrice3=$4.99 StorePrice4=$9.99 StorePrice5=$2.99 StorePrice6=$3.99", screen);
        // UIPurchaseCoins takes the pack number as its argument, here pack 4.
        screen = Player.Do("click UIPurchaseCoins 4", "click UIPurchaseDoubleCoins", "click UIProposeRemoveAds");
        Assert.Contains("Purchase of coins4 failed: PaymentDeclined", screen);
        Assert.Contains("Purchase of doublecoins failed: PaymentDeclined", screen);
        Assert.Contains("Purchase of removeads failed: PaymentDeclined", screen);
        // Declined purchases grant nothing: coins stay 7, both offer buttons remain, and no flag
        // is saved as 1.
        Assert.Contains("CoinsTextTitle=7 ", screen);
        Assert.Contains("PopupShop SunButton RemoveAdsButton DoubleCoinsButton", Player.Shown(screen));
        Assert.DoesNotContain("=1", Player.Prefs());
        Assert.DoesNotContain("PopupShop", Player.Shown(Player.Do("close PopupShop")));
    }

    [Fact]
    public void PaidPurchasesGrantAndHoldAfterARestart()
    {
        Player.Start("demowatched=1", AdConfigServer.Serve("banner:b1,int1:i1,int2:i2,video:v1"));
        UnityPurchasing.Pays = true;
        var screen = Player.Do("click UIOpenStore", "click UIPurchaseCoins 3");
        // Pack 3 grants 10000 coins from 0 and closes the shop.
        Assert.Contains("CoinsTextTitle=10000 ", screen);
        Assert.DoesNotContain("PopupShop", Player.Shown(screen));
        screen = Player.Do("click UIPurchaseDoubleCoins", "click UIProposeRemoveAds");
        // Removing ads hides the banner at once, and both bought offers drop their buttons and are
        // saved.
        Assert.Contains("[ads] banner b1 hidden", screen);
        Assert.DoesNotContain("RemoveAdsButton", Player.Shown(screen));
        Assert.DoesNotContain("DoubleCoinsButton", Player.Shown(screen));
        Assert.Contains("noads=1", Player.Prefs());
        Assert.Contains("doublecoins=1", Player.Prefs());

        Player.Do("click UIStartGame");
        Player.Board(".....", ".....", ".....", "11...", ".....");
        Player.Deal(1);
        // Three 1s bring 3 coins, doubled by the bought double coins: 10000 + 6 = 10006.
        Assert.Contains("CoinsTextGame=10006", Player.Do("drag 2 -2 2 0.25"));
        Assert.DoesNotContain("[ads]", Player.FillTheBoard());

        screen = Player.Restart();
        // After a restart, the saved flags keep the banner and both offer buttons away.
        Assert.DoesNotContain("[ads] banner", screen);
        Assert.DoesNotContain("RemoveAdsButton", screen);
        Assert.DoesNotContain("DoubleCoinsButton", screen);
    }
}

/*
 * Keeps player settings and one-time flags as 0/1 static ints mirrored in PlayerPrefs. Init loads
 * every key, and each setter changes its field, writes its key and calls Save at once so the value
 * survives a restart. The Has and Is checks read only the static fields, so Init must run first or
 * they see the defaults below.
 */
using UnityEngine;

class Preferences
{
    /// <summary>
    /// Until Init runs NightMode is 0, yet Init defaults a missing key to 1.
    /// </summary>
    public static int NightMode;
    public static int Muted = 0;
    public static int NoAds = 0;
    public static int DemoWatched = 0;
    public static int ExplosionWatched = 0;
    public static int TrashWatched = 0;
    public static int DoubleCoins = 0;

    // we're storing preferences here like sound settings, ads etc.
    public static void Init()
    {
        NightMode = PlayerPrefs.GetInt("nightmode", 1);
        Muted = PlayerPrefs.GetInt("muted", 0);
        NoAds = PlayerPrefs.GetInt("noads", 0);
        DemoWatched = PlayerPrefs.GetInt("demowatched", 0);
        ExplosionWatched = PlayerPrefs.GetInt("explosionwatched", 0);
        TrashWatched = PlayerPrefs.GetInt("trashwatched", 0);
        DoubleCoins = PlayerPrefs.GetInt("doublecoins", 0);
    }

    public static void SwitchDayNightMode()
    {
        // Any value other than 0 flips to 0, so after a toggle the stored value is always 0 or 1.
        if (NightMode == 0)
        {
            NightMode = 1;
        }
        else
        {
            NightMode = 0;
        }
        PlayerPrefs.SetInt("nightmode", NightMode);
        PlayerPrefs.Save();
    }

    public static void SwitchSoundMode()
    {
        if (Muted == 0)
        {
            Muted = 1;
        }
        else
        {
            Muted = 0;
        }
        PlayerPrefs.SetInt("muted", Muted);
        PlayerPrefs.Save();
    }

    public static void RemoveAds()
    {
        NoAds = 1;
        PlayerPrefs.SetInt("noads", NoAds);
        PlayerPrefs.Save();
    }

    public static bool HasAds()
    {
        // The debug switch in Settings overrides the stored NoAds value.
        if (Settings.DEBUG_ADS_REMOVED) return false;
        return NoAds == 0;
    }

    public static void MarkDemoWatched()
    {
        DemoWatched = 1;
        PlayerPrefs.SetInt("demowatched", DemoWatched);
        PlayerPrefs.Save();
    }

    public static bool HasDemoWatched()
    {
        // These checks compare with 1 exactly, so only a flag set by its Mark method or loaded as
        // 1 counts as true.
        return DemoWatched == 1;
    }

    public static bool HasExplosionWatched()
    {
        return ExplosionWatched == 1;
    }

    public static void MarkExplosionWatched()
    {
        ExplosionWatched = 1;
        PlayerPrefs.SetInt("explosionwatched", ExplosionWatched);
        PlayerPrefs.Save();
    }

    public static void MarkDoubleCoinsPurchased()
    {
        DoubleCoins = 1;
        PlayerPrefs.SetInt("doublecoins", DoubleCoins);
        PlayerPrefs.Save();
    }

    public static bool HasDoubleCoins()
    {
        return DoubleCoins == 1;
    }

    public static bool IsMuted()
    {
        return Muted == 1;
    }

    public static bool HasTrashWatched()
    {
        return TrashWatched == 1;
    }

    public static void MarkTrashWatched()
    {
        TrashWatched = 1;
        PlayerPrefs.SetInt("trashwatched", TrashWatched);
        PlayerPrefs.Save();
    }
}

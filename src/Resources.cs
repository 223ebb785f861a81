using UnityEngine;

/// <summary>
/// Score, best score and coins. Coins and the best score are kept in PlayerPrefs; the coins reach
/// them each time they change.
/// </summary>
public static class Resources
{
    private const int VideoReward = 100;

    public static int Score;
    public static int BestScore;
    public static int Coins;
    public static bool DoubleCoinsForOneGame;

    public static void Init()
    {
        Coins = PlayerPrefs.GetInt("coins", 0);
        BestScore = PlayerPrefs.GetInt("bestscore", 0);
    }

    public static void Save()
    {
        PlayerPrefs.SetInt("coins", Coins);
        PlayerPrefs.SetInt("bestscore", BestScore);
        PlayerPrefs.Save();
    }

    public static void AddScore(int count)
    {
        Score += count;
        if (Score > BestScore)
        {
            BestScore = Score;
        }
    }

    /// <summary>
    /// Doubled for this game after the 2x video, and always once double coins are bought.
    /// </summary>
    public static void AddCoins(int count)
    {
        if (DoubleCoinsForOneGame || Preferences.HasDoubleCoins())
        {
            count *= 2;
        }
        Coins += count;
        PlayerPrefs.SetInt("coins", Coins);
    }

    /// <summary>
    /// Spends only when there are enough coins, and says whether it did.
    /// </summary>
    public static bool SpendCoins(int count)
    {
        if (Coins < count)
        {
            return false;
        }
        Coins -= count;
        PlayerPrefs.SetInt("coins", Coins);
        return true;
    }

    public static void AddCoinsFromVideo()
    {
        Coins += VideoReward;
        PlayerPrefs.SetInt("coins", Coins);
    }
}

/*
 * Signs in through Unity's Social API when constructed, reports scores to the best_score
 * leaderboard, and shows that leaderboard, signing in first if needed. Failures are only logged or
 * ignored.
 */
using UnityEngine;

/// <summary>
/// Sign-in and the game's one leaderboard.
/// </summary>
public class GameServices
{
    private const string LeaderboardId = "best_score";

    public GameServices()
    {
        Social.localUser.Authenticate(success => Debug.Log("Signed in: " + success));
    }

    public void ReportScore(int score)
    {
        Social.ReportScore(score, LeaderboardId, success => Debug.Log("Score reported: " + success));
    }

    public void ShowLeaderboard()
    {
        if (Social.localUser.authenticated)
        {
            Social.ShowLeaderboardUI();
        }
        else
        {
            // The leaderboard is shown only if this sign-in succeeds.
            Social.localUser.Authenticate(success =>
            {
                if (success)
                {
                    Social.ShowLeaderboardUI();
                }
            });
        }
    }
}

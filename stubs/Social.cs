// Stand-in for the sign-in and leaderboard service behind Unity's Social API, written for this
// project: the local player signs in at once, and the reported scores of each leaderboard are kept
// for the run.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SocialPlatforms
{
    public class LocalUser
    {
        public bool authenticated { get; internal set; }

        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            Console.WriteLine("[social] signed in");
            callback(true);
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static readonly Dictionary<string, List<long>> leaderboards = new Dictionary<string, List<long>>();

        public static SocialPlatforms.LocalUser localUser { get; private set; } = new SocialPlatforms.LocalUser();

        internal static void Reset()
        {
            leaderboards.Clear();
            localUser = new SocialPlatforms.LocalUser();
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            if (!localUser.authenticated)
            {
                callback(false);
                return;
            }
            if (!leaderboards.ContainsKey(board))
            {
                leaderboards[board] = new List<long>();
            }
            leaderboards[board].Add(score);
            Console.WriteLine("[social] score " + score + " reported to " + board);
            callback(true);
        }

        /// <summary>
        /// Prints every leaderboard, best first.
        /// </summary>
        public static void ShowLeaderboardUI()
        {
            Console.WriteLine("[social] leaderboards:" + (leaderboards.Count == 0 ? " none" : ""));
            foreach (var board in leaderboards)
            {
                Console.WriteLine("[social] " + board.Key + ": " + string.Join(", ", board.Value.OrderByDescending(s => s)));
            }
        }
    }
}

// Stand-in for Unity's platform services that the game's scripts call (PlayerPrefs, Application,
// WWW, Analytics), written for this project. PlayerPrefs live in a text file; WWW makes a real HTTP
// GET, sent to the server that the WWW_SERVER setting names, and fails as offline without it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace UnityEngine
{
    /// <summary>
    /// Kept in PlayerPrefs.txt in the working folder, or in the file that PLAYERPREFS names.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, int> values;

        private static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("PLAYERPREFS") ?? "PlayerPrefs.txt"; }
        }

        private static Dictionary<string, int> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, int>();
                    if (File.Exists(FilePath))
                    {
                        foreach (var line in File.ReadAllLines(FilePath).Where(l => l.Contains('=')))
                        {
                            var parts = line.Split('=');
                            values[parts[0]] = int.Parse(parts[1]);
                        }
                    }
                }
                return values;
            }
        }

        internal static void Reload()
        {
            values = null;
        }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(pair => pair.Key + "=" + pair.Value));
        }
    }

    public static class Application
    {
        public static void OpenURL(string url)
        {
            Console.WriteLine("[url] " + url);
        }

        /// <summary>
        /// As in Unity, the preferences are written on the way out.
        /// </summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            Engine.QuitRequested = true;
            Console.WriteLine("[app] quit");
        }
    }

    /// <summary>
    /// The request is done when it is made: the path goes to the WWW_SERVER setting's server.
    /// </summary>
    public class WWW
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        public string error { get; private set; }
        public string text { get; private set; } = "";

        public WWW(string url)
        {
            var server = Environment.GetEnvironmentVariable("WWW_SERVER");
            if (string.IsNullOrEmpty(server))
            {
                error = "offline: no WWW_SERVER";
                Console.WriteLine("[www] " + url + ": " + error);
                return;
            }
            var target = server.TrimEnd('/') + new Uri(url).PathAndQuery;
            try
            {
                using (var response = client.GetAsync(target).Result)
                {
                    text = response.Content.ReadAsStringAsync().Result;
                    if (!response.IsSuccessStatusCode)
                    {
                        error = (int) response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
            }
            Console.WriteLine("[www] GET " + target + ": " + (error ?? "ok"));
        }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string eventName, IDictionary<string, object> eventData)
        {
            Console.WriteLine("[analytics] " + eventName + " " +
                              string.Join(", ", eventData.Select(pair => pair.Key + "=" + pair.Value)));
        }
    }
}

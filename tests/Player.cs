using System;
using Xunit;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program as the host does, on saved preferences of the test's own, and plays typed
/// commands.
/// </summary>
public static class Player
{
    public static string Start(string prefs = "", string server = null)
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, prefs.Replace(' ', '\n'));
        Environment.SetEnvironmentVariable("PLAYERPREFS", file);
        Environment.SetEnvironmentVariable("WWW_SERVER", server);
        return Restart();
    }

    /// <summary>
    /// Starts the program again on the same saved preferences, Random seeded.
    /// </summary>
    public static string Restart(int seed = 1)
    {
        Engine.Reset();
        Resources.Score = 0;
        Resources.DoubleCoinsForOneGame = false;
        UnityEngine.Purchasing.UnityPurchasing.Pays = false;
        UnityEngine.Random.InitState(seed);
        Scene.Build();
        return Do("wait 0");
    }

    /// <summary>
    /// What the stand-ins printed, then the screen.
    /// </summary>
    public static string Do(params string[] commands)
    {
        var printed = new StringWriter();
        var console = Console.Out;
        Console.SetOut(printed);
        try
        {
            foreach (var command in commands)
            {
                printed.WriteLine(Host.Run(command));
            }
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.DoesNotContain("Exception", printed.ToString());
        return printed.ToString();
    }
}

using System;
using Xunit;
using System.IO;
using System.Linq;
using System.Reflection;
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

    /// <summary>
    /// Lays tiles on the board, as a revive does: one string a row, the top row (y 4) first, '.'
    /// for a free cell.
    /// </summary>
    public static void Board(params string[] rows)
    {
        for (var y = 0; y < 5; y++)
        {
            for (var x = 0; x < 5; x++)
            {
                var cell = Game.Instance.Map[x, y].GetComponent<MapBlock>();
                UnityEngine.Object.Destroy(cell.LinkedBlock);
                cell.LinkedBlock = null;
                cell.IsOccupied = rows[4 - y][x] != '.';
                if (cell.IsOccupied)
                {
                    cell.LinkedBlock = Game.Instance.BuildBlock(rows[4 - y][x] - '0');
                    cell.LinkedBlock.transform.position = cell.Center;
                }
            }
        }
    }

    /// <summary>
    /// Replaces the next figure with one of these values, built as the game builds it.
    /// </summary>
    public static void Deal(params int[] values)
    {
        UnityEngine.Object.Destroy(Game.Instance.NextFigure);
        var build = typeof(Game).GetMethod(values.Length == 1 ? "BuildSingleContainer" : "BuildDoubleContainer",
            BindingFlags.NonPublic | BindingFlags.Instance);
        Game.Instance.NextFigure = (GameObject) build.Invoke(Game.Instance, values.Cast<object>().ToArray());
        Do("wait 0");
    }

    /// <summary>
    /// The screen's picture of the board, from rows written as for Board.
    /// </summary>
    public static string Picture(params string[] rows)
    {
        return string.Join("\n", rows.Select((row, i) => (4 - i) + " | " + string.Join(" ", row.ToCharArray())));
    }

    /// <summary>
    /// Fills the board but (4, 0) with tiles that cannot merge, and places a 6 there.
    /// </summary>
    public static string FillTheBoard()
    {
        Board("12345", "34512", "51234", "23451", "4512.");
        Deal(6);
        return Do("drag 2 -2 4 -0.75");
    }

    /// <summary>
    /// The last screen's line of shown panels and buttons.
    /// </summary>
    public static string Shown(string screen)
    {
        return screen.Substring(screen.LastIndexOf("shown:")).Split('\n')[0] + " ";
    }

    public static string Prefs()
    {
        return File.ReadAllText(Environment.GetEnvironmentVariable("PLAYERPREFS"));
    }
}

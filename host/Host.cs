/*
 * Drives the game from text: builds the scene with Scene, steps frames until the game waits for
 * input, then reads one command per line from standard input and prints the resulting screen. A
 * command becomes a call on Game's public methods, pointer frames, a key or a wait. Settle then
 * runs frames until Busy reports the game idle or 1200 frames pass, so each printed screen shows a
 * resting state. Screen reads the active objects under the Canvas root, the Rotator and popup
 * world, the 5x5 board and the next figure. A command that fails to parse prints the usage line
 * instead of a screen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does Unity's part for the game: builds the scene, runs the frames, turns typed commands into the
/// player's input and prints what the screen shows.
/// </summary>
public static class Host
{
    private const float FrameTime = 1f / 60;
    /// <summary>
    /// Caps Settle at 1200 frames, twenty seconds of game time, so a state that never turns idle
    /// still returns a screen.
    /// </summary>
    private const int MaxSettleFrames = 1200;

    /// <summary>
    /// The popups whose close buttons the scene wires to hide them.
    /// </summary>
    private static readonly string[] ClosablePopups = { "PopupShop", "PopupTrash", "RelatedGames1" };

    public static void Main()
    {
        Scene.Build();
        Settle();
        Console.WriteLine(Screen());
        string line;
        // Reading stops when the game asks to quit or standard input ends. Each command is echoed
        // with "> " before its screen, so the output reads as a transcript.
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            Console.WriteLine(Run(line));
        }
        // Input ran out without the game quitting, so the host quits the application itself.
        if (!Engine.QuitRequested)
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// Runs one command, then frames until the game waits for the player again, and returns the
    /// screen.
    /// </summary>
    public static string Run(string line)
    {
        // Empty entries are dropped, so repeated spaces are harmless. An empty line leaves no
        // words, and words[0] then throws IndexOutOfRangeException, which returns the usage text.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words[0])
            {
                case "click":
                    // Every word after the method name is parsed as an int argument, so "click X 2
                    // 3" invokes Game's public method X with (2, 3). A non-number throws
                    // FormatException.
                    Click(words[1], words.Skip(2).Select(int.Parse).Cast<object>().ToArray());
                    break;
                case "drag":
                    Drag(Number(words[1]), Number(words[2]), Number(words[3]), Number(words[4]));
                    break;
                case "tap":
                    var point = new Vector2(Number(words[1]), Number(words[2]));
                    // A tap is two frames at the same point: one pressed, the next released.
                    Frame(point, true, false);
                    Frame(point, false, true);
                    break;
                // Only names in ClosablePopups pass. The name is also Game's public field holding
                // that popup, which is read by reflection and deactivated.
                case "close" when Array.IndexOf(ClosablePopups, words[1]) >= 0:
                    ((GameObject)typeof(Game).GetField(words[1]).GetValue(Game.Instance)).SetActive(false);
                    break;
                case "key" when words[1] == "escape":
                    Engine.Key(KeyCode.Escape);
                    break;
                case "wait":
                    // The bound is parsed again on each pass. With 0.5 the loop steps about 30
                    // frames, and zero or a negative number steps none before Settle.
                    for (var time = 0f; time < Number(words[1]); time += FrameTime)
                    {
                        Engine.Frame(FrameTime);
                    }
                    break;
                default:
                    throw new FormatException();
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
            // Only parse and argument-count failures land here; exceptions thrown inside an
            // invoked Game method are logged by Click instead. Settle is skipped, so no frames
            // run.
            return "commands: click METHOD [N], drag X1 Y1 X2 Y2, tap X Y, key escape, wait SECONDS, close " +
                   string.Join("|", ClosablePopups);
        }
        // Settle always steps at least one frame, so even a command that changes nothing advances
        // the game once before the screen is read.
        Settle();
        return Screen();
    }

    private static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A UI button: Game's public method.
    /// </summary>
    private static void Click(string method, object[] arguments)
    {
        // Only public instance methods count as buttons. A missing name or a different number of
        // arguments is treated as a bad command.
        var button = typeof(Game).GetMethod(method, BindingFlags.Public | BindingFlags.Instance);
        if (button == null || button.GetParameters().Length != arguments.Length)
        {
            throw new FormatException();
        }
        try
        {
            // An exception from the Game method arrives wrapped in TargetInvocationException. It
            // is logged with its inner exception, and the screen is printed as it stands.
            button.Invoke(Game.Instance, arguments);
        }
        catch (TargetInvocationException e)
        {
            Debug.Log("Exception in Game." + method + ": " + e.InnerException);
        }
    }

    private static void Frame(Vector2 pointer, bool down, bool up)
    {
        // The pointer state is set first, so the game sees the press or release during that frame.
        Engine.Pointer(pointer, down, up);
        Engine.Frame(FrameTime);
    }

    /// <summary>
    /// Press, ten frames of movement, release.
    /// </summary>
    private static void Drag(float x1, float y1, float x2, float y2)
    {
        Frame(new Vector2(x1, y1), true, false);
        for (var step = 1; step <= 10; step++)
        {
            // Steps 1 to 10 move linearly, and step 10 lands on the end point; dragging 0 0 2 1,
            // step 5 is at (1, 0.5). With the press and release frames, a drag takes 12 frames.
            Frame(new Vector2(x1 + (x2 - x1) * step / 10, y1 + (y2 - y1) * step / 10), false, false);
        }
        Frame(new Vector2(x2, y2), false, true);
    }

    private static void Settle()
    {
        var frames = 0;
        // At least one frame runs before Busy is first checked.
        do
        {
            Engine.Frame(FrameTime);
            frames++;
        } while (frames < MaxSettleFrames && Busy());
    }

    /// <summary>
    /// The game waits for the player in these states once rotations and animations have played;
    /// the explosion demo loops until it is closed.
    /// </summary>
    private static bool Busy()
    {
        // Before Game exists, the host keeps stepping frames.
        if (Game.Instance == null)
        {
            return true;
        }
        var state = Game.Instance.CurrentState;
        // The demo loops until it is closed, so it counts as idle; otherwise every command would
        // run out the full frame budget.
        if (state == GameState.DemoBlast)
        {
            return false;
        }
        // Otherwise, idle means a waiting state (player turn, title or pause) with no coroutine
        // running and no merge or blast animation left in the scene.
        return (state != GameState.PlayerTurn && state != GameState.TitleScreen && state != GameState.Pause) ||
               Engine.RunningCoroutines > 0 || Engine.Find<MergeAnimation>().Any() || Engine.Find<BlastAnimation>().Any();
    }

    /// <summary>
    /// The shown panels, popups and buttons, the texts, the board and the next figure.
    /// </summary>
    public static string Screen()
    {
        var game = Game.Instance;
        var shown = new List<string>();
        var texts = new List<string>();
        // An object is kept only if it is active, not a root, and under a root named Canvas, so
        // the Canvas itself is never listed. Objects with a Text go to texts as name=value; the
        // rest go to shown.
        foreach (var transform in Engine.Find<Transform>())
        {
            var gameObject = transform.gameObject;
            if (!gameObject.activeInHierarchy || transform.parent == null || !OnCanvas(transform))
            {
                continue;
            }
            var text = gameObject.GetComponent<Text>();
            if (text != null)
            {
                texts.Add(gameObject.name + "=" + text.text);
            }
            else
            {
                shown.Add(gameObject.name);
            }
        }
        // These two live outside the Canvas, so they are checked on their own.
        foreach (var world in new[] { game.Rotator, MLast.Instance.PopupMWorld })
        {
            if (world.activeInHierarchy)
            {
                shown.Add(world.name);
            }
        }
        // Help hints sit under blocks, not the Canvas. FindGameObjectsWithTag returns only active
        // objects, so the name is added once whenever any hint is showing.
        if (GameObject.FindGameObjectsWithTag("Help").Length > 0)
        {
            shown.Add("BlackHoleHelp");
        }
        var screen = new StringBuilder();
        screen.AppendLine("shown: " + string.Join(" ", shown));
        screen.AppendLine("texts: " + string.Join(" ", texts));
        // The board is printed only once Map is filled, judged by cell [0, 0] alone.
        if (game.Map[0, 0] != null)
        {
            // Rows print from y = 4 down to 0, so higher y appears higher. Each cell shows its
            // tile's value, or "." when empty.
            for (var y = 4; y >= 0; y--)
            {
                screen.Append(y + " |");
                for (var x = 0; x < 5; x++)
                {
                    var cell = game.Map[x, y].GetComponent<MapBlock>();
                    screen.Append(" " + (cell.IsOccupied ? cell.LinkedBlock.GetComponent<BlockProperties>().Value.ToString() : "."));
                }
                screen.AppendLine();
            }
            screen.AppendLine("    0 1 2 3 4");
        }
        if (game.NextFigure != null && game.NextFigure.activeInHierarchy)
        {
            screen.AppendLine("next: " + Figure(game.NextFigure.transform));
        }
        // TrimEnd drops the last line break, so the caller's WriteLine ends the screen with
        // exactly one.
        return screen.ToString().TrimEnd();
    }

    private static bool OnCanvas(Transform transform)
    {
        while (transform.parent != null)
        {
            transform = transform.parent;
        }
        return transform.gameObject.name == "Canvas";
    }

    private static string Figure(Transform figure)
    {
        var values = new List<string>();
        for (var i = 0; i < figure.childCount; i++)
        {
            values.Add(figure.GetChild(i).GetComponent<BlockProperties>().Value.ToString());
        }
        if (values.Count == 1)
        {
            return "single " + values[0];
        }
        // The first child's offset decides the side: a larger horizontal part gives left or right,
        // otherwise on top or below, with ties going vertical. For values 3 and 5 with the 3 at
        // (-0.5, 0), this gives "double 3-5, the 3 left".
        var first = figure.GetChild(0).position - figure.position;
        var side = Math.Abs(first.x) > Math.Abs(first.y) ? (first.x < 0 ? "left" : "right") : (first.y > 0 ? "on top" : "below");
        return "double " + string.Join("-", values) + ", the " + values[0] + " " + side;
    }
}

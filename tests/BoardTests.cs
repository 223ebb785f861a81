/*
 * Plays the board through Player's typed commands after Play starts a game on demowatched=1. Board
 * and Deal set the cells and the next figure directly. Drags move the figure from its start at (2,
 * -2) to world points where cell (x, y) sits at (x, y − 0.75), so drag 2 -2 2 0.25 drops on cell
 * (2, 1). Tests read the printed screen, the saved preferences and Game.Instance.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class BoardTests
{
    private static void Play(string prefs = "")
    {
        Player.Start("demowatched=1 " + prefs);
        Player.Do("click UIStartGame");
    }

    private static bool Free(int x, int y)
    {
        // A cell counts as free when its MapBlock is not occupied, read straight from the game's
        // map.
        return !Game.Instance.Map[x, y].GetComponent<MapBlock>().IsOccupied;
    }

    [Fact]
    public void FigureSnapsToFreeCellsReturnsFromTakenOnesAndRotates()
    {
        Play();
        Player.Board(".....", ".....", "..3..", ".....", ".....");
        Player.Deal(1);
        // Cell (2, 2) holds the 3, so the drop is refused and the figure returns. The drop at x 6,
        // off the 5-wide board, is refused the same way.
        Assert.Contains("[sound] Returned", Player.Do("drag 2 -2 2 1.25"));
        Assert.Contains("[sound] Returned", Player.Do("drag 2 -2 6 1.25"));
        Assert.Equal(new Vector3(2, -2, 0), Game.Instance.NextFigure.transform.position);
        // 3.25 lands on cell (0, 4), the top row, pictured as row 4.
        var screen = Player.Do("drag 2 -2 0 3.25");
        Assert.Contains("[sound] Positioned", screen);
        Assert.Contains("4 | 1 . . . .", screen);

        Player.Deal(2, 1);
        // Tapping the waiting figure turns it: the double ends at 270 degrees, while its first
        // child keeps a world angle of 0.
        screen = Player.Do("tap 2 -2");
        Assert.Contains("[sound] Rotate", screen);
        Assert.Contains("next: double 2-1, the 2 on top", screen);
        Assert.Equal(270, Game.Instance.NextFigure.transform.eulerAngles.z);
        Assert.Equal(0, Game.Instance.NextFigure.transform.GetChild(0).eulerAngles.z);
    }

    [Fact]
    public void MergeScoresByGroupSizeAndChains()
    {
        Play();
        Player.Board(".....", ".....", ".2...", "2.111", ".1...");
        Player.Deal(1);
        // The 1 drops on (1, 1), touching four 1s and the 2s at (0, 1) and (1, 2).
        var screen = Player.Do("drag 2 -2 1 0.25");
        // Five 1s: 5 x 1 x 3, then the new 2 joins two 2s: 3 x 2 x 1.
        Assert.Contains("CoinsTextGame=8 ScoreTextGame=21", screen);
        Assert.Contains(Player.Picture(".....", ".....", ".....", ".3...", "....."), screen);
        Assert.Single(Regex.Matches(screen, "\\[particles\\]"));

        // The 2 is placed first, but the 1 merges first and its 2 joins the four 2s: 4 x 2 x 2.
        Player.Board(".....", ".....", "...22", "11...", ".....");
        Player.Deal(2, 1);
        Player.Do("tap 2 -2");
        // After the tap the 2 sits on top, so the drop at 0.75 puts the 2 on (2, 2) and the 1 on
        // (2, 1). The 1s score 3 × 1 × 1 = 3 and the 2s score 16, so 21 + 19 = 40.
        screen = Player.Do("drag 2 -2 2 0.75");
        Assert.Contains("CoinsTextGame=15 ScoreTextGame=40", screen);
        Assert.Contains(Player.Picture(".....", ".....", "..3..", ".....", "....."), screen);
        // No particles this time, even though the score rises past its old value again.
        Assert.DoesNotContain("[particles]", screen);
    }

    [Fact]
    public void HighScoreParticlesWaitForTheSavedBest()
    {
        Play("bestscore=100");
        Player.Board(".....", ".....", ".....", "11...", ".....");
        Player.Deal(1);
        var screen = Player.Do("drag 2 -2 2 0.25");
        // A score of 3 stays under the saved best of 100, so no particles print.
        Assert.Contains("ScoreTextGame=3 BestScoreTextGame=100", screen);
        Assert.DoesNotContain("[particles]", screen);
    }

    [Fact]
    public void BlackHolesExplodeTheSquareAroundThePlacedCell()
    {
        Play();
        Player.Board("....1", ".....", ".3.5.", ".7.7.", "..4..");
        // zombie holds the tile object of the 3 at (1, 2), so the test can check that the tile is
        // destroyed, not just unlinked.
        var zombie = Game.Instance.Map[1, 2].GetComponent<MapBlock>().LinkedBlock;
        Player.Deal(7);
        // The 7 lands on (2, 1), beside the 7s at (1, 1) and (3, 1). The explosion clears cells x
        // 1 to 3, y 0 to 2, and the 1 at (4, 4) stays.
        var screen = Player.Do("drag 2 -2 2 0.25");
        Assert.Contains("[sound] Exploded", screen);
        Assert.Contains(Player.Picture("....1", ".....", ".....", ".....", "....."), screen);
        // Three 7s score 21 and bring 3 coins; the three other tiles 1 coin each.
        Assert.Contains("CoinsTextGame=6 ScoreTextGame=21", screen);
        // A destroyed Unity object compares equal to null through ==, so the check uses == and not
        // Assert.Null.
        Assert.True(zombie == null);
    }

    [Fact]
    public void FirstBlackHoleShowsItsHelpAndTheDemoReplaysOnceWatched()
    {
        Play();
        Player.Deal(7);
        Assert.Contains("BlackHoleHelp", Player.Do("drag 2 -2 0 3.25"));
        // wait 3 lets the demo run, and while it plays the next figure is hidden.
        var screen = Player.Do("click ShowExplosionDemo", "wait 3");
        Assert.Contains("PopupMWorld", screen);
        Assert.DoesNotContain("next:", screen);
        screen = Player.Do("click UIHideExplosionDemo");
        Assert.DoesNotContain("PopupM", screen);
        Assert.Contains("next:", screen);
        Assert.Contains("explosionwatched=1", Player.Prefs());

        Player.Deal(7);
        // Tapping the 7 placed earlier at (0, 4) opens nothing, while tapping the one just placed
        // at (4, 4) opens the demo again.
        Assert.DoesNotContain("PopupM", Player.Do("tap 0 4"));
        Player.Do("drag 2 -2 4 3.25");
        Assert.Contains("PopupMWorld", Player.Do("tap 4 4"));
    }

    private static string[][] Deals(int count)
    {
        // Each trash deals a new figure, and its values are read from the screen's next: line, so
        // a double gives two strings. The preferences must grant enough coins and trashwatched=1,
        // since the first trash shows its popup instead of dealing.
        return Enumerable.Range(0, count).Select(i =>
            Regex.Match(Player.Do("click UITrashFigure"), "next: (single|double) ([0-9-]+)").Groups[2].Value.Split('-')).ToArray();
    }

    [Fact]
    public void DealsStayUnderTheCapAndFitTheBoard()
    {
        // At 200 coins a trash, 100000 coins cover every trash in this test.
        Play("coins=100000 trashwatched=1");
        var deals = Deals(30);
        // On an empty board every dealt value is 1 or 2, and some of the deals are doubles.
        Assert.All(deals.SelectMany(d => d), v => Assert.Contains(v, new[] { "1", "2" }));
        Assert.Contains(deals, d => d.Length == 2);

        // No two free cells side by side: singles only. With a 7 on the board, some single 7s.
        Player.Board("7.3.5", ".4.6.", "2.1.3", ".5.4.", "6.2.1");
        deals = Deals(40);
        Assert.All(deals, d => Assert.Single(d));
        Assert.Contains(deals, d => d[0] == "7");
    }

    [Fact]
    public void DifficultyAvoidsValuesThatAPairMakesDangerous()
    {
        Play("coins=100000 trashwatched=1");
        Player.Board(".....", ".....", ".....", "55...", ".....");
        Player.Deal(5);
        Player.Do("drag 2 -2 2 0.25");
        // The only danger: the 1s on (0, 1) and (1, 0) beside the free cell (0, 0).
        Player.Board("3..26", "41...", "32646", "15343", ".1525");
        var deals = Deals(40).Select(d => string.Join("-", d)).ToArray();
        // Deals without a 1 must outnumber the deals holding a 1 by more than two to one.
        Assert.True(deals.Count(d => d == "2-3" || d == "2") > 2 * deals.Count(d => d == "1-2" || d == "1"));
    }

    [Fact]
    public void TrashShowsItsHelpFirstThenCosts200()
    {
        Play("coins=250");
        // With 250 coins, the first trash only opens its popup and marks it watched; no coins are
        // spent.
        var screen = Player.Do("click UITrashFigure");
        Assert.Contains("PopupTrash", screen);
        Assert.DoesNotContain("TrashHelp", screen);
        Assert.Contains("CoinsTextGame=250", screen);
        Assert.Contains("trashwatched=1", Player.Prefs());

        var figure = Game.Instance.NextFigure;
        // The second trash costs 200, so 250 − 200 = 50, and it destroys the old figure.
        screen = Player.Do("click UITrashFigure");
        Assert.Contains("[sound] SpendCoins", screen);
        Assert.Contains("CoinsTextGame=50", screen);
        Assert.True(figure == null);
        figure = Game.Instance.NextFigure;
        // At 50 coins, neither the trash button nor a drag onto (0, -2) spends anything, and the
        // figure goes back to its start.
        Assert.DoesNotContain("[sound]", Player.Do("click UITrashFigure", "drag 2 -2 0 -2"));
        Assert.True(figure != null);
        Assert.Equal(new Vector3(2, -2, 0), figure.transform.position);

        Resources.Coins = 200;
        // With 200 coins, the drag onto (0, -2) trashes the figure for all of them.
        Assert.Contains("CoinsTextGame=0", Player.Do("drag 2 -2 0 -2"));
        Assert.True(figure == null);

        Resources.Coins = 200;
        Player.FillTheBoard();
        // At game over the trash spends nothing.
        Assert.DoesNotContain("[sound] SpendCoins", Player.Do("click UITrashFigure", "click TrashFigureNow"));
    }

    [Fact]
    public void GameOverOffersToContinueAndSaves()
    {
        Play("coins=400 bestscore=0");
        var screen = Player.FillTheBoard();
        Assert.Contains("ContinuePanel", screen);
        // Game over reports the score of 0 and saves coins=400.
        Assert.Contains("[social] score 0 reported", screen);
        Assert.Contains("coins=400", Player.Prefs());
        // 400 coins are not enough to continue, so the panel stays.
        Assert.Contains("ContinuePanel", Player.Do("click UIContinueForCoins"));

        Resources.Coins = 600;
        screen = Player.Do("click UIContinueForCoins");
        Assert.DoesNotContain("ContinuePanel", screen);
        Assert.Contains("[sound] Exploded", screen);
        // The total fits a revive price of 500 and 9 coins from the cleared tiles: 600 − 500 + 9 =
        // 109.
        Assert.Contains("CoinsTextGame=109", screen);
        // The revive leaves the six cells x 1 to 3, y 1 to 2 free.
        Assert.True(Free(1, 1) && Free(2, 1) && Free(3, 1) && Free(1, 2) && Free(2, 2) && Free(3, 2));
        screen = Player.Do("click UIPause", "click UIRestartGame");
        Assert.Contains("ScoreTextGame=0", screen);
        Assert.Contains(Player.Picture(".....", ".....", ".....", ".....", "....."), screen);

        // After a revive the next game over goes straight to the title.
        screen = Player.FillTheBoard();
        Assert.Contains("UITitlePanel", screen);
        Assert.DoesNotContain("ContinuePanel", screen);
    }

    [Fact]
    public void GameOverRestartsOrGoesHome()
    {
        Play();
        Player.FillTheBoard();
        // Restarting from the continue panel starts an empty board.
        var screen = Player.Do("click UIRestartGame");
        Assert.DoesNotContain("ContinuePanel", screen);
        Assert.Contains(Player.Picture(".....", ".....", ".....", ".....", "....."), screen);

        // The next game over goes straight to the title, with no continue offer.
        Assert.Contains("UITitlePanel", Player.FillTheBoard());

        Player.Do("click UIStartGame");
        Player.FillTheBoard();
        screen = Player.Do("click UIBackHome");
        Assert.Contains("UITitlePanel", screen);
        Assert.DoesNotContain("ContinuePanel", screen);
    }

    [Fact]
    public void PauseStopsInputUntilResumed()
    {
        Play();
        Player.Deal(1);
        // While the game is paused the drag places nothing; a second click on the pause button
        // resumes play.
        var screen = Player.Do("click UIPause", "drag 2 -2 2 1.25");
        Assert.Contains("UIPausePanel", screen);
        Assert.Contains(Player.Picture(".....", ".....", ".....", ".....", "....."), screen);
        Assert.DoesNotContain("UIPausePanel", Player.Do("click UIPause"));
        Assert.Contains("2 | . . 1 . .", Player.Do("drag 2 -2 2 1.25"));

        Player.Do("click UIPause");
        Assert.DoesNotContain("UIPausePanel", Player.Do("click UIResume"));
        Player.Do("click UIPause");
        screen = Player.Do("click UIRestartGame");
        Assert.DoesNotContain("UIPausePanel", screen);
        Assert.Contains("2 | . . . . .", screen);
        Player.Do("click UIPause");
        Assert.Contains("UITitlePanel", Player.Do("click UIBackHome"));
    }

    [Fact]
    public void EscapePausesLeavesTheContinuePanelAndQuits()
    {
        Play();
        // Escape toggles the pause panel. At game over it leaves to the title, and on the title it
        // quits.
        Assert.Contains("UIPausePanel", Player.Do("key escape"));
        Assert.DoesNotContain("UIPausePanel", Player.Do("key escape"));
        Player.FillTheBoard();
        var screen = Player.Do("key escape");
        Assert.Contains("UITitlePanel", screen);
        Assert.DoesNotContain("ContinuePanel", screen);
        Assert.Contains("[app] quit", Player.Do("key escape"));
    }
}

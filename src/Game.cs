/*
 * Runs a five-by-five domino merge puzzle as a state machine driven once per frame: Update
 * dispatches on CurrentState, and each handler moves the game on through ChangeState. A figure of
 * one or two valued blocks appears below the grid, and the player drags it onto free cells. Each
 * snapped cell is then merged in turn: three or more connected equal values collapse into one
 * block of the next value, or, for the top value, blast a 3x3 area. CheckMoreSteps then scans the
 * board and either ends the game when no cell is free or spawns the next figure. Map, LastSnapped,
 * NextFigure and SelectedFigure carry the shared state between these steps, while UI handlers,
 * ads, purchases and a scripted tutorial keyed on DemoStep join the same flow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// Awake stores the component in the static Instance, and OnCoinsPurchased reaches its own shop
/// popup through that reference.
/// </summary>
public class Game : MonoBehaviour
{
    public static Game Instance;

    //------> PREFRABS
    public GameObject CellPrefab;
    public GameObject BlockPrefab;
    public GameObject FigurePrefab;
    /// <summary>
    /// Merge picks these by direction: TB for a matching neighbour above the merge cell, BT below,
    /// LR to the left and RL to the right. It uses the 2 variant when the run of equal values
    /// reaches two cells in that direction.
    /// </summary>
    public GameObject LR1;
    public GameObject RL1;
    public GameObject TB1;
    public GameObject BT1;
    public GameObject LR2;
    public GameObject RL2;
    public GameObject TB2;
    public GameObject BT2;
    /// <summary>
    /// Instantiated by Merge when three or more top-value blocks merge; its BlastAnimation receives
    /// the blocks cleared from the 3x3 area.
    /// </summary>
    public GameObject Blast;
    /// <summary>
    /// Rotate hint, shown while the waiting figure is a double that may be rotated; OtherUpdate
    /// spins it while active and Cleanup hides it.
    /// </summary>
    public GameObject Rotator;
    //<------ PREFABS

    //------> UI
    public GameObject UITitlePanel;
    public GameObject UIGamePanel;
    public GameObject UIPausePanel;
    public Text CoinsTextTitle;
    public Text ScoreTextTitle;
    public Text BestScoreTextTitle;
    public Text CoinsTextGame;
    public Text ScoreTextGame;
    public Text CoinsX2TextGame;
    public Text BestScoreTextGame;
    /// <summary>
    /// Plays its "eat" trigger whenever 200 coins are spent to discard the waiting figure, by
    /// button or by drop.
    /// </summary>
    public GameObject Trash;
    /// <summary>
    /// Shown at game start until the trash help has been watched; while it is active, the trash
    /// button opens the help popup instead of discarding.
    /// </summary>
    public GameObject TrashHelp;
    public GameObject MoonButton;
    public GameObject SunButton;
    public GameObject RemoveAdsButton;
    public GameObject DoubleCoinsButton;
    public GameObject ParticlesHighScore;
    public GameObject ParticlesTitle;
    /// <summary>
    /// Tutorial hint children indexed by DemoStep; AddFigure, RotateMe and Merge turn on the child
    /// for the current step and turn off the previous one.
    /// </summary>
    public GameObject Highlights;
    public GameObject Hand;
    public GameObject PopupShop;
    public GameObject PopupTrash;
    public Text StorePrice1, StorePrice2, StorePrice3, StorePrice4, StorePrice5, StorePrice6;
    public GameObject VideoAdsButton;
    public GameObject VideoAdsButton2x;
    /// <summary>
    /// Offered on the first game over of a run; whether it is active also routes Escape and
    /// UIBackHome.
    /// </summary>
    public GameObject ContinuePanel;
    public GameObject TitleSoundOn;
    public GameObject TitleSoundOff;
    public GameObject PauseSoundOn;
    public GameObject PauseSoundOff;
    public GameObject TrashCap;
    //<------ UI

    public GameObject RelatedGames1;

    //------> GAME LOGIC

    private const int GridSize = 5;
    /// <summary>
    /// Cell objects indexed [x, y], with x across and y up, matching the world position each cell
    /// gets in InitGame. Each cell carries a MapBlock whose IsOccupied and LinkedBlock describe the
    /// block placed on it.
    /// </summary>
    public GameObject[,] Map = new GameObject[GridSize, GridSize];
    public GameState CurrentState = GameState.Initializing;
    /// <summary>
    /// The figure container waiting below the grid. AddFigure builds it, and trashing, Cleanup or
    /// SnapToMap (through SelectedFigure) destroy it.
    /// </summary>
    public GameObject NextFigure;
    /// <summary>
    /// Highest value that random figures may take. It starts at 2 each game, is raised by merges
    /// and is capped at 6, so a 7 appears only through the special case in AddFigure.
    /// </summary>
    private int AllTimeMaxValue;
    /// <summary>
    /// Largest value on the board at the last CheckMoreSteps; a 7 there opens the chance of
    /// spawning a lone top-value block.
    /// </summary>
    private int MaxValueNow;
    private bool IsPaused;
    /// <summary>
    /// 0 while the tutorial has not been watched, otherwise 1 to 3; higher values make AddFigure
    /// switch to non-dangerous values more often.
    /// </summary>
    private int Difficulty;
    /// <summary>
    /// Tutorial progress. AddFigure increments it right after building each scripted figure, so
    /// during a step it is one ahead of the figure index; outside the tutorial it is 0.
    /// </summary>
    private int DemoStep;
    private int GamesPlayed;
    /// <summary>
    /// True for a game resumed by revive; StartGame then keeps the score, the one-game double coins
    /// and the board.
    /// </summary>
    private bool ContinueRevive;
    /// <summary>
    /// Set by restart; together with ContinueRevive it makes GameOver skip the continue offer.
    /// </summary>
    private bool ContinueRestart;
    private bool HighScoreAchievedAnimationShown;
    //<------ GAME LOGIC

    //------> SERVICES
    private AdMob AdMob;
    private GameServices GameServices;
    private static string packageName = "com.example.dominoes";
    private static string serverUrl = "http://config.example";
    /// <summary>
    /// Accumulates Time.deltaTime for the pause between chained merges; reset to 0 when the pause
    /// ends.
    /// </summary>
    private float waitTime;
    /// <summary>
    /// Accumulates Time.deltaTime for the discard animation; reset to 0 when the figure is
    /// destroyed.
    /// </summary>
    private float trashTime;
    /// <summary>
    /// Free cell count from the last CheckMoreSteps; AddFigure runs its danger search only when at
    /// least 5 cells are free.
    /// </summary>
    private int FreeRooms;
    //<------ SERVICES

    public void ShowPP()
    {
        Application.OpenURL("https://privacy.example/policy");
    }

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// The order matters. Preferences and resources load before anything reads them, and Colors is
    /// filled before any BuildBlock can run. The ad request coroutine starts last, after AdMob is
    /// created.
    /// </summary>
    private void Start()
    {
        LoadPreferences();
        GameServices = new GameServices();
        InitColors();
        ShowTitle();
        VideoAdsButton.SetActive(false);
        VideoAdsButton2x.SetActive(false);
        AdMob = new AdMob();
        StartCoroutine(Request());
    }

    /// <summary>
    /// Shared by new game, restart and revive. On a revive the score, the one-game double coins,
    /// the board and the state set by CleanupAnimated are all kept. Otherwise the state goes to
    /// Initializing, so Update builds a fresh grid on the next frame.
    /// </summary>
    private void StartGame()
    {
        GamesPlayed++;
        if (!ContinueRevive)
        {
            Resources.Score = 0;
            Resources.DoubleCoinsForOneGame = false;
        }
        Audio.Instance.StopPlayingGameOver();
        Audio.Instance.PlayPositioned();
        VideoAdsButton2x.SetActive(!Resources.DoubleCoinsForOneGame);
        DemoStep = 0;
        CoinsX2TextGame.gameObject.SetActive(false);
        if (Preferences.HasDoubleCoins())
        {
            CoinsX2TextGame.gameObject.SetActive(true);
        }
        CoinsX2TextGame.gameObject.SetActive(false);
        // The x2 coin label shows when either the one-game reward or the permanent purchase is
        // active.
        if (Resources.DoubleCoinsForOneGame || Preferences.HasDoubleCoins())
        {
            CoinsX2TextGame.gameObject.SetActive(true);
        }

        // Random.Range with ints excludes the upper bound, so this yields 1, 2 or 3.
        Difficulty = UnityEngine.Random.Range(1, 4);
        if (!Preferences.HasDemoWatched())
        {
            Difficulty = 0;
        }
        // New games spawn only values 1 and 2 until merges raise the cap.
        AllTimeMaxValue = 2;
        MaxValueNow = 2;
        IsPaused = false;
        UpdateGameScore();
        if (UIPausePanel.activeSelf)
        {
            UIPausePanel.SetActive(false);
        }
        ParticlesHighScore.SetActive(false);
        HighScoreAchievedAnimationShown = false;
        if (!Preferences.HasTrashWatched())
        {
            TrashHelp.SetActive(true);
        }
        if (!ContinueRevive)
        {
            ChangeState(GameState.Initializing);
        }
    }

    #region > Update

    private void Update()
    {
        switch (CurrentState)
        {
            case GameState.Pause: break;
            case GameState.TitleScreen: break;
            case GameState.Initializing: InitGame();
                break;
            case GameState.PlayerTurn: PlayerTurn();
                break;
            case GameState.Processing: Process();
                break;
            case GameState.Merging: Merge();
                break;
            // After a merge that created a new block, waits 0.3 seconds before merging the next
            // queued cell, so each step of a chain is visible.
            case GameState.WaitingBeforeMergingNext:
                waitTime += Time.deltaTime;
                if (waitTime >= 0.3f)
                {
                    waitTime = 0;
                    ChangeState(GameState.Merging);
                }
                break;
            // For 0.2 seconds the figure slides left at 10 units per second and shrinks to 90% of
            // its scale each frame, so its final size depends on frame rate. It is then destroyed,
            // and CheckMoreSteps spawns a replacement.
            case GameState.Trashing:
                trashTime += Time.deltaTime;
                if (trashTime >= 0.2f)
                {
                    trashTime = 0;
                    Destroy(NextFigure);
                    NextFigure = null;
                    ChangeState(GameState.CheckMoreSteps);
                }
                else
                {
                    NextFigure.transform.Translate(Vector2.left*Time.deltaTime*10);
                    NextFigure.transform.localScale *= 0.9f;
                }
                break;
            case GameState.CheckMoreSteps: CheckMoreSteps();
                break;
            case GameState.FigureReturningBack: StateUpdateFigureReturningBack();
                break;
            // The state moves to TitleScreen first, so GameOver runs only on this one frame;
            // GameOver itself decides which panel stays up.
            case GameState.GameOver: ChangeState(GameState.TitleScreen);
                GameOver();
                break;
        }

        OtherUpdate();
    }

    private void OtherUpdate()
    {
        if (Rotator != null)
            if (Rotator.activeSelf)
            {
                // A negative angle about the forward axis turns it clockwise at 60 degrees per
                // second.
                Rotator.transform.Rotate(Vector3.forward, -1f*Time.deltaTime*60);
            }

        UICheckEscButton();
    }

    #endregion

    #region > Game common methods

    /// <summary>
    /// World units per second at which a rejected figure slides back to its start position.
    /// </summary>
    private float _ReturnSpeed = 15f;
    /// <summary>
    /// Indexed by block value; AddFigure marks the values that one more equal block could turn into
    /// a merge.
    /// </summary>
    private bool[] dangers = new bool[8];
    /// <summary>
    /// Cells found by the MergeValue flood fill for the cell being merged; cleared at the start of
    /// each Merge(MapBlock).
    /// </summary>
    private LinkedList<MapBlock> matches = new LinkedList<MapBlock>();
    /// <summary>
    /// Line animations chosen for the current merge; they are instantiated only if the merge
    /// actually happens.
    /// </summary>
    private LinkedList<Anim> anims = new LinkedList<Anim>();
    /// <summary>
    /// Queue of cells still to merge. SnapToMap and CleanupAnimated fill it, Merge re-adds each
    /// cell that gets a new block, and the Merging state drains it one cell per step.
    /// </summary>
    private LinkedList<MapBlock> LastSnapped = new LinkedList<MapBlock>();
    /// <summary>
    /// Visited flags for MergeValue, cleared on every call.
    /// </summary>
    private bool[,] marked = new bool[GridSize, GridSize];

    /// <summary>
    /// Tears down a game: the waiting figure, every object tagged Block, and every grid cell. Map
    /// keeps the destroyed references until InitGame fills it again.
    /// </summary>
    private void Cleanup()
    {
        if (NextFigure != null)
        {
            Destroy(NextFigure);
        }
        var blocks = GameObject.FindGameObjectsWithTag("Block");
        foreach (var block in blocks)
        {
            Destroy(block);
        }

        for (int i = 0; i < GridSize; i++)
        {
            for (int j = 0; j < GridSize; j++)
            {
                var mapBlockObject = Map[i, j];
                Destroy(mapBlockObject);
            }
        }
        Rotator.SetActive(false);
    }

    private void ChangeState(GameState newState)
    {
        CurrentState = newState;
    }

    /// <summary>
    /// Scans every cell once. A free cell clears the game-over flag and counts toward FreeRooms,
    /// and it sets canFit2 when any orthogonal neighbour is also free, so a double is offered only
    /// where two adjacent cells exist. An occupied cell feeds MaxValueNow. The game ends only when
    /// no cell is free, because a single figure fits any free cell.
    /// </summary>
    private void CheckMoreSteps()
    {
        FreeRooms = 0;
        MaxValueNow = 0;
        var isGameOver = true;
        var canFit2 = false;
        for (var i = 0; i < GridSize; i++)
        {
            for (var j = 0; j < GridSize; j++)
            {
                var mapBlockObject = Map[i, j];
                var mapBlock = mapBlockObject.GetComponent<MapBlock>();
                if (!mapBlock.IsOccupied)
                {
                    isGameOver = false;
                    FreeRooms++;
                    if (i > 0)
                    {
                        var mapBlockObjectToTheLeft = Map[i - 1, j];
                        var mapBlockToTheLeft = mapBlockObjectToTheLeft.GetComponent<MapBlock>();
                        if (!mapBlockToTheLeft.IsOccupied)
                        {
                            canFit2 = true;
                        }
                    }
                    // 4 is the last index of the 5-wide grid, so this guards the right neighbour.
                    if (i < 4)
                    {
                        var mapBlockObjectToTheRight = Map[i + 1, j];
                        var mapBlockToTheRight = mapBlockObjectToTheRight.GetComponent<MapBlock>();
                        if (!mapBlockToTheRight.IsOccupied)
                        {
                            canFit2 = true;
                        }
                    }
                    if (j > 0)
                    {
                        var mapBlockObjectToTheBottom = Map[i, j - 1];
                        var mapBlockToTheBottom = mapBlockObjectToTheBottom.GetComponent<MapBlock>();
                        if (!mapBlockToTheBottom.IsOccupied)
                        {
                            canFit2 = true;
                        }
                    }

                    if (j < 4)
                    {
                        var mapBlockObjectToTheTop = Map[i, j + 1];
                        var mapBlockToTheTop = mapBlockObjectToTheTop.GetComponent<MapBlock>();
                        if (!mapBlockToTheTop.IsOccupied)
                        {
                            canFit2 = true;
                        }
                    }
                }
                else
                {
                    var val = mapBlock.LinkedBlock.GetComponent<BlockProperties>().Value;
                    if (val > MaxValueNow)
                    {
                        MaxValueNow = val;
                    }
                }

                // Occupancy and a linked block should go together; mismatches are only logged, and
                // the scan carries on.
                if ((mapBlock.IsOccupied) && (mapBlock.LinkedBlock == null))
                {
                    Debug.Log("Oooops3a");
                }

                if ((!mapBlock.IsOccupied) && (mapBlock.LinkedBlock != null))
                {
                    Debug.Log("Oooops3b");
                }
                
            }
        }

        UpdateGameScore();
        // Fires the high score effect once per game, the first time this check sees a non-zero
        // score equal to the best.
        if (!HighScoreAchievedAnimationShown && Resources.Score != 0 && Resources.Score == Resources.BestScore)
        {
            ParticlesHighScore.SetActive(true);
            ParticlesHighScore.GetComponent<ParticleSystem>().Play();
            HighScoreAchievedAnimationShown = true;
        }
        if (isGameOver)
        {
            ChangeState(GameState.GameOver);
        }
        else
        {
            // The next figure is built before control returns to the player.
            AddFigure(canFit2);
            ChangeState(GameState.PlayerTurn);
        }
    }

    /// <summary>
    /// Works in two phases. The first frame only caches the figure's transform and sets
    /// _FigureReturning; later frames move the figure toward FigureStartPosition at _ReturnSpeed.
    /// Once it is within 0.05 on both axes, it is placed exactly, the rotate hint comes back for a
    /// double (not on tutorial step 2), the shadow is cleared and the turn resumes. At 60 frames
    /// per second each step is 0.25 units, so a figure 2 units away returns in about 8 frames.
    /// </summary>
    private void StateUpdateFigureReturningBack()
    {
        if (_FigureReturning)
        {
            var step = Time.deltaTime*_ReturnSpeed;
            _FigTransform.position = Vector3.MoveTowards(_FigTransform.position, FigureStartPosition, step);
            if (Mathf.Abs(_FigTransform.position.x - FigureStartPosition.x) <= 0.05f)
            {
                if (Mathf.Abs(_FigTransform.position.y - FigureStartPosition.y) <= 0.05f)
                {
                    SelectedFigure.transform.position = FigureStartPosition;
                    if (SelectedFigure.transform.childCount == 2)
                    {
                        if (DemoStep != 2)
                        {
                            Rotator.SetActive(true);
                        }
                    }
                    else
                    {
                        Rotator.SetActive(false);
                    }
                    SelectedFigure = null;
                    SetShadow(false);
                    _FigureReturning = false;
                    Audio.Instance.PlayReturned();
                    ChangeState(GameState.PlayerTurn);
                }
            }
        }
        else
        {
            _FigTransform = SelectedFigure.transform;
            _FigureReturning = true;
        }
    }

    /// <summary>
    /// Also ramps difficulty in a first game: while Difficulty is 0, reaching 1000 points sets it
    /// to 1 or 2, which turns on the danger-aware value choice in AddFigure.
    /// </summary>
    public void UpdateGameScore()
    {
        CoinsTextGame.text = Resources.Coins.ToString();
        ScoreTextGame.text = Resources.Score.ToString();
        BestScoreTextGame.text = Resources.BestScore.ToString();
        if (Difficulty == 0)
        {
            if (Resources.Score >= 1000)
            {
                Difficulty = UnityEngine.Random.Range(1, 3);
            }
        }
    }

    #endregion

    #region > Saving/loading

    /// <summary>
    /// Both stores must be initialized before Start touches any UI text or game value.
    /// </summary>
    private void LoadPreferences()
    {
        Preferences.Init();
        Resources.Init();
    }

    private void SavePreferences()
    {
        Resources.Save();
    }

    #endregion

    #region > PAUSE

    /// <summary>
    /// Acts as a toggle: it pauses only during the player's turn and resumes whenever paused.
    /// Update ignores the Pause state, so no input or merging runs while paused.
    /// </summary>
    public void UIPause()
    {
        if (CurrentState == GameState.PlayerTurn && !IsPaused)
        {
            Pause();
        }
        else if (IsPaused)
        {
            UIResume();
        }
    }

    /// <summary>
    /// From the continue panel it only closes the panel; otherwise it requests an interstitial. In
    /// both cases the board is torn down and the title is shown.
    /// </summary>
    public void UIBackHome()
    {
        if (ContinuePanel.activeSelf)
        {
            ContinuePanel.SetActive(false);
        }
        else if (AdMob != null)
        {
            AdMob.ShowInterstitial();
        }
        Cleanup();
        ShowTitle();
        Promo.Instance.AfterGameFinished();
    }

    private void Pause()
    {
        IsPaused = true;
        UIPausePanel.SetActive(true);
        ChangeState(GameState.Pause);
    }

    /// <summary>
    /// Resuming always goes back to PlayerTurn, because pausing is only allowed from there.
    /// </summary>
    public void UIResume()
    {
        if (IsPaused)
        {
            IsPaused = false;
            UIPausePanel.SetActive(false);
            ChangeState(GameState.PlayerTurn);
        }
    }

    #endregion

    #region IAP

    /// <summary>
    /// Each purchase callback hides the shop popup after updating the related buttons.
    /// </summary>
    public void OnDoubleCoinsPurchased()
    {
        DoubleCoinsButton.SetActive(false);
        PopupShop.SetActive(false);
    }

    public void OnAdsRemoved()
    {
        AdMob.RemoveBanner();
        RemoveAdsButton.SetActive(false);
        PopupShop.SetActive(false);
    }

    /// <summary>
    /// Adds the purchased coins and refreshes only the title coin label.
    /// </summary>
    public void OnCoinsPurchased(int count)
    {
        Resources.AddCoins(count);
        Instance.PopupShop.SetActive(false);
        CoinsTextTitle.text = Resources.Coins.ToString();
    }

    #endregion

    #region Explosion Demo

    /// <summary>
    /// Allowed only during the player's turn. Update has no case for DemoBlast, so the game stays
    /// frozen until UIHideExplosionDemo marks the demo watched and returns to PlayerTurn.
    /// </summary>
    public void ShowExplosionDemo()
    {
        if (CurrentState != GameState.PlayerTurn)
        {
            return;
        }
        ChangeState(GameState.DemoBlast);
        MLast.Instance.StartDemo();
        NextFigure.SetActive(false);
    }

    public void UIHideExplosionDemo()
    {
        Preferences.MarkExplosionWatched();
        MLast.Instance.HideDemo();
        NextFigure.SetActive(true);
        ChangeState(GameState.PlayerTurn);
    }

    #endregion

    #region Ads
    /// <summary>
    /// Fetches ad unit settings from a URL built from the server base, the package name and a debug
    /// or release suffix. Yielding the WWW object suspends the coroutine until the download
    /// finishes.
    /// </summary>
    public IEnumerator Request()
    {
        WWW theServerRequest;
        if (DEBUG_MODE)
        {
            theServerRequest = new WWW(serverUrl + "/ads/ads." + packageName + ".debug.php");
        }
        else
        {
            theServerRequest = new WWW(serverUrl + "/ads/ads." + packageName + ".php");
        }

        yield return theServerRequest;

        // Defaults kept when the response lacks a key or the request fails.
        var banner = string.Empty;
        var int1 = string.Empty;
        var int2 = string.Empty;
        var video = string.Empty;

        if (theServerRequest.error == null)
        {
            var text = theServerRequest.text;
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    // The body is read as comma-separated key:value pairs; for example,
                    // "banner:A,video:B" sets banner to A and video to B. Unknown keys are
                    // ignored, and any exception stops parsing but keeps the values already read.
                    var parts = text.Split(',');
                    if (parts.Length > 0)
                    {
                        for (var i = 0; i < parts.Length; i++)
                        {
                            var part = parts[i];
                            var keyValue = part.Split(':');
                            if (keyValue.Length > 0)
                            {
                                var key = keyValue[0];
                                var value = keyValue[1];
                                if (key.Equals("banner"))
                                {
                                    banner = value;
                                }
                                else if (key.Equals("int1"))
                                {
                                    int1 = value;
                                }
                                else if (key.Equals("int2"))
                                {
                                    int2 = value;
                                }
                                else if (key.Equals("video"))
                                {
                                    video = value;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // Sends an analytics event when the response supplied the first interstitial id.
            if (!string.IsNullOrEmpty(int1))
            {
                UnityEngine.Analytics.Analytics.CustomEvent("flex_ads", new Dictionary<string, object>
                {
                  { "dummy", 1}
                });
            }
        }

        // Runs after every completed request, successful or not, so the ad component gets its IDs
        // either way.
        AdMob.Instance.InitIDs(banner, int1, int2, video);
    }


    #endregion

    #region > Colors

    /// <summary>
    /// Tint per block value, indexed 0 to 8. BuildBlock uses Colors[value] and Merge uses
    /// Colors[val + 1] for the animation, so values up to 7 need nine entries.
    /// </summary>
    public Color[] Colors;

    /// <summary>
    /// Prefixes "#" so ColorUtility accepts the hex string; the parse result is not checked.
    /// </summary>
    private static Color StringToColor(string col)
    {
        Color color;
        ColorUtility.TryParseHtmlString("#" + col, out color);
        return color;
    }

    private void InitColors()
    {
        Colors = new Color[9]
        {
            Color.white,
            StringToColor("80419bff"),
            StringToColor("ed4d60ff"),
            StringToColor("f1c40fff"),
            StringToColor("1eaae1ff"),
            StringToColor("f17726ff"),
            StringToColor("82BC33FF"),
            StringToColor("ffffffff"),
            StringToColor("ffffffff")
        };
    }

    #endregion

    #region > Objects & Blocks

    /// <summary>
    /// Creates a loose block for a value from 0 to 7 and relies on the prefab's child order: 0 the
    /// tinted face, 1 a group of seven dots, 2 the black hole, 3 the shadow used by SetShadow. All
    /// dots start hidden; values 1 to 6 show that many, and 0 shows a blank face. Value 7 shows the
    /// black hole with its collider and help off, which SnapToMap or Merge turn on later. The
    /// caller must parent or position the block.
    /// </summary>
    public GameObject BuildBlock(int value)
    {
        var block = Instantiate(BlockPrefab, Vector2.zero, Quaternion.identity);
        block.AddComponent<BlockProperties>();
        block.SetActive(true);
        var blockProperties = block.GetComponent<BlockProperties>();
        blockProperties.Value = value;
        var dots = block.transform.GetChild(1);
        var dotsArray = new GameObject[7];
        for (var i = 0; i < 7; i++)
        {
            dotsArray[i] = dots.GetChild(i).gameObject;
            dotsArray[i].SetActive(false);
        }
        var blackHole = block.transform.GetChild(2);
        blackHole.gameObject.SetActive(false);
        if (value == 0)
        {
        }
        else if (value == 1)
        {
            dotsArray[6].SetActive(true);
        }
        else if (value == 2)
        {
            dotsArray[2].SetActive(true);
            dotsArray[3].SetActive(true);
        }
        else if (value == 3)
        {
            dotsArray[2].SetActive(true);
            dotsArray[3].SetActive(true);
            dotsArray[6].SetActive(true);
        }
        else if (value == 4)
        {
            dotsArray[0].SetActive(true);
            dotsArray[2].SetActive(true);
            dotsArray[3].SetActive(true);
            dotsArray[5].SetActive(true);
        }
        else if (value == 5)
        {
            dotsArray[0].SetActive(true);
            dotsArray[2].SetActive(true);
            dotsArray[3].SetActive(true);
            dotsArray[5].SetActive(true);
            dotsArray[6].SetActive(true);
        }
        else if (value == 6)
        {
            dotsArray[0].SetActive(true);
            dotsArray[1].SetActive(true);
            dotsArray[2].SetActive(true);
            dotsArray[3].SetActive(true);
            dotsArray[4].SetActive(true);
            dotsArray[5].SetActive(true);
        }
        else if (value == 7)
        {
            blackHole.gameObject.SetActive(true);
            blackHole.gameObject.GetComponent<MScript>().DisableMCollider();
            blackHole.gameObject.GetComponent<MScript>().DisableHelp();
        }
        block.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().color = Colors[value];
        return block;
    }

    /// <summary>
    /// Wraps one block in a figure container at FigureStartPosition; the container stays inactive
    /// until its block is attached.
    /// </summary>
    private GameObject BuildSingleContainer(int value1)
    {
        var container = Instantiate(FigurePrefab, FigureStartPosition, Quaternion.identity);
        container.SetActive(false);
        container.AddComponent<FigureObjectProperties>();
        var leftBlock = BuildBlock(value1);
        leftBlock.transform.SetParent(container.transform, false);
        container.SetActive(true);
        return container;
    }

    /// <summary>
    /// Places the two blocks 1 unit apart, at local x -0.5 and +0.5, so each lines up with its own
    /// cell when the figure sits between two cell centres.
    /// </summary>
    private GameObject BuildDoubleContainer(int value1, int value2)
    {
        var container = Instantiate(FigurePrefab, FigureStartPosition, Quaternion.identity);
        container.SetActive(false);
        container.AddComponent<FigureObjectProperties>();
        var leftBlock = BuildBlock(value1);
        leftBlock.transform.SetParent(container.transform, false);
        leftBlock.transform.localPosition = new Vector2(-0.5f, 0);
        var rightBlock = BuildBlock(value2);
        rightBlock.transform.SetParent(container.transform, false);
        rightBlock.transform.localPosition = new Vector2(0.5f, 0);
        container.SetActive(true);
        return container;
    }

    #endregion

    #region > Map

    /// <summary>
    /// Cells are spawned at world (i, j), so cell centres are 1 unit apart and SnapToMap's 0.5
    /// tolerance matches at most one cell per block. The first figure may be a double because the
    /// board is empty.
    /// </summary>
    private void InitGame()
    {
        for (var i = 0; i < GridSize; i++)
        {
            for (var j = 0; j < GridSize; j++)
            {
                var mapBlockObject = Instantiate(CellPrefab, new Vector2(i, j), Quaternion.identity);
                mapBlockObject.SetActive(true);
                mapBlockObject.AddComponent<MapBlock>();
                var mapBlock = mapBlockObject.GetComponent<MapBlock>();
                mapBlock.Position = new Point(i, j);
                var thisSpriteRenderer = mapBlockObject.GetComponent<SpriteRenderer>();
                var bounds = thisSpriteRenderer.bounds;
                mapBlock.Center = bounds.center;
                Map[i, j] = mapBlockObject;
            }
        }
        AddFigure(true);
        ChangeState(GameState.PlayerTurn);
    }

    /// <summary>
    /// In the tutorial, builds the scripted figure for the current DemoStep and moves the
    /// highlight. Otherwise it picks random values, may swap them for values not marked dangerous,
    /// and may spawn a lone top-value block instead.
    /// </summary>
    private void AddFigure(bool canFit2)
    {
        if (!Preferences.HasDemoWatched())
        {
            Trash.SetActive(false);
            VideoAdsButton2x.SetActive(false);
            if (DemoStep == 0)
            {
                Highlights.SetActive(true);
                // Hides all four tutorial highlights before step 0's highlight is shown further
                // down.
                for (int j = 0; j < 4; j++)
                {
                    Highlights.transform.GetChild(j).gameObject.SetActive(false);
                }
                NextFigure = BuildSingleContainer(1);
                Rotator.SetActive(false);
                Hand.SetActive(true);
            }
            else if (DemoStep == 1)
            {
                NextFigure = BuildDoubleContainer(2, 1);
                Rotator.SetActive(false);
            }
            else if (DemoStep == 2)
            {
                NextFigure = BuildDoubleContainer(1, 2);
                Rotator.SetActive(true);
            }
            if (DemoStep > 0)
            {
                Highlights.transform.GetChild(DemoStep-1).gameObject.SetActive(false);
                Hand.GetComponent<Animator>().SetTrigger("next");
            }
            Highlights.transform.GetChild(DemoStep).gameObject.SetActive(true);
            DemoStep++;
        }
        else
        {
            // Random.Range excludes the upper bound, so adding 1 makes both values range from 1 to
            // AllTimeMaxValue inclusive.
            var leftValue = UnityEngine.Random.Range(1, AllTimeMaxValue + 1);
            var rightValue = UnityEngine.Random.Range(1, AllTimeMaxValue + 1);

            // Applies only once the cap has reached 6, with a chance of 1 in (5 - Difficulty):
            // Difficulty 1 draws from 1 to 4 (1 in 4), 2 draws from 1 to 3 (1 in 3), and 3 draws
            // from 1 to 2 (1 in 2).
            if ((Difficulty > 0) && ((AllTimeMaxValue == 6) && (UnityEngine.Random.Range(1, 6 - Difficulty) == 1)))
            {
                if (FreeRooms >= 5)
                {
                    for (var j = 1; j < 7; j++)
                    {
                        dangers[j] = false;
                    }
                    // A value is dangerous when an occupied cell and a checked neighbour both hold
                    // it and either of the two has a free orthogonal neighbour, so one more equal
                    // block there would make three.
                    for (var i = 0; i < GridSize; i++)
                    {
                        for (var j = 0; j < GridSize; j++)
                        {
                            var mapBlockObject = Map[i, j];
                            var mapBlock = mapBlockObject.GetComponent<MapBlock>();
                            if (mapBlock.IsOccupied)
                            {
                                var isDanger = false;
                                for (int l = -1; l <= 1; l++)
                                {
                                    for (int m = -1; m <= 1; m++)
                                    {
                                        // Skips the offsets where l equals m: the cell itself and
                                        // the diagonals (-1,-1) and (1,1). The diagonals (-1,1)
                                        // and (1,-1) are still checked along with the four
                                        // orthogonal neighbours.
                                        if (Math.Abs(l - m) == 0)
                                        {
                                            continue;
                                        }

                                        var kNew = i + l;
                                        var jNew = j + m;

                                        if ((kNew < 0) || (jNew < 0) || (kNew >= GridSize) || (jNew >= GridSize))
                                        {
                                            continue;
                                        }

                                        var mapBlockObjectChecked = Map[kNew, jNew];
                                        var mapBlockChecked = mapBlockObjectChecked.GetComponent<MapBlock>();
                                        if (mapBlockChecked.IsOccupied &&
                                            (mapBlock.LinkedBlock.GetComponent<BlockProperties>().Value ==
                                             mapBlockChecked.LinkedBlock.GetComponent<BlockProperties>().Value))
                                        {
                                            if (j < 4)
                                            {
                                                var mapBlockObjectTop = Map[i, j + 1];
                                                var mapBlockTop = mapBlockObjectTop.GetComponent<MapBlock>();
                                                if (!mapBlockTop.IsOccupied)
                                                {
                                                    isDanger = true;
                                                }
                                            }
                                            if (jNew < 4)
                                            {
                                                var mapBlockObjectTop = Map[kNew, jNew + 1];
                                                var mapBlockTop = mapBlockObjectTop.GetComponent<MapBlock>();
                                                if (!mapBlockTop.IsOccupied)
                                                {
                                                    isDanger = true;
                                                }
                                            }
                                            if (j > 0)
                                            {
                                                var mapBlockObjectBottom = Map[i, j - 1];
                                                var mapBlockBottom = mapBlockObjectBottom.GetComponent<MapBlock>();
                                                if (!mapBlockBottom.IsOccupied)
                                                {
                                                    isDanger = true;
                                                }
                                            }
                                            if (jNew > 0)
                                            {
                                                var mapBlockObjectBottom = Map[kNew, jNew - 1];
                                                var mapBlockBottom = mapBlockObjectBottom.GetComponent<MapBlock>();
                                                if (!mapBlockBottom.IsOccupied)
                                                {
                                                    isDanger = true;
                                                }
                                            }
                                            if (i > 0)
                                            {
                                                var mapBlockObjectLeft = Map[i - 1, j];
                                                var mapBlockLeft = mapBlockObjectLeft.GetComponent<MapBlock>();
                                                if (!mapBlockLeft.IsOccupied)
                                                {
                                                    isDanger = true;
                                                }
                                            }
                                            if (kNew > 0)
                                            {
                                                var mapBlockObjectLeft = Map[kNew - 1, jNew];
                                                var mapBlockLeft = mapBlockObjectLeft.GetComponent<MapBlock>();
                                                if (!mapBlockLeft.IsOccupied)
                                                {
                                                    isDanger = true;
                                                }
                                            }
                                            if (i < 4)
                                            {
                                                var mapBlockObjectRight = Map[i + 1, j];
                                                var mapBlockRight = mapBlockObjectRight.GetComponent<MapBlock>();
                                                if (!mapBlockRight.IsOccupied)
                                                {
                                                    isDanger = true;
                                                }
                                            }
                                            if (kNew < 4)
                                            {
                                                var mapBlockObjectRight = Map[kNew + 1, jNew];
                                                var mapBlockRight = mapBlockObjectRight.GetComponent<MapBlock>();
                                                if (!mapBlockRight.IsOccupied)
                                                {
                                                    isDanger = true;
                                                }
                                            }
                                        }
                                    }
                                }
                                if (isDanger)
                                {
                                    dangers[mapBlock.LinkedBlock.GetComponent<BlockProperties>().Value] = true;
                                }
                            }
                        }
                    }
                    leftValue = -1;
                    rightValue = -1;
                    // Takes the two smallest values from 1 to 6 that are not marked; for example,
                    // if 1 and 2 are dangerous, the figure gets 3 and 4.
                    for (var j = 1; j < 7; j++)
                    {
                        if (!(dangers[j]))
                        {
                            if (leftValue == -1)
                            {
                                leftValue = j;
                            }
                            else if (rightValue == -1)
                            {
                                rightValue = j;
                            }
                        }
                    }
                    // When fewer than two values are free, each missing one falls back to Range(1,
                    // AllTimeMaxValue), which here gives 1 to 5.
                    if (leftValue == -1)
                    {
                        leftValue = UnityEngine.Random.Range(1, AllTimeMaxValue);
                    }
                    if (rightValue == -1)
                    {
                        rightValue = UnityEngine.Random.Range(1, AllTimeMaxValue);
                    }
                }
            }

            // With a top-value block on the board, there is a 1 in 10 chance to spawn a single 7
            // instead.
            if (MaxValueNow == 7)
            {
                if (UnityEngine.Random.Range(0, 10) == 1)
                {
                    canFit2 = false;
                    leftValue = 7;
                }
            }
            // A double needs both a coin flip and canFit2, the flag from CheckMoreSteps that says
            // two adjacent free cells exist.
            if ((UnityEngine.Random.Range(0, 2) == 1) && canFit2)
            {
                NextFigure = BuildDoubleContainer(leftValue, rightValue);
                Rotator.SetActive(true);
            }
            else
            {
                NextFigure = BuildSingleContainer(leftValue);
                Rotator.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Prepares a revive. It overwrites three horizontally adjacent cells, (ii, jj), (1 + ii, jj)
    /// and (2 + ii, jj), with value-7 blocks, destroying what was there, and queues only the middle
    /// cell. The Merging state then finds the three 7s and blasts the 3x3 area around the middle.
    /// With ii 1 and jj 1, the blast clears x 1 to 3 and y 0 to 2.
    /// </summary>
    private void CleanupAnimated()
    {
        var ii = UnityEngine.Random.Range(1, 2);
        var jj = UnityEngine.Random.Range(1, 3);
        var blackHole = BuildBlock(7);
        var mapBlockObject1 = Map[1 + ii, jj];
        var mapBlock1 = mapBlockObject1.GetComponent<MapBlock>();
        Destroy(mapBlock1.LinkedBlock);
        mapBlock1.LinkedBlock = blackHole;
        mapBlock1.IsOccupied = true;
        blackHole.transform.position = mapBlock1.Center;
        blackHole.GetComponent<BlockProperties>().Value = 7;
        LastSnapped.AddLast(mapBlock1);

        // i == 1 is the middle cell, which was already filled above.
        for (var i = 0; i < 3; i++)
        {
            if (i == 1)
            {
                continue;
            }
            var block = BuildBlock(7);
            var mapBlockObject = Map[i + ii, jj];
            var mapBlock = mapBlockObject.GetComponent<MapBlock>();
            Destroy(mapBlock.LinkedBlock);
            mapBlock.LinkedBlock = block;
            mapBlock.IsOccupied = true;
            block.transform.position = mapBlock.Center;
            block.GetComponent<BlockProperties>().Value = 7;
        }

        ChangeState(GameState.Merging);
    }

    /// <summary>
    /// Processes one queued cell per call, the first by MapBlock's own ordering. A merge that
    /// creates a block waits 0.3 seconds before the next cell; a failed merge or a blast continues
    /// on the next frame. When the queue empties, the board is rechecked. The tutorial ends on the
    /// first successful merge at step 4.
    /// </summary>
    private void Merge()
    {

        if (LastSnapped.Count == 0)
        {
            Debug.Log("Oooops2");
            ChangeState(GameState.PlayerTurn);
            return;
        }
        var mapBlock =
            (from item in LastSnapped
             orderby item
             select item).FirstOrDefault();
        var result = Merge(mapBlock);
        if (result && (DemoStep == 4))
        {
            Preferences.MarkDemoWatched();
            Highlights.transform.GetChild(DemoStep - 1).gameObject.SetActive(false);
            Hand.SetActive(false);
            DemoStep = 0;
            Trash.SetActive(true);
            VideoAdsButton2x.SetActive(true);
        }
        LastSnapped.Remove(mapBlock);
        if (LastSnapped.Count > 0)
        {
            if (result)
            {
                ChangeState(GameState.WaitingBeforeMergingNext);
            }
            else
            {
                ChangeState(GameState.Merging);
            }
        }
        else
        {
            ChangeState(GameState.CheckMoreSteps);
        }
    }

    /// <summary>
    /// Collects the connected group of equal values through MergeValue and picks line animations
    /// for up to two matching cells in each direction. With fewer than three matches nothing
    /// changes. Otherwise each matched block scores its value times a multiplier (1 for three, 2
    /// for four, 3 for five or more), and the merge adds one coin per match: four 3s give 4 x 3 x 2
    /// = 24 points and 4 coins. Returns true only when a new block was created.
    /// </summary>
    private bool Merge(MapBlock mb)
    {
        matches.Clear();
        anims.Clear();
        // A cell emptied by an earlier merge or blast in the same chain may still be queued.
        if (mb.LinkedBlock == null)
        {
            return false;
        }
        var val = mb.LinkedBlock.GetComponent<BlockProperties>().Value;
        var X = mb.Position.X;
        var Y = mb.Position.Y;
        MergeValue(val, X, Y);
        if (CheckPosition(X, Y + 1, val))
        {
            if (CheckPosition(X, Y + 2, val))
            {
                anims.AddLast(new Anim(TB2));
            }
            else
            {
                anims.AddLast(new Anim(TB1));
            }
        }
        if (CheckPosition(X, Y - 1, val))
        {
            if (CheckPosition(X, Y - 2, val))
            {
                anims.AddLast(new Anim(BT2));
            }
            else
            {
                anims.AddLast(new Anim(BT1));
            }
        }
        if (CheckPosition(X - 1, Y, val))
        {
            if (CheckPosition(X - 2, Y, val))
            {
                anims.AddLast(new Anim(LR2));
            }
            else
            {
                anims.AddLast(new Anim(LR1));
            }
        }
        if (CheckPosition(X + 1, Y, val))
        {
            if (CheckPosition(X + 2, Y, val))
            {
                anims.AddLast(new Anim(RL2));
            }
            else
            {
                anims.AddLast(new Anim(RL1));
            }
        }

        if (matches.Count >= 3)
        {
            foreach (var anim in anims)
            {
                var animObj = Instantiate(anim.Obj);
                animObj.transform.position = new Vector2(mb.Center.x + anim.X, mb.Center.y + anim.Y);
                animObj.GetComponent<MergeAnimation>().Color = Colors[val+1];
            }
            var multiplier = 1;
            if (matches.Count == 4)
            {
                multiplier = 2;
            }
            else if (matches.Count > 4)
            {
                multiplier = 3;
            }
            // The merge cell itself is among the matches, so its block is removed here and
            // replaced below.
            foreach (var e in matches)
            {
                if (e.LinkedBlock != null)
                {
                    e.IsOccupied = false;
                    Destroy(e.LinkedBlock);
                    e.LinkedBlock = null;
                    Resources.AddScore(val*multiplier);
                }
            }
            Resources.AddCoins(matches.Count);
            if (matches.Count > 3)
            {
                Audio.Instance.PlayMerge2();
            }
            else
            {
                Audio.Instance.PlayMerge1();
            }

            // Below 7, the merge cell gets a block of the next value, which is queued again so it
            // can chain into another merge. AllTimeMaxValue follows the highest value created but
            // never exceeds 6.
            if (val < 7)
            {
                var v = val + 1;
                if (v > AllTimeMaxValue)
                {
                    AllTimeMaxValue = v;
                    if (AllTimeMaxValue == 7)
                    {
                        AllTimeMaxValue = 6;
                    }
                }
                var newVal = BuildBlock(v);
                newVal.transform.position = mb.Center;
                mb.IsOccupied = true;
                mb.LinkedBlock = newVal;
                // A fresh top-value block shows its help until the explosion demo is watched;
                // after that its collider is enabled.
                if (v == 7)
                {
                    if (!(Preferences.HasExplosionWatched()))
                    {
                        newVal.transform.GetChild(2).gameObject.GetComponent<MScript>().ShowHelp();
                    }
                    else
                    {
                        newVal.transform.GetChild(2).gameObject.GetComponent<MScript>().EnableMCollider();
                    }
                }
                LastSnapped.AddLast(mb);

                // Gives the new block the same sorting orders as blocks snapped onto the board:
                // face 2, dots 3, black hole 4.
                newVal.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sortingOrder = 2;
                var dots = newVal.transform.GetChild(1);
                var dotsArray = new GameObject[7];
                for (var i = 0; i < 7; i++)
                {
                    dotsArray[i] = dots.GetChild(i).gameObject;
                    dotsArray[i].GetComponent<SpriteRenderer>().sortingOrder = 3;
                }
                newVal.transform.GetChild(2).gameObject.GetComponent<SpriteRenderer>().sortingOrder = 4;
            }
            else
            {
                Audio.Instance.PlayExploded();
                var blast = Instantiate(Blast);
                var blastAnimation = blast.GetComponent<BlastAnimation>();
                for (int k = X - 1; k <= X + 1; k++)
                {
                    for (int l = Y - 1; l <= Y + 1; l++)
                    {
                        if ((k < 0) || (l < 0) || (k >= GridSize) || (l >= GridSize))
                        {
                            continue;
                        }

                        var mapBlockObjectOne = Map[k, l];
                        var mapBlockOne = mapBlockObjectOne.GetComponent<MapBlock>();
                        if (mapBlockOne.IsOccupied && mapBlockOne.LinkedBlock != null)
                        {
                            blastAnimation.Zombies.AddLast(mapBlockOne.LinkedBlock);
                            mapBlockOne.IsOccupied = false;
                            mapBlockOne.LinkedBlock = null;
                            Resources.AddCoins(1);
                        }
                    }
                }
                blast.transform.position = mb.Center;
                blast.GetComponent<Animator>().SetTrigger("blast");
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true only for an in-grid, occupied cell whose block holds the given value. Off-grid
    /// coordinates return false, so Merge can probe two steps out without checking bounds itself.
    /// </summary>
    private bool CheckPosition(int x, int y, int val)
    {
        if ((x < 0) || (y < 0) || (x >= GridSize) || (y >= GridSize))
        {
            return false;
        }
        var mapBlockObject = Map[x, y];
        var mapBlock = mapBlockObject.GetComponent<MapBlock>();
        if (mapBlock.IsOccupied && (mapBlock.LinkedBlock != null) &&
            (mapBlock.LinkedBlock.GetComponent<BlockProperties>().Value == val))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// An iterative flood fill from the start cell over orthogonal neighbours, appending to
    /// matches. Bounds are checked when a point is popped, and only cells holding the value are
    /// marked and expanded, so a non-matching cell may be popped several times but is never added.
    /// Starting from (2,1) with 2s at (1,1), (2,1) and (2,2), it finds all three; a 2 at (3,3)
    /// touches them only diagonally and is not reached.
    /// </summary>
    public void MergeValue(int val, int initialX, int initialY)
    {
        Stack<Point> stack = new Stack<Point>();
        stack.Push(new Point(initialX, initialY));
        for (int ii = 0; ii < GridSize; ii++)
        {
            for (int jj = 0; jj < GridSize; jj++)
            {
                marked[ii, jj] = false;
            }
        }
        while (stack.Count > 0)
        {
            var point = stack.Pop();
            var x = point.X;
            var y = point.Y;
            if ((x < 0) || (y < 0) || (x >= GridSize) || (y >= GridSize))
            {
                continue;
            }
            if (marked[x, y])
            {
                continue;
            }
            var mapBlockObject = Map[x, y];
            var mapBlock = mapBlockObject.GetComponent<MapBlock>();
            if ((mapBlock.LinkedBlock != null) && mapBlock.IsOccupied &&
                (mapBlock.LinkedBlock.GetComponent<BlockProperties>().Value == val))
            {
                matches.AddLast(mapBlock);
                stack.Push(new Point(x + 1, y));
                stack.Push(new Point(x - 1, y));
                stack.Push(new Point(x, y + 1));
                stack.Push(new Point(x, y - 1));
                marked[x, y] = true;
            }
        }
    }

    #endregion

    #region > Player Turn

    /// <summary>
    /// World spot below the grid where new figures appear and rejected ones return. The trash drop
    /// zone is x below 0.4 and y below -1.3.
    /// </summary>
    private Vector3 FigureStartPosition = new Vector2(2f, -2f);
    private GameObject SelectedFigure;
    private Vector3 SliderStartPosition;
    private Vector3 _Offset;
    /// <summary>
    /// Largest extra lift, in world units, applied to a figure while it is dragged.
    /// </summary>
    private float _DeltaUpSet = 0.75f;
    private float _DeltaUpNow = 0;
    private bool _Raised;
    private bool isRotating;
    private Vector3 _Half = new Vector3(0.5f, 0.5f, 0.5f);

    /// <summary>
    /// Handles one pointer phase per frame, reading touch first and the mouse otherwise. A press
    /// selects a Figure under the pointer and records the grab offset. A release trashes the figure
    /// in the drop zone when 200 coins are available, sends a raised figure to Processing, or
    /// treats an unraised release as a tap that rotates a double and resets it. Between press and
    /// release, the figure follows the pointer.
    /// </summary>
    private void PlayerTurn()
    {
        if ((Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began) || Input.GetMouseButtonDown(0))
        {
            Vector3 objPosition;
            if (Input.touchCount > 0)
            {
                objPosition = Camera.main.ScreenToWorldPoint(Input.touches[0].position);
            }
            else
            {
                objPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            }
            // A 2D raycast with zero direction returns the collider under the point.
            var hit = Physics2D.Raycast(objPosition, Vector2.zero);
            if (hit && hit.transform)
            {
                var obj = hit.transform.gameObject;
                if (!obj.tag.Equals("Figure"))
                {
                    return;
                }
                _Offset = objPosition - obj.transform.position;
                SelectedFigure = obj;
                if (SelectedFigure.transform.childCount == 2)
                {
                    Rotator.SetActive(false);
                }
            }
        }
        else if ((Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended) || Input.GetMouseButtonUp(0))
        {
            if (SelectedFigure != null)
            {
                if (SelectedFigure.transform.childCount == 2)
                {
                    if (DemoStep != 2)
                    {
                        Rotator.SetActive(true);
                    }
                }
                // The trash drop zone; without 200 coins the drop falls through to normal
                // placement.
                if (SelectedFigure.transform.position.x < 0.4f)
                {
                    if (SelectedFigure.transform.position.y < -1.3f)
                    {
                        if (Resources.Coins >= 200)
                        {
                            TrashFigureNow();
                            SelectedFigure = null;
                            return;
                        }
                    }
                }
                // _Raised comes from the last drag frame; a figure never lifted past the threshold
                // counts as a tap.
                if (_Raised)
                {
                    _Raised = false;
                    SetShadow(false);
                    Rotator.SetActive(false);
                    SelectedFigure.transform.localScale = Vector3.one;
                    ChangeState(GameState.Processing);
                }
                else
                {
                    if (SelectedFigure.transform.childCount > 1)
                    {
                        Rotate();
                    }
                    SelectedFigure.transform.position = FigureStartPosition;
                    SelectedFigure = null;
                }
            }
        }
        else if (SelectedFigure != null)
        {
            // Tutorial step 3 requires a rotation first, so dragging is blocked.
            if (DemoStep == 3)
            {
                return;
            }
            // Falls back to the mouse position unless a touch moved this frame.
            var touchPosition = Input.mousePosition;
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    touchPosition = Input.touches[0].position;
                }
            }
            var objPositionNew = Camera.main.ScreenToWorldPoint(touchPosition);
            _DeltaUpNow = 0;

            _Raised = false;
            // If the grab point is more than 0.1 above the start, the figure is lifted by that
            // distance, capped at 0.75, so it shows above a finger. A grab point 0.5 above the
            // start puts the figure 1.0 above it; a grab point 1.0 above puts it at 1.75.
            if ((objPositionNew.y - _Offset.y - FigureStartPosition.y) > 0.1)
            {
                _Raised = true;
                _DeltaUpNow = objPositionNew.y - _Offset.y - FigureStartPosition.y;
                if (_DeltaUpNow > _DeltaUpSet)
                {
                    _DeltaUpNow = _DeltaUpSet;
                }
                SetShadow(true);
            }
            SelectedFigure.transform.position =
                new Vector2(objPositionNew.x - _Offset.x, objPositionNew.y - _Offset.y + _DeltaUpNow);
            // DemoStep is 0 only outside the tutorial; there, the figure shrinks to half size over
            // the trash zone when the discard can be paid for.
            if (DemoStep == 0)
            {
                if (SelectedFigure.transform.position.x < 0.4f)
                {
                    if (SelectedFigure.transform.position.y < -1.3f)
                    {
                        if (Resources.Coins >= 200)
                        {
                            SelectedFigure.transform.localScale = _Half;
                        }
                        else
                        {
                            SelectedFigure.transform.localScale = Vector3.one;
                        }
                    }
                    else
                    {
                        SelectedFigure.transform.localScale = Vector3.one;
                    }
                }
                else
                {
                    SelectedFigure.transform.localScale = Vector3.one;
                }
            }
        }
    }

    /// <summary>
    /// Toggles child 3, the shadow, of each block in the selected figure; it does nothing when no
    /// figure is selected.
    /// </summary>
    private void SetShadow(bool isActive)
    {
        if (SelectedFigure == null)
        {
            return;
        }
        for (int i = 0; i < SelectedFigure.transform.childCount; i++)
        {
            var block = SelectedFigure.transform.GetChild(i);
            block.GetChild(3).gameObject.SetActive(isActive);
        }
    }

    /// <summary>
    /// Ignored on tutorial step 2 and while a rotation is running. The container turns 90 degrees
    /// clockwise over 0.2 seconds while each block turns 90 degrees the other way at once, so the
    /// blocks swap places and end with their faces upright.
    /// </summary>
    private void Rotate()
    {
        if (DemoStep == 2)
        {
            return;
        }
        if (!isRotating)
        {
            Audio.Instance.PlayRotate();
            SetShadow(false);
            StartCoroutine(RotateMe(SelectedFigure, Vector3.forward * -90, 0.2f));
            for (int i = 0; i < SelectedFigure.transform.childCount; i++)
            {
                var block = SelectedFigure.transform.GetChild(i).gameObject;
                block.transform.Rotate(Vector3.forward, 90);
                block.GetComponent<Animator>().SetTrigger("rotate");
            }
        }
    }

    /// <summary>
    /// -1 means no rotation is in progress; otherwise it holds the integer z angle captured when
    /// the rotation began.
    /// </summary>
    private int startRotation = -1;
    /// <summary>
    /// Lerps the figure by the given angle over inTime seconds. At the end it sets the angle
    /// exactly to the starting z minus 90, so frame-time steps never leave a rotation off the grid.
    /// A figure placed, and so destroyed, before the end just stops the rotation.
    /// Tutorial step 3 moves on only after the rotation finishes.
    /// </summary>
    IEnumerator RotateMe(GameObject obj, Vector3 byAngles, float inTime)
    {
        isRotating = true;
        if (startRotation == -1)
        {
            startRotation = (int)obj.transform.eulerAngles.z;
        }
        var fromAngle = obj.transform.rotation;
        var toAngle = Quaternion.Euler(obj.transform.eulerAngles + byAngles);
        for (var t = 0f; t < 1 && obj != null; t += Time.deltaTime/inTime)
        {
            obj.transform.rotation = Quaternion.Lerp(fromAngle, toAngle, t);
            yield return null;
        }
        if (obj != null)
        {
            obj.transform.eulerAngles = new Vector3(0, 0, startRotation - 90);
        }
        startRotation = -1;
        isRotating = false;
        if (!Preferences.HasDemoWatched())
        {
            if (DemoStep == 3)
            {
                Highlights.transform.GetChild(DemoStep - 1).gameObject.SetActive(false);
                Highlights.transform.GetChild(DemoStep).gameObject.SetActive(true);
                Hand.GetComponent<Animator>().SetTrigger("next");
                DemoStep++;
            }
        }
    }

    /// <summary>
    /// Per-child scratch arrays for SnapToMap, sized for the two blocks a figure can hold.
    /// </summary>
    private MapBlock[] rooms = new MapBlock[2];
    private Transform[] blocks = new Transform[2];

    /// <summary>
    /// Runs once after a raised release: a successful snap goes to merging, otherwise the figure
    /// slides back.
    /// </summary>
    private void Process()
    {
        if (SelectedFigure != null)
        {
            if (SnapToMap())
            {
                ChangeState(GameState.Merging);
            }
            else
            {
                ChangeState(GameState.FigureReturningBack);
            }
        }
        else
        {
            Debug.Log("Oops!");
        }
    }

    private Transform _FigTransform;
    private bool _FigureReturning;
    /// <summary>
    /// Chooses the debug settings URL in Request.
    /// </summary>
    private bool DEBUG_MODE;

    /// <summary>
    /// For each block of the selected figure, finds a free cell whose centre lies within 0.5 on
    /// both axes; every block must find one or the drop fails. Tutorial steps then require fixed
    /// cells: step 1 (2,2), step 2 (1,1) and (2,1) in child order, step 3 refuses every drop, and
    /// step 4 needs (3,1) and (3,2) in either order. On success each block is linked to its cell,
    /// queued in LastSnapped and given board sorting orders, and the empty container is destroyed.
    /// </summary>
    private bool SnapToMap()
    {
        var count = SelectedFigure.transform.childCount;
        var howMany = 0;
        rooms[0] = null;
        rooms[1] = null;

        for (int i = 0; i < count; i++)
        {
            blocks[i] = SelectedFigure.transform.GetChild(i);
            var block = blocks[i];
            for (var k = 0; k < GridSize; k++)
            {
                for (var j = 0; j < GridSize; j++)
                {
                    var mapBlockObject = Map[k, j];
                    var mapBlock = mapBlockObject.GetComponent<MapBlock>();
                    if (mapBlock.IsOccupied)
                    {
                        continue;
                    }
                    if (Mathf.Abs(mapBlock.Center.x - block.position.x) < 0.5f)
                    {
                        if (Mathf.Abs(mapBlock.Center.y - block.position.y) < 0.5f)
                        {
                            rooms[i] = mapBlock;
                            howMany++;
                        }
                    }
                }
            }
        }

        // A figure partly off the grid or over an occupied cell finds fewer cells than it has
        // blocks.
        if (howMany != count)
        {
            return false;
        }

        if (DemoStep == 1)
        {
            if ((rooms[0].Position.X != 2) || (rooms[0].Position.Y != 2))
            {
                return false;
            }
        }
        else if (DemoStep == 2)
        {
            if ((rooms[0].Position.X != 1) || (rooms[0].Position.Y != 1) || (rooms[1].Position.X != 2) ||
                (rooms[1].Position.Y != 1))
            {
                return false;
            }
        }
        else if (DemoStep == 3)
        {
            return false;
        }
        else if (DemoStep == 4)
        {
            bool onTargetCells = false;
            if ((rooms[0].Position.X == 3) && (rooms[0].Position.Y == 2) && (rooms[1].Position.X == 3) &&
                (rooms[1].Position.Y == 1))
            {
                onTargetCells = true;
            }
            if ((rooms[1].Position.X == 3) && (rooms[1].Position.Y == 2) && (rooms[0].Position.X == 3) &&
                (rooms[0].Position.Y == 1))
            {
                onTargetCells = true;
            }
            if (!onTargetCells)
            {
                return false;
            }
        }

        for (int i = 0; i < howMany; i++)
        {
            var block = blocks[i];
            var mapBlock = rooms[i];
            mapBlock.IsOccupied = true;
            block.position = mapBlock.Center;
            mapBlock.LinkedBlock = block.gameObject;
            // Unparenting keeps the block alive when the container is destroyed below.
            blocks[i].SetParent(null);
            LastSnapped.AddLast(mapBlock);

            block.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sortingOrder = 2;
            var dots = block.transform.GetChild(1);
            var dotsArray = new GameObject[7];
            for (var j = 0; j < 7; j++)
            {
                dotsArray[j] = dots.GetChild(j).gameObject;
                dotsArray[j].GetComponent<SpriteRenderer>().sortingOrder = 3;
            }
            block.transform.GetChild(2).gameObject.GetComponent<SpriteRenderer>().sortingOrder = 4;
            var value = block.GetComponent<BlockProperties>().Value;
            if (value == 7)
            {
                if (!(Preferences.HasExplosionWatched()))
                {
                    block.transform.GetChild(2).gameObject.GetComponent<MScript>().ShowHelp();
                }
                else
                {
                    block.transform.GetChild(2).gameObject.GetComponent<MScript>().EnableMCollider();
                }
            }

        }
        Audio.Instance.PlayPositioned();
        Destroy(SelectedFigure);
        SelectedFigure = null;
        return true;
    }

    #endregion

    #region > MENU STUFF
    /// <summary>
    /// Refreshes the title scores and the sound, theme and purchase buttons each time the title
    /// appears.
    /// </summary>
    private void ShowTitle()
    {
        UIGamePanel.SetActive(false);
        UITitlePanel.SetActive(true);
        UpdateTitleScore();
        if (UIPausePanel.activeSelf)
        {
            UIPausePanel.SetActive(false);
        }
        SetAppearence();
    }

    private void HideTitle()
    {
        UIGamePanel.SetActive(true);
        UITitlePanel.SetActive(false);
    }

    /// <summary>
    /// Starts a fresh run; clearing both flags means the first game over offers the continue panel.
    /// </summary>
    public void UIStartGame()
    {
        ContinueRevive = false;
        ContinueRestart = false;
        HideTitle();
        StartGame();
    }


    /// <summary>
    /// Shows an interstitial only when restarting from the pause menu. ContinueRestart sends the
    /// next game over straight to the title.
    /// </summary>
    public void UIRestartGame()
    {
        if (IsPaused)
        {
            if (AdMob != null)
            {
                AdMob.ShowInterstitial();
            }
        }
        ContinuePanel.SetActive(false);
        ContinueRevive = false;
        ContinueRestart = true;
        Cleanup();
        StartGame();
    }


    public void UIContinueAfterVideo()
    {
        AdMob.ShowRewardBasedVideo(3);
    }

    /// <summary>
    /// Costs 500 coins and then revives like the video path. CleanupAnimated must run before
    /// StartGame so the queued blast survives, and ContinueRevive stops StartGame from resetting
    /// the board.
    /// </summary>
    public void UIContinueForCoins()
    {
        if (Resources.SpendCoins(500))
        {
            Audio.Instance.PlaySpendCoins();
            // AFTER SPENDING
            ContinuePanel.SetActive(false);
            ContinueRevive = true;
            CleanupAnimated();
            StartGame();
        }
    }


    public void UIShowTrashHelp()
    {
        PopupTrash.SetActive(true);
        TrashHelp.SetActive(false);
        Preferences.MarkTrashWatched();
    }

    /// <summary>
    /// Button path: costs 200 coins and plays the Trashing animation. A press while the help hint
    /// is showing opens the help instead and costs nothing.
    /// </summary>
    public void UITrashFigure()
    {
        if (IsPaused || CurrentState != GameState.PlayerTurn)
        {
            return;
        }
        if (TrashHelp.activeSelf)
        {
            UIShowTrashHelp();
            return;
        }
        if (Resources.SpendCoins(200))
        {
            Audio.Instance.PlaySpendCoins();
            Trash.GetComponent<Animator>().SetTrigger("eat");
            // Clears the rotation because Translate moves in local space, so the slide-out in
            // Trashing then heads straight left on screen.
            NextFigure.transform.rotation = Quaternion.identity;
            ChangeState(GameState.Trashing);
        }
    }

    /// <summary>
    /// Drop path from PlayerTurn: the same cost, but the figure is destroyed at once and
    /// CheckMoreSteps spawns a new one.
    /// </summary>
    public void TrashFigureNow()
    {
        if (IsPaused || CurrentState != GameState.PlayerTurn)
        {
            return;
        }
        if (Resources.SpendCoins(200))
        {
            Audio.Instance.PlaySpendCoins();
            Trash.GetComponent<Animator>().SetTrigger("eat");
            Destroy(NextFigure);
            NextFigure = null;
            ChangeState(GameState.CheckMoreSteps);
        }
    }

    /// <summary>
    /// On the first game over of a run it offers to continue; after a revive or restart it returns
    /// to the title. Either way it saves progress, reports a score at or above the best, and loads
    /// a rewarded video if none is ready.
    /// </summary>
    private void GameOver()
    {
        if (!ContinueRevive && !ContinueRestart)
        {
            ContinuePanel.SetActive(true);
            if (AdMob != null)
            {
                AdMob.ShowStaticInterstitial();
            }
        }
        else
        {
            Cleanup();
            ShowTitle();
            Promo.Instance.AfterGameFinished();
            if (AdMob != null)
            {
                AdMob.ShowInterstitial();
            }
        }
        SavePreferences();
        if (Resources.Score >= Resources.BestScore)
        {
            GameServices.ReportScore(Resources.Score);
        }
        if (AdMob != null)
        {
            if (!AdMob.IsRewardedVideoLoaded())
            {
                AdMob.LoadVideo();
            }
        }
    }

    private void UpdateTitleScore()
    {
        CoinsTextTitle.text = Resources.Coins.ToString();
        ScoreTextTitle.text = Resources.Score.ToString();
        BestScoreTextTitle.text = Resources.BestScore.ToString();
    }



    #endregion

    #region > MENU BUTTONS ON CLICK

    public void UIProposeRemoveAds()
    {
        IAP.Instance.BuyRemoveAds();
    }

    public void UIPurchaseDoubleCoins()
    {
        IAP.Instance.BuyDoubleCoins();
    }

    public void UIPurchaseCoins(int id)
    {
        IAP.Instance.BuyConsumable(id);
    }


    public void UIShowLeaderboard()
    {
        GameServices.ShowLeaderboard();
    }

    public void UISwitchDayNight()
    {
        Preferences.SwitchDayNightMode();
        SetAppearence();
    }

    /// <summary>
    /// Matches the sound, theme, remove-ads and double-coins buttons to the stored preferences.
    /// </summary>
    private void SetAppearence()
    {
        TitleSoundOn.SetActive(!Preferences.IsMuted());
        TitleSoundOff.SetActive(Preferences.IsMuted());
        PauseSoundOn.SetActive(!Preferences.IsMuted());
        PauseSoundOff.SetActive(Preferences.IsMuted());
        RemoveAdsButton.SetActive(Preferences.HasAds());
        SunButton.SetActive(Preferences.NightMode != 0);
        MoonButton.SetActive(Preferences.NightMode == 0);
        DoubleCoinsButton.SetActive(!Preferences.HasDoubleCoins());
    }

    public void UIRateIt()
    {
        Application.OpenURL("market://details?id=com.example.dominoes");
    }

    public void UIPapersIO()
    {
        Application.OpenURL("market://details?id=com.example.puzzle");
    }

    public void UICircular()
    {
    }

    public void UIRewardedVideoForCoins()
    {
        AdMob.ShowRewardBasedVideo(1);
    }

    public void UIRewardedVideoFor2xOneGame()
    {
        AdMob.ShowRewardBasedVideo(2);
    }

    public void UIRewardedVideoForRevive()
    {
        AdMob.ShowRewardBasedVideo(3);
    }

    /// <summary>
    /// Reward ids 1, 2 and 3 come from UIRewardedVideoForCoins, UIRewardedVideoFor2xOneGame and the
    /// two revive buttons.
    /// </summary>
    public void OnRewardedVideo1Watched()
    {

        Resources.AddCoinsFromVideo();
        CoinsTextTitle.text = Resources.Coins.ToString();

    }

    /// <summary>
    /// Doubles coins for the rest of this game; StartGame keeps the flag through a revive.
    /// </summary>
    public void OnRewardedVideo2Watched()
    {
        Resources.DoubleCoinsForOneGame = true;
        VideoAdsButton2x.SetActive(false);
        CoinsX2TextGame.gameObject.SetActive(true);
    }

    /// <summary>
    /// Revives in the same order as UIContinueForCoins: hide the panel, set the flag, queue the
    /// blast, then resume.
    /// </summary>
    public void OnRewardedVideo3Watched()
    {
        ContinuePanel.SetActive(false);
        ContinueRevive = true;
        CleanupAnimated();
        StartGame();
    }

    public void UIMuteUnmute()
    {
        Preferences.SwitchSoundMode();
        SetAppearence();
    }

    /// <summary>
    /// Fills the six price labels from IAP before showing the shop; nothing opens while
    /// IAP.Instance is null.
    /// </summary>
    public void UIOpenStore()
    {
        if (IAP.Instance != null)
        {
            StorePrice1.text = IAP.Instance.Price1;
            StorePrice2.text = IAP.Instance.Price2;
            StorePrice3.text = IAP.Instance.Price3;
            StorePrice4.text = IAP.Instance.Price4;
            StorePrice5.text = IAP.Instance.Price5;
            StorePrice6.text = IAP.Instance.Price6;
            PopupShop.SetActive(true);
            Audio.Instance.PlaySpendCoins();
        }
    }


    #endregion

    #region OTHER

    /// <summary>
    /// Escape pauses or resumes during play. It leaves from the continue panel, and quits from the
    /// title. The continue panel is checked first because the game panel stays active under it.
    /// </summary>
    private void UICheckEscButton()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (ContinuePanel.activeSelf)
            {
                UIBackHome();
            }
            else if (UIPausePanel.activeSelf || UIGamePanel.activeSelf)
            {
                UIPause();
            }
            else if (UITitlePanel.activeSelf)
            {
                Application.Quit();
            }
        }
    }

    #endregion
}

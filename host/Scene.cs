/*
 * Builds the whole scene in code before the first frame: a main camera, and Game and MLast with
 * their public fields filled. It also makes the prefabs Game instantiates, the UI tree under a
 * Canvas root, and the Audio, IAP and Promo objects. The UI comes from the Ui table: each row
 * names a parent and its children, and Fill links every child whose name matches a public field of
 * Game or MLast. Merge prefabs get their sprite children in a fixed order because MergeAnimation
 * reads them by index.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the game's Unity scene holds: the camera, the prefabs, Game with every public field
/// filled, MLast, Audio, IAP, Promo and the UI.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Each row is a parent and its children; a name starting with '-' starts inactive. A name
    /// that is a field of Game or MLast fills it, with a Text where the field is one.
    /// </summary>
    private static readonly string[][] Ui =
    {
        new[] { "Canvas", "UITitlePanel", "-UIGamePanel", "-UIPausePanel", "-ContinuePanel", "-PopupShop", "-PopupTrash",
            "-RelatedGames1", "-PopupM" },
        new[] { "UITitlePanel", "CoinsTextTitle", "ScoreTextTitle", "BestScoreTextTitle", "MoonButton", "SunButton",
            "RemoveAdsButton", "DoubleCoinsButton", "-VideoAdsButton", "TitleSoundOn", "TitleSoundOff", "ParticlesTitle" },
        new[] { "UIGamePanel", "CoinsTextGame", "ScoreTextGame", "-CoinsX2TextGame", "BestScoreTextGame", "Trash",
            "-TrashHelp", "-Highlights", "-Hand", "-VideoAdsButton2x", "-ParticlesHighScore" },
        new[] { "UIPausePanel", "PauseSoundOn", "PauseSoundOff" },
        new[] { "PopupShop", "StorePrice1", "StorePrice2", "StorePrice3", "StorePrice4", "StorePrice5", "StorePrice6" },
        new[] { "Highlights", "Highlight1", "Highlight2", "Highlight3", "Highlight4" },
        new[] { "Trash", "TrashCap" }
    };

    public static void Build()
    {
        // Tagged MainCamera so that Camera.main finds it.
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        var game = new GameObject("Game").AddComponent<Game>();
        var mLast = new GameObject("MLast").AddComponent<MLast>();
        // The scene starts on the title screen, which Busy counts as waiting for the player.
        game.CurrentState = GameState.TitleScreen;

        game.CellPrefab = Engine.Prefab("Cell");
        game.CellPrefab.AddComponent<SpriteRenderer>();
        game.BlockPrefab = BlockPrefab();
        game.FigurePrefab = Engine.Prefab("Figure");
        game.FigurePrefab.tag = "Figure";
        game.FigurePrefab.AddComponent<BoxCollider2D>().size = new Vector2(2, 1);
        // Each merge prefab's position is its offset from the merging cell, which Anim reads back:
        // half a cell or a full cell left, right, up or down.
        game.LR1 = MergePrefab("LR1", -0.5f, 0);
        game.LR2 = MergePrefab("LR2", -1, 0);
        game.RL1 = MergePrefab("RL1", 0.5f, 0);
        game.RL2 = MergePrefab("RL2", 1, 0);
        game.TB1 = MergePrefab("TB1", 0, 0.5f);
        game.TB2 = MergePrefab("TB2", 0, 1);
        game.BT1 = MergePrefab("BT1", 0, -0.5f);
        game.BT2 = MergePrefab("BT2", 0, -1);
        game.Blast = Engine.Prefab("Blast");
        game.Blast.AddComponent<BlastAnimation>();
        game.Blast.AddComponent<Animator>();

        // Rotator sits at (2, -2) and starts hidden. Like PopupMWorld, it is not under the Canvas,
        // so Screen lists it separately.
        game.Rotator = new GameObject("Rotator");
        game.Rotator.transform.position = new Vector2(2, -2);
        game.Rotator.SetActive(false);
        mLast.PopupMWorld = new GameObject("PopupMWorld");
        mLast.PopupMWorld.SetActive(false);
        foreach (var row in Ui)
        {
            // A row's parent is looked up by name, so each row must come after the row that
            // created its parent. Otherwise a new root is made, and its children no longer count
            // as on the Canvas. The first row creates Canvas itself as a root.
            var parent = Find(row[0]) ?? new GameObject(row[0]);
            foreach (var entry in row.Skip(1))
            {
                var name = entry.TrimStart('-');
                var child = new GameObject(name);
                // A leading '-' makes the child start inactive. SetParent with false keeps the
                // child at its parent's local origin.
                child.SetActive(!entry.StartsWith("-"));
                child.transform.SetParent(parent.transform, false);
                // Trying both owners lets one name fill a field of Game, of MLast, or of neither.
                Fill(game, name, child);
                Fill(mLast, name, child);
            }
        }
        // These lines rely on Fill having set the fields, so each of these names must stay in the
        // Ui table. CoinsX2TextGame has a Text because its field is one.
        game.CoinsX2TextGame.text = "x2";
        game.Trash.AddComponent<Animator>();
        game.Hand.AddComponent<Animator>();
        game.ParticlesHighScore.AddComponent<ParticleSystem>();

        var audio = new GameObject("Audio").AddComponent<Audio>();
        // Two sources on one object, so stopping the game-over music leaves the effects alone.
        audio.Effects = audio.gameObject.AddComponent<AudioSource>();
        audio.GameOverMusic = audio.gameObject.AddComponent<AudioSource>();
        // Every public AudioClip field is filled, so no Play call reaches a null clip.
        foreach (var field in typeof(Audio).GetFields())
        {
            if (field.FieldType == typeof(AudioClip))
            {
                // Blank placeholders: only their names are heard here.
                field.SetValue(audio, new AudioClip { name = field.Name });
            }
        }
        // IAP and Promo set their static Instance in Awake.
        new GameObject("IAP").AddComponent<IAP>();
        new GameObject("Promo").AddComponent<Promo>();
    }

    private static GameObject Find(string name)
    {
        // A linear search over every transform. With duplicate names, the first one found is
        // returned; if nothing matches, null is returned.
        foreach (var transform in Engine.Find<Transform>())
        {
            if (transform.gameObject.name == name)
            {
                return transform.gameObject;
            }
        }
        return null;
    }

    private static void Fill(Component owner, string name, GameObject child)
    {
        // Only public instance fields match. A name that is not a field leaves the child as a
        // plain object.
        var field = owner.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
        if (field == null)
        {
            return;
        }
        // A Text field gets a new Text component on the child; any other field is given the
        // GameObject itself.
        if (field.FieldType == typeof(Text))
        {
            field.SetValue(owner, child.AddComponent<Text>());
        }
        else
        {
            field.SetValue(owner, child);
        }
    }

    private static GameObject Child(GameObject parent, string name)
    {
        // Parented without keeping world position, so the child sits at its parent's local origin.
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>
    /// Children by index: 0 the face, 1 the seven dots, 2 the black hole with its help hint, 3 the
    /// shadow.
    /// </summary>
    private static GameObject BlockPrefab()
    {
        var block = Engine.Prefab("Block");
        block.tag = "Block";
        block.AddComponent<Animator>();
        Child(block, "Face").AddComponent<SpriteRenderer>();
        var dots = Child(block, "Dots");
        for (var i = 0; i < 7; i++)
        {
            Child(dots, "Dot" + i).AddComponent<SpriteRenderer>();
        }
        var blackHole = Child(block, "BlackHole");
        blackHole.AddComponent<SpriteRenderer>();
        blackHole.AddComponent<BoxCollider2D>();
        blackHole.AddComponent<MScript>();
        // The hint is tagged Help and starts hidden. Screen reports BlackHoleHelp whenever any
        // such hint is active.
        var help = Child(blackHole, "BlackHoleHelp");
        help.tag = "Help";
        help.SetActive(false);
        Child(block, "Shadow").SetActive(false);
        return block;
    }

    private static GameObject MergePrefab(string name, float x, float y)
    {
        var prefab = Engine.Prefab(name);
        prefab.transform.position = new Vector2(x, y);
        prefab.AddComponent<MergeAnimation>();
        // Sprite1 and Sprite2 become children 0 and 1, the indices MergeAnimation reads.
        Child(prefab, "Sprite1").AddComponent<SpriteRenderer>();
        Child(prefab, "Sprite2").AddComponent<SpriteRenderer>();
        return prefab;
    }
}

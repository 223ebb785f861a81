/*
 * Runs a repeating demo driven by miniState. StartDemo shows the popups, creates the handler and
 * the side pieces on first use, then calls LoopDemo, which places three random blocks and sets
 * state 1. Update moves the handler to middle and merges (state 2), blasts the blocks after
 * mergeCountdown (state 3), and restarts after waitCountdown. HideDemo sets state 0, where Update
 * is idle, and needs StartDemo to have created its objects first.
 */
using System;
using UnityEngine;

public class MLast : MonoBehaviour
{
    public GameObject PopupM;
    public GameObject PopupMWorld;

    // state 0 - stopped
    // state 1 - moving the handler to the middle
    // state 2 - merging
    // state 3 - waiting before the next loop
    private int miniState;

    /// <summary>
    /// Target of the handler and the spot for the merge and blast effects; leftM and rightM sit one
    /// unit to each side of it.
    /// </summary>
    private Vector2 middle = new Vector2(2f, 1.1f);

    private float waitCountdown;
    private float mergeCountdown;

    private GameObject MHandler;
    private GameObject leftM;
    private GameObject rightM;
    private GameObject block1;
    private GameObject block2;
    private GameObject block3;

    public static MLast Instance;

    void Start()
    {
        if (Instance == null)
        {
            // Only the first MLast to run Start is stored; later instances leave it unchanged.
            Instance = this;
        }
    }

    public void HideDemo()
    {
        miniState = 0;

        // The blocks are rebuilt on every LoopDemo, while leftM, rightM and MHandler are only
        // hidden so StartDemo can reuse them.
        Destroy(block1);
        Destroy(block2);
        Destroy(block3);

        leftM.SetActive(false);
        rightM.SetActive(false);

        PopupM.SetActive(false);
        PopupMWorld.SetActive(false);
        MHandler.SetActive(false);
    }

    void LoopDemo()
    {
        leftM.SetActive(true);
        rightM.SetActive(true);

        // let's build the demo
        block1 = Game.Instance.BuildBlock(UnityEngine.Random.Range(1, 6));
        block1.transform.position = new Vector2(1f, 2.1f);

        block2 = Game.Instance.BuildBlock(UnityEngine.Random.Range(1, 6));
        block2.transform.position = new Vector2(3f, 2.1f);

        block3 = Game.Instance.BuildBlock(UnityEngine.Random.Range(1, 6));
        block3.transform.position = new Vector2(3f, 0.1f);

        // The handler starts at x = 2, already equal to middle.x, so in state 1 only its y gap of
        // 1.6 has to close.
        MHandler.transform.position = new Vector2(2f, -0.5f);
        waitCountdown = 2f;
        mergeCountdown = 0.3f;
        miniState = 1;
    }

    public void StartDemo()
    {
        PopupM.SetActive(true);
        PopupMWorld.SetActive(true);

        // The null checks create these objects once and reuse them on every later StartDemo call.
        if (MHandler == null)
        {
            MHandler = Game.Instance.BuildBlock(7);
        }

        if (leftM == null)
        {
            leftM = Game.Instance.BuildBlock(7);
            leftM.transform.position = new Vector2(1f, 1.1f);
        }

        if (rightM == null)
        {
            rightM = Game.Instance.BuildBlock(7);
            rightM.transform.position = new Vector2(3f, 1.1f);
        }

        // need to show mypointer on top of all blocks
        MHandler.SetActive(true);
        // Order 100 keeps the handler's third child drawn above the merge pieces, which
        // ShowMergeAnimation sets to 99.
        MHandler.transform.GetChild(2).GetComponent<SpriteRenderer>().sortingOrder = 100;

        LoopDemo();
    }

    void Update()
    {
        if (miniState == 1)
        {
            // Lerp with factor 2·deltaTime covers a fixed share of the remaining gap each frame;
            // at 60 fps that is about 3.3%, so shrinking 1.6 below the 0.01 tolerance takes
            // roughly 150 frames, about 2.5 s.
            MHandler.transform.position = Vector2.Lerp(MHandler.transform.position, middle, 2f * Time.deltaTime);

            if (Mathf.Abs(MHandler.transform.position.x - middle.x) < 0.01f)
            {
                if (Mathf.Abs(MHandler.transform.position.y - middle.y) < 0.01f)
                {
                    // got this block in the center, it's time to show merge animation
                    ShowMergeAnimation();
                }
            }
        }
        else if (miniState == 2)
        {
            mergeCountdown -= Time.deltaTime;
            if (mergeCountdown <= 0f)
            {
                ShowExplosionAnimation();
            }
        }
        else if (miniState == 3)
        {
            waitCountdown -= Time.deltaTime;

            if (waitCountdown <= 0)
            {
                LoopDemo();
            }
        }
    }

    void ShowMergeAnimation()
    {
        // playing an animation to merge it
        GameObject blockMerge = Instantiate(Game.Instance.LR1);
        blockMerge.transform.position = middle;
        blockMerge.GetComponent<MergeAnimation>().Color = Game.Instance.Colors[7];
        blockMerge.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = 99;
        blockMerge.transform.GetChild(1).GetComponent<SpriteRenderer>().sortingOrder = 99;

        // playing an animation to merge it
        GameObject blockMerge2 = Instantiate(Game.Instance.RL1);
        blockMerge2.transform.position = middle;
        blockMerge2.GetComponent<MergeAnimation>().Color = Game.Instance.Colors[7];
        blockMerge2.transform.GetChild(0).GetComponent<SpriteRenderer>().sortingOrder = 99;
        blockMerge2.transform.GetChild(1).GetComponent<SpriteRenderer>().sortingOrder = 99;

        leftM.SetActive(false);
        rightM.SetActive(false);

        miniState = 2;
    }

    void ShowExplosionAnimation()
    {
        GameObject explosion = Instantiate(Game.Instance.Blast);

        BlastAnimation ba = explosion.GetComponent<BlastAnimation>();
        ba.Zombies.AddLast(block1);
        ba.Zombies.AddLast(block2);
        ba.Zombies.AddLast(block3);

        explosion.transform.position = middle;
        explosion.GetComponent<Animator>().SetTrigger("blast");
        miniState = 3;
    }
}

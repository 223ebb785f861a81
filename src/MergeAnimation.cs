using UnityEngine;

/// <summary>
/// Tints its two sprites with the colour of the tile being made, and goes once it has played.
/// </summary>
public class MergeAnimation : MonoBehaviour
{
    private const float Duration = 0.3f;

    public Color Color;
    private float playedTime;

    void Start()
    {
        transform.GetChild(0).GetComponent<SpriteRenderer>().color = Color;
        transform.GetChild(1).GetComponent<SpriteRenderer>().color = Color;
    }

    void Update()
    {
        playedTime += Time.deltaTime;
        if (playedTime >= Duration)
        {
            Destroy(gameObject);
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the tiles that the blast removed; once it has played, they go with it.
/// </summary>
public class BlastAnimation : MonoBehaviour
{
    private const float Duration = 0.5f;

    public LinkedList<GameObject> Zombies = new LinkedList<GameObject>();
    private float playedTime;

    void Update()
    {
        playedTime += Time.deltaTime;
        if (playedTime >= Duration)
        {
            foreach (var zombie in Zombies)
            {
                Destroy(zombie);
            }
            Destroy(gameObject);
        }
    }
}

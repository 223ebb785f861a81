/*
 * Holds the value of a tile, on the board or in a figure.
 */
using UnityEngine;

public class BlockProperties : MonoBehaviour
{
    public int Value;
}

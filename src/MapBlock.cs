using System;
using UnityEngine;

/// <summary>
/// One cell of the board. Cells are ordered by the value of the tile they hold, an empty cell
/// counting as 0, so that Merge() takes the lower value first and a lower merge can feed a higher
/// group in the same move.
/// </summary>
public class MapBlock : MonoBehaviour, IComparable<MapBlock>
{
    public Point Position;
    public Vector3 Center;
    public bool IsOccupied;
    public GameObject LinkedBlock;

    private int Value()
    {
        if (!IsOccupied || LinkedBlock == null)
        {
            return 0;
        }
        return LinkedBlock.GetComponent<BlockProperties>().Value;
    }

    public int CompareTo(MapBlock other)
    {
        return Value().CompareTo(other.Value());
    }
}

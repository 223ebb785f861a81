using UnityEngine;

/// <summary>
/// A merge animation prefab and its offset from the merging cell, read from the prefab's own
/// position.
/// </summary>
public class Anim
{
    public GameObject Obj;
    public float X;
    public float Y;

    public Anim(GameObject obj)
    {
        Obj = obj;
        X = obj.transform.position.x;
        Y = obj.transform.position.y;
    }
}

using UnityEngine;

/// <summary>
/// Marks a figure's container.
/// </summary>
public class FigureObjectProperties : MonoBehaviour
{
}

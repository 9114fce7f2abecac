using UnityEngine;

/// <summary>
/// Pour le graphe de path, qui fonctionnent sur des points
/// permettant de créer un chemin
/// </summary>
public class Point : MonoBehaviour
{
    /// <summary>
    /// Marks a point that can start or end a generated path, and that stops a search when reached
    /// mid-path.
    /// </summary>
    public bool border;
}

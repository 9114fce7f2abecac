/*
 * Spawns a copy of the tracker prefab and attaches it, at zero local position, to the most
 * recently counted tracker transform.
 */
using System.Collections.Generic;
using UnityEngine;
using Virtualis;
using Virtualis.Device.Tracker;

public class TrackerHandler : Singleton<TrackerHandler>
{
    [SerializeField] private GameObject TrackerGameObject;

    public List<GameObject> DetectedTrackers = new List<GameObject>();

    public void AssignGameObjectToTracker()
    {
        // With Count at 0, the cast wraps to uint.MaxValue.
        Transform tracker = TrackerManager.GetTracker((uint)(TrackerManager.Count - 1));

        GameObject go = Instantiate(TrackerGameObject);
        go.transform.SetParent(tracker);
        Debug.Log(tracker);
        go.transform.localPosition = Vector3.zero;

    }
}

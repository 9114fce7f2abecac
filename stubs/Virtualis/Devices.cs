// Stand-in for the Virtualis SDK's devices: the tracker manager (the trackers that the host
// connects) and the play area's recentre, which the runtime would do.
using System.Collections.Generic;
using UnityEngine;

namespace Virtualis.Device.Tracker
{
    public class TrackerManager : PersistentSingleton<TrackerManager>
    {
        public int trackersRequired;

        public readonly List<Transform> trackers = new List<Transform>();

        public static int Count => Instance ? Instance.trackers.Count : 0;

        public static Transform GetTracker(uint index) => Instance.trackers[(int)index];
    }
}

namespace Virtualis.Tools
{
    public class SteamVR_Recenter : Singleton<SteamVR_Recenter>
    {
        public int recenterCount;

        public void Recenter()
        {
            recenterCount++;
            Debug.Log("Play area recentred");
        }
    }
}

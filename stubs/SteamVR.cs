// Stand-in for SteamVR's input (Valve.VR): which controllers are connected and which triggers are
// held, as the host's devices set them.
using System.Collections.Generic;
using UnityEngine;

namespace Valve.VR
{
    public enum SteamVR_Input_Sources
    {
        Any,
        LeftHand,
        RightHand
    }

    /// <summary>
    /// The sources (hands) for which the host's device says yes.
    /// </summary>
    public abstract class SteamVR_Action
    {
        readonly HashSet<SteamVR_Input_Sources> sources = new HashSet<SteamVR_Input_Sources>();

        internal bool Has(SteamVR_Input_Sources inputSource) => sources.Contains(inputSource);

        public void Set(SteamVR_Input_Sources inputSource, bool value)
        {
            if (value)
            {
                sources.Add(inputSource);
            }
            else
            {
                sources.Remove(inputSource);
            }
        }
    }

    public class SteamVR_Action_Boolean : SteamVR_Action
    {
        public bool GetState(SteamVR_Input_Sources inputSource) => Has(inputSource);
    }

    public class SteamVR_Action_Pose : SteamVR_Action
    {
        public bool GetDeviceIsConnected(SteamVR_Input_Sources inputSource) => Has(inputSource);
    }

    public class SteamVR_Behaviour_Pose : MonoBehaviour
    {
        public SteamVR_Action_Pose poseAction;
        public SteamVR_Input_Sources inputSource;
    }
}

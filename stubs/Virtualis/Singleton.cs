// Stand-in for the Virtualis SDK's singletons: a MonoBehaviour whose static Instance is the
// scene's one T.
using UnityEngine;

namespace Virtualis
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        public static T Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<T>();
                }
                return instance;
            }
        }
    }

    public class PersistentSingleton<T> : Singleton<T> where T : MonoBehaviour
    {
    }
}

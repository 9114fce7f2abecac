// Stand-in for the Unity player loop: the scene's objects, scene load, message order, frames,
// coroutines and delayed destroys. The start and the tests drive it (Load, Step, Run).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<(Object target, float time)> destroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int nextOrder;
        static bool loading;
        static bool inFrame;
        static bool endOfFrame;

        static int frameCount;

        /// <summary>
        /// Loads a scene: what build creates is set up first, then every Awake and OnEnable runs in
        /// creation order; Start runs at the next frame.
        /// </summary>
        public static void Load(Action build)
        {
            foreach (GameObject old in objects.ToList())
            {
                DestroyNow(old);
            }
            objects.Clear();
            components.Clear();
            routines.Clear();
            destroys.Clear();
            frameCount = 0;
            Time.Reset();
            Input.Reset();
            Application.Reset();
            Physics.Reset();
            loading = true;
            try
            {
                build();
            }
            finally
            {
                loading = false;
            }
            foreach (Component component in components.ToList())
            {
                if (InScene(component.gameObject) && component.gameObject.activeInHierarchy)
                {
                    Wake(component);
                }
            }
        }

        /// <summary>
        /// Takes an object and its children out of the scene: it is never updated nor found, and
        /// Instantiate copies it.
        /// </summary>
        public static void MakePrefab(GameObject prefab)
        {
            prefab.isPrefab = true;
            for (int i = 0; i < prefab.transform.childCount; i++)
            {
                MakePrefab(prefab.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Runs the frames of that much game time (scaled by Time.timeScale).
        /// </summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds - 1e-3f;
            while (Time.time < end && Time.timeScale > 0 && !Application.quitting)
            {
                Step();
            }
        }

        public static void Step()
        {
            frameCount++;
            inFrame = true;
            Time.Advance();
            Input.NextFrame();
            // Physics moves once per frame by that frame's delta time, and no FixedUpdate or
            // LateUpdate message is ever sent. Unity steps physics at a fixed rate and calls both.
            Physics.Step(Time.deltaTime);
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>().Where(b => b.awoken && !b.started && b.enabled).ToList())
            {
                behaviour.started = true;
                object result = Send(behaviour, "Start");
                if (result is IEnumerator routine)
                {
                    StartCoroutine(behaviour, routine);
                }
            }
            foreach (Component component in Live<Component>().ToList())
            {
                if (!component || !component.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (component is MonoBehaviour behaviour)
                {
                    if (behaviour.enabled && behaviour.started)
                    {
                        Send(behaviour, "Update");
                    }
                }
                else
                {
                    component.Tick(Time.deltaTime);
                }
            }
            foreach (Routine routine in routines.ToList())
            {
                if (!routine.atEndOfFrame && routine.Ready())
                {
                    Resume(routine);
                }
            }
            endOfFrame = true;
            foreach (Routine routine in routines.ToList())
            {
                if (routine.atEndOfFrame && routine.Ready())
                {
                    Resume(routine);
                }
            }
            endOfFrame = false;
            foreach (var due in destroys.Where(d => d.time <= Time.time).ToList())
            {
                destroys.Remove(due);
                DestroyNow(due.target);
            }
            inFrame = false;
        }

        internal static void Register(GameObject gameObject) => objects.Add(gameObject);

        internal static void Register(Component component)
        {
            component.order = nextOrder++;
            components.Add(component);
        }

        static bool InScene(GameObject gameObject) => gameObject && !gameObject.isPrefab;

        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(o => InScene(o) && o.activeInHierarchy);

        internal static IEnumerable<T> FindAll<T>() => Live<Component>().Where(c => c.gameObject.activeInHierarchy).OfType<T>();

        static IEnumerable<T> Live<T>() where T : Component => components.OfType<T>().Where(c => c && InScene(c.gameObject));

        internal static void Added(Component component)
        {
            if (!loading && InScene(component.gameObject) && component.gameObject.activeInHierarchy)
            {
                Wake(component);
            }
        }

        static void Wake(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Send(behaviour, "Awake");
                }
                if (behaviour.enabled && behaviour)
                {
                    Send(behaviour, "OnEnable");
                }
            }
        }

        /// <summary>
        /// No OnDisable is sent to the behaviours of an object being deactivated, unlike Unity.
        /// </summary>
        internal static void ActiveChanged(GameObject gameObject)
        {
            if (loading || !InScene(gameObject))
            {
                return;
            }
            var subtree = new List<GameObject>();
            Gather(gameObject.transform, subtree);
            if (gameObject.activeInHierarchy)
            {
                foreach (GameObject node in subtree.Where(n => n.activeInHierarchy))
                {
                    foreach (Component component in node.components.ToList())
                    {
                        Wake(component);
                    }
                }
            }
            else
            {
                // Deactivating an object stops its behaviours' coroutines, as in Unity.
                foreach (Routine routine in routines.Where(r => subtree.Contains(r.owner.gameObject)))
                {
                    routine.done = true;
                }
                routines.RemoveAll(r => r.done);
            }
        }

        static void Gather(Transform node, List<GameObject> into)
        {
            into.Add(node.gameObject);
            for (int i = 0; i < node.childCount; i++)
            {
                Gather(node.GetChild(i), into);
            }
        }

        /// <summary>
        /// Calls a message (Awake, Start, Update, OnCollisionEnter...) if the behaviour has it. An
        /// exception is logged and the frame goes on, as in Unity.
        /// </summary>
        internal static object Send(Component target, string message, params object[] args)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= args.Length);
                }
                messages[(type, message)] = method;
            }
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, args.Take(method.GetParameters().Length).ToArray());
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError($"{message} of {type.Name} on {target.gameObject.name}: {e.InnerException}");
                return null;
            }
        }

        internal static void Broadcast(string message)
        {
            foreach (MonoBehaviour behaviour in FindAll<MonoBehaviour>().ToList())
            {
                Send(behaviour, message);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.gameObject.name}' is inactive!");
                return null;
            }
            var routine = new Routine { owner = owner, body = body };
            routines.Add(routine);
            Resume(routine);
            return new Coroutine();
        }

        static void Resume(Routine routine)
        {
            if (routine.done || !routine.owner)
            {
                routines.Remove(routine);
                return;
            }
            bool more;
            try
            {
                more = routine.body.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError($"Coroutine of {routine.owner.GetType().Name}: {e}");
                more = false;
            }
            if (!more)
            {
                routine.done = true;
                routines.Remove(routine);
                return;
            }
            routine.Wait(routine.body.Current, inFrame && !endOfFrame ? frameCount : frameCount + 1);
        }

        sealed class Routine
        {
            internal MonoBehaviour owner;
            internal IEnumerator body;
            internal bool done;
            internal bool atEndOfFrame;
            int frame;
            float gameTime = float.MinValue;
            float realTime = float.MinValue;
            CustomYieldInstruction custom;

            /// <summary>
            /// Any yielded value other than WaitForEndOfFrame, WaitForSeconds,
            /// WaitForSecondsRealtime or a CustomYieldInstruction waits exactly one frame. So
            /// yielding a Coroutine or a nested IEnumerator does not wait for it to finish, as it
            /// would in Unity.
            /// </summary>
            internal void Wait(object instruction, int endOfFrameFrame)
            {
                atEndOfFrame = instruction is WaitForEndOfFrame;
                frame = atEndOfFrame ? endOfFrameFrame : frameCount + 1;
                gameTime = instruction is WaitForSeconds seconds ? Time.time + seconds.seconds : float.MinValue;
                realTime = instruction is WaitForSecondsRealtime real ? Time.unscaledTime + real.seconds : float.MinValue;
                custom = instruction as CustomYieldInstruction;
            }

            internal bool Ready() =>
                !done && frameCount >= frame && Time.time >= gameTime && Time.unscaledTime >= realTime
                && (custom == null || !custom.keepWaiting);
        }

        public static GameObject Instantiate(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, null, map);
            foreach (Component component in map.Values.OfType<Component>())
            {
                Relink(component, map);
            }
            foreach (GameObject node in map.Values.OfType<GameObject>())
            {
                foreach (Component component in node.components.ToList())
                {
                    Added(component);
                }
            }
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(parent == null ? original.name + "(Clone)" : original.name) { tag = original.tag };
            copy.SetActive(original.activeSelf);
            map[original] = copy;
            map[original.transform] = copy.transform;
            Transform from = original.transform, to = copy.transform;
            to.Place(parent, from.localPosition, from.localRotation, from.localScale);
            foreach (Component component in original.components.Where(c => c && !(c is Transform)))
            {
                var clone = (Component)component.ShallowCopy();
                clone.awoken = clone.started = false;
                copy.Attach(clone);
                map[component] = clone;
            }
            for (int i = 0; i < from.childCount; i++)
            {
                Copy(from.GetChild(i).gameObject, to, map);
            }
            return copy;
        }

        /// <summary>
        /// A copy's references to objects of the copied tree point to their copies, as in Unity;
        /// lists are copied so that the copy does not share them.
        /// </summary>
        static void Relink(Component component, Dictionary<Object, Object> map)
        {
            // Only non-readonly generic lists get fresh copies. Arrays and readonly lists stay
            // shared with the original, whereas Unity gives the copy its own serialized arrays.
            for (Type t = component.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(component);
                    if (value is Object obj && map.TryGetValue(obj, out Object mapped))
                    {
                        field.SetValue(component, mapped);
                    }
                    else if (value is IList list && value.GetType().IsGenericType && !field.IsInitOnly)
                    {
                        var copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list)
                        {
                            copy.Add(item is Object o && map.TryGetValue(o, out Object m) ? m : item);
                        }
                        field.SetValue(component, copy);
                    }
                }
            }
        }

        internal static void Destroy(Object target, float delay)
        {
            if (target)
            {
                destroys.Add((target, Time.time + delay));
            }
        }

        /// <summary>
        /// Sends neither OnDisable nor OnDestroy, which Unity calls on the behaviours of a
        /// destroyed object.
        /// </summary>
        internal static void DestroyNow(Object target)
        {
            if (!target)
            {
                return;
            }
            if (target is GameObject gameObject)
            {
                for (int i = gameObject.transform.childCount - 1; i >= 0; i--)
                {
                    DestroyNow(gameObject.transform.GetChild(i).gameObject);
                }
                foreach (Component component in gameObject.components)
                {
                    component.destroyed = true;
                }
                gameObject.transform.Detach();
                objects.Remove(gameObject);
                routines.RemoveAll(r => r.owner.gameObject == gameObject);
            }
            else if (target is Component component && !(target is Transform))
            {
                component.gameObject.components.Remove(component);
                routines.RemoveAll(r => r.owner == component);
            }
            else if (target is Transform)
            {
                return;
            }
            target.destroyed = true;
            components.RemoveAll(c => c.destroyed);
        }
    }
}

// Stand-in for Unity's runtime services (UnityEngine): Time, Input, Application, Debug, the
// coroutine yields and the Inspector attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeScale { get; set; } = 1;

        internal static void Reset()
        {
            deltaTime = time = unscaledTime = 0;
            timeScale = 1;
        }

        internal static void Advance()
        {
            deltaTime = Engine.FrameTime * timeScale;
            time += deltaTime;
            unscaledTime += Engine.FrameTime;
        }
    }

    /// <summary>
    /// Only three key codes exist in this stub, whereas Unity's KeyCode lists every key and button.
    /// </summary>
    public enum KeyCode
    {
        None,
        C,
        D
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> next = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> previous = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);

        /// <summary>
        /// The host's keyboard: the key is held during the next frame.
        /// </summary>
        public static void Press(KeyCode key) => next.Add(key);

        internal static void NextFrame()
        {
            previous.Clear();
            previous.UnionWith(held);
            held.Clear();
            held.UnionWith(next);
            next.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            next.Clear();
            previous.Clear();
        }
    }

    public static class Application
    {
        /// <summary>
        /// These are fixed values in this stub, whereas Unity reports whether play mode is running
        /// and whether the code runs inside the Editor.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;
        /// <summary>
        /// A bool property in this stub, whereas in Unity, Application.quitting is an event that is
        /// raised when the application quits.
        /// </summary>
        public static bool quitting { get; private set; }

        /// <summary>
        /// Sends OnApplicationQuit to the scene's behaviours; the host ends the run.
        /// </summary>
        public static void Quit()
        {
            if (!quitting)
            {
                quitting = true;
                Engine.Broadcast("OnApplicationQuit");
            }
        }

        internal static void Reset() => quitting = false;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                LogError("Assertion failed: " + message);
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float seconds) => this.seconds = seconds;

        // The engine resumes it once that much unscaled time has passed.
        public override bool keepWaiting => false;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;

        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;

        public override bool keepWaiting => predicate();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped in this stub, whereas Unity's HeaderAttribute keeps it in its
        /// header field.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SpaceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type type;

        public RequireComponent(Type type) => this.type = type;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute
    {
    }
}

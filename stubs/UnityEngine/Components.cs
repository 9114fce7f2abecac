// Stand-in for Unity's built-in components and assets (UnityEngine): camera, canvas, meshes,
// materials, sprites, animator, audio, particles and textures. Nothing is drawn or heard; art
// is a blank placeholder.
using System.Collections.Generic;
using System.Linq;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>
        /// Does not check that the camera is enabled, as Unity's Camera.main does.
        /// </summary>
        public static Camera main => Engine.FindAll<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        // The renderer is not rebuilt: rendering draws nothing into the target.
        public void Render()
        {
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class RectTransform : Component
    {
        public Vector2 sizeDelta { get; set; }
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Vector2 mainTextureOffset { get; set; }
    }

    public class MeshRenderer : Component
    {
        public Material material { get; set; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class AnimationCurve
    {
        readonly float[] times;
        readonly float[] values;

        AnimationCurve(float[] times, float[] values)
        {
            this.times = times;
            this.values = values;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new[] { timeStart, timeEnd }, new[] { valueStart, valueEnd });

        /// <summary>
        /// Draws straight lines between keys. Unity follows each key's tangents, which give the
        /// same line only for curves made by Linear.
        /// </summary>
        public float Evaluate(float time)
        {
            if (time <= times[0])
            {
                return values[0];
            }
            for (int i = 1; i < times.Length; i++)
            {
                if (time <= times[i])
                {
                    return Mathf.Lerp(values[i - 1], values[i], (time - times[i - 1]) / (times[i] - times[i - 1]));
                }
            }
            return values[values.Length - 1];
        }
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        /// <summary>
        /// Does nothing in this stub. Unity's Animator switches to the given state.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
        }

        /// <summary>
        /// Stores any name. Unity sets only parameters defined on the controller and warns on
        /// others.
        /// </summary>
        public void SetBool(string name, bool value) => parameters[name] = value;

        public void SetFloat(string name, float value) => parameters[name] = value;

        public bool GetBool(string name) => parameters.TryGetValue(name, out object value) && (bool)value;

        public float GetFloat(string name) => parameters.TryGetValue(name, out object value) ? (float)value : 0;
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        float playedTime;

        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1;
        public float volume { get; set; } = 1;
        /// <summary>
        /// Only stored here: Awake never plays the clip, unlike Unity.
        /// </summary>
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            playedTime = 0;
        }

        public void Stop() => isPlaying = false;

        internal override void Tick(float deltaTime)
        {
            playedTime += deltaTime * Mathf.Abs(pitch);
            if (isPlaying && (clip == null || playedTime >= clip.length))
            {
                isPlaying = false;
            }
        }
    }

    public class ParticleSystem : Component
    {
        readonly List<float> ages = new List<float>();

        public struct Particle
        {
        }

        public class MainModule
        {
            public int maxParticles { get; set; } = 1000;
            public float startLifetime { get; set; } = 5;
        }

        public MainModule main { get; } = new MainModule();
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Only sets the flag. Nothing is emitted over time as Unity does while playing, so
        /// particles come only from Emit.
        /// </summary>
        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;

        public void Emit(int count)
        {
            for (int i = 0; i < count && ages.Count < main.maxParticles; i++)
            {
                ages.Add(0);
            }
        }

        /// <summary>
        /// Returns the number of live particles.
        /// </summary>
        public int GetParticles(Particle[] particles) => Mathf.Min(ages.Count, particles.Length);

        internal override void Tick(float deltaTime)
        {
            for (int i = 0; i < ages.Count; i++)
            {
                ages[i] += deltaTime;
            }
            ages.RemoveAll(age => age >= main.startLifetime);
        }
    }

    public enum TextureFormat
    {
        ARGB32
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Texture2D : Texture
    {
        byte[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        // The camera draws nothing, so the pixels read from the active render texture stay blank.
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public byte[] EncodeToPNG()
        {
            using var stream = new System.IO.MemoryStream();
            new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }
    }
}

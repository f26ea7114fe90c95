// Stand-in for Unity: renderers that keep their values without drawing, blank placeholder assets (sprites,
// textures, materials, meshes, audio clips), particles, audio sources, the camera, curves, GUI.Label and Handheld.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Texture2D : Texture { }

    public class Sprite : Object
    {
        [NonSerialized] Texture2D mTexture;
        /// <summary>
        /// Gives a blank Texture2D named after the sprite, made on first use, where Unity returns
        /// the texture the sprite was cut from.
        /// </summary>
        public Texture2D texture { get { return mTexture ?? (mTexture = new Texture2D { name = name }); } }
    }

    public class Material : Object
    {
        [NonSerialized] Dictionary<string, object> mProperties = new Dictionary<string, object>();
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            foreach (var p in source.mProperties) mProperties[p.Key] = p.Value;
        }
        public Color color { get; set; } = Color.white;
        /// <summary>
        /// A property never set gives 0 here, whereas Unity returns the default that the material's
        /// shader defines for it.
        /// </summary>
        public float GetFloat(string property) { return mProperties.TryGetValue(property, out var v) && v is float f ? f : 0f; }
        public void SetFloat(string property, float value) { mProperties[property] = value; }
        public void SetTexture(string property, Texture value) { mProperties[property] = value; }
    }

    public class Mesh : Object
    {
        /// <summary>
        /// Plain fields that hand out the arrays themselves, so editing an element changes the mesh
        /// at once; Unity's properties return copies that must be assigned back.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Bounds bounds { get; private set; }
        public Mesh() { }
        internal Mesh(Mesh source)
        {
            name = source.name;
            vertices = (Vector3[])source.vertices.Clone();
            triangles = (int[])source.triangles.Clone();
            uv = (Vector2[])source.uv.Clone();
            bounds = source.bounds;
        }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = vertices[0], max = vertices[0];
            foreach (var v in vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) / 2, max - min);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        [NonSerialized] bool mOwned;
        public Mesh mesh
        {
            get
            {
                if (!mOwned)
                {
                    sharedMesh = sharedMesh != null ? new Mesh(sharedMesh) : new Mesh();
                    mOwned = true;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; mOwned = true; }
        }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        public int sortingOrder;
        public bool enabled = true;
        [NonSerialized] bool mOwned;
        public Material material
        {
            get
            {
                if (!mOwned)
                {
                    sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material { name = "Default" };
                    mOwned = true;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; mOwned = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
    }

    public class Animator : Behaviour { }

    public class ParticleSystem : Component
    {
        public MinMaxGradient m_StartColor = Color.white;
        public MinMaxCurve m_StartRotation;
        public MinMaxCurve m_StartSize = 1f;
        [NonSerialized] bool mPlaying;

        public bool isPlaying { get { return mPlaying; } }
        public MainModule main { get { return new MainModule(this); } }
        /// <summary>
        /// Only flips isPlaying. Nothing is emitted and child systems are not started, whereas
        /// Unity's Play also plays children by default.
        /// </summary>
        public void Play() { mPlaying = true; }
        public void Stop() { mPlaying = false; }
        public void Clear() { }

        public struct MainModule
        {
            readonly ParticleSystem mSystem;
            internal MainModule(ParticleSystem system) { mSystem = system; }
            public MinMaxGradient startColor { get { return mSystem.m_StartColor; } set { mSystem.m_StartColor = value; } }
            public MinMaxCurve startRotation { get { return mSystem.m_StartRotation; } set { mSystem.m_StartRotation = value; } }
            public MinMaxCurve startSize { get { return mSystem.m_StartSize; } set { mSystem.m_StartSize = value; } }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public float constant { get { return constantMax; } }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }
    }

    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public class AudioClip : Object
    {
        [NonSerialized] AudioDataLoadState mState = AudioDataLoadState.Unloaded;
        public AudioDataLoadState loadState { get { return mState; } }
        /// <summary>
        /// Marks the clip Loaded at once and always returns true, while Unity can pass through
        /// Loading when data loads in the background.
        /// </summary>
        public bool LoadAudioData() { mState = AudioDataLoadState.Loaded; return true; }
    }

    public class AudioSource : Behaviour
    {
        // what was played as one-shots, newest last (the stand-in records instead of sounding)
        public static readonly List<string> sPlayedOneShots = new List<string>();
        public AudioClip clip;
        public bool loop;
        [NonSerialized] bool mPlaying;
        public bool isPlaying { get { return mPlaying; } }
        public void Play() { mPlaying = clip != null; }
        public void Stop() { mPlaying = false; }
        public void Pause() { mPlaying = false; }
        public void UnPause() { mPlaying = clip != null; }
        public void PlayOneShot(AudioClip oneShot) { if (oneShot != null) sPlayedOneShots.Add(oneShot.name); }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];

        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time > keys[i].time) continue;
                Keyframe a = keys[i - 1], b = keys[i];
                float dt = b.time - a.time;
                if (dt <= 0) return b.value;
                float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * a.outTangent * dt
                    + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * b.inTangent * dt;
            }
            return keys[keys.Length - 1].value;
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        /// <summary>
        /// Returns any Camera found, without the MainCamera tag and enabled checks that Unity's
        /// Camera.main applies.
        /// </summary>
        public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }

        Vector3 Center { get { return transform.position; } }
        float HalfWidth { get { return orthographicSize * Screen.width / Screen.height; } }

        /// <summary>
        /// These conversions always use orthographic math over the whole screen, with no
        /// perspective mode and no viewport rect applied.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            return new Vector3(Center.x + (p.x * 2 - 1) * HalfWidth, Center.y + (p.y * 2 - 1) * orthographicSize, Center.z + p.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            return new Vector3((p.x - Center.x) / HalfWidth / 2 + 0.5f, (p.y - Center.y) / orthographicSize / 2 + 0.5f, p.z - Center.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            return ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z));
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class GUIStyleState { public Color textColor; }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        // labels drawn in this frame's OnGUI, for the host's screen dump
        internal static readonly List<string> sLabels = new List<string>();
        public static void Label(Rect position, string text, GUIStyle style) { sLabels.Add(text); }
    }

    public static class Handheld
    {
        public static int sVibrations;
        public static void Vibrate() { sVibrations++; }
    }
}

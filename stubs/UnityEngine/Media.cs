// Stand-in for the Unity engine: GUI drawing, styles, textures, materials, animation, sound and particles.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextClipping { Overflow, Clip }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Font : Object { }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public int width { get; }
        public int height { get; }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        public Material material { get; set; }
    }

    public sealed class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public TextClipping clipping { get; set; }
        public bool richText { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public Font font { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
    }

    public class GUI
    {
        internal static readonly Dictionary<(float, float), string> shown = new Dictionary<(float, float), string>();

        /// <summary>
        /// Draws nothing in this stub.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            var spot = (position.x, position.y);
            // Prints the text to the console only when it differs from the last text shown at the
            // same x and y, and draws nothing, unlike Unity, which renders the label on every GUI
            // pass.
            if (shown.TryGetValue(spot, out var last) && last == text) return;
            shown[spot] = text;
            Console.WriteLine(text);
        }
    }

    public sealed class AnimationState
    {
        public string name { get; set; }
        public float time { get; set; }
    }

    public sealed class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        string playing;

        public AnimationState this[string name]
        {
            get
            {
                if (!states.TryGetValue(name, out var s)) states[name] = s = new AnimationState { name = name };
                return s;
            }
        }

        public bool isPlaying => playing != null;

        public bool IsPlaying(string name) => playing == name;

        public bool Play(string animation)
        {
            // Only records the name and resets its time, then always returns true, unlike Unity,
            // which returns false when no such clip exists and plays nothing.
            playing = animation;
            this[animation].time = 0;
            return true;
        }
    }

    public class AudioClip : Object { }

    public sealed class AudioListener : Behaviour { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop is called, unlike Unity, where it turns false when the
        /// clip ends; no sound is played.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip, float volumeScale) => isPlaying = true;
    }

    public struct Particle
    {
        public Vector3 position;
        public Vector3 velocity;
        public float size;
        public float energy;
        public Color color;
        public float rotation;
        public float angularVelocity;
    }

    public class ParticleEmitter : Component
    {
        Particle[] list = new Particle[0];

        public Particle[] particles
        {
            get => (Particle[])list.Clone();
            set => list = (Particle[])value.Clone();
        }

        public int particleCount => list.Length;

        public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color, float rotation, float angularVelocity)
        {
            Array.Resize(ref list, list.Length + 1);
            list[list.Length - 1] = new Particle { position = pos, velocity = velocity, size = size, energy = energy, color = color, rotation = rotation, angularVelocity = angularVelocity };
        }

        public void ClearParticles() => list = new Particle[0];
    }
}

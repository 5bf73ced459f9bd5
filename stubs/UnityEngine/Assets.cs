// Stand-in for Unity's assets and simple components (Sprite, Texture2D, Mesh, Font, AudioClip,
// AudioSource, AudioListener, Camera, Canvas, CanvasGroup) and the inspector attributes. There is no sound
// device: an AudioSource keeps what it plays and reports it to the host.
using System;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold
    }

    public enum TextAnchor
    {
        UpperLeft,
        MiddleCenter
    }

    public enum HorizontalWrapMode
    {
        Wrap
    }

    public enum VerticalWrapMode
    {
        Overflow
    }

    public class Texture2D : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // Only the texture's name is kept; rect, pivot and pixelsPerUnit are ignored, though a
            // Unity sprite keeps them.
            return new Sprite { name = texture != null ? texture.name : "" };
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
    }

    public class Font : Object
    {
    }

    public class AudioClip : Object
    {
        internal float[] samples;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // frequency and stream are ignored; a Unity clip keeps its frequency.
            return new AudioClip { name = name, samples = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, samples, offsetSamples, Math.Min(data.Length, samples.Length - offsetSamples));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying stays true until Stop is called, unlike Unity, where it turns false once a
            // non-looping clip ends.
            isPlaying = clip != null;
            if (isPlaying) Engine.Played(this, clip, volume);
        }

        public void Stop()
        {
            isPlaying = false;
        }

        /// <summary>
        /// Plays at the source volume times volumeScale, with the source's current pitch.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) Engine.Played(this, clip, volume * volumeScale);
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            // Any enabled camera on an active object qualifies here; Unity's Camera.main takes
            // only a camera tagged MainCamera.
            get { return Engine.FindActive<Camera>().FirstOrDefault(camera => camera.enabled); }
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    /// <summary>
    /// The host draws every canvas as a screen-space overlay of its screen.
    /// </summary>
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float min)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }
}

// Stand-in for Unity's art assets as blank placeholders (Sprite, Texture2D, RenderTexture, Material, Mesh, TextAsset...), for running the game headless on .NET.
using System;
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    // As Unity's: RGBA32 with a full mip chain unless asked otherwise; the raw data holds every level.
    public class Texture2D : Texture
    {
        byte[] data;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            int size = 0;
            for (int w = width, h = height; ; w = Math.Max(1, w / 2), h = Math.Max(1, h / 2))
            {
                size += w * h * 4;
                if (!mipChain || w == 1 && h == 1) break;
            }
            data = new byte[size];
        }

        public byte[] GetRawTextureData() => (byte[])data.Clone();

        public void LoadRawTextureData(byte[] bytes)
        {
            if (bytes.Length < data.Length) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            Array.Copy(bytes, data, data.Length);
        }
        public void Apply() { }

        internal override Object CloneObject()
        {
            var copy = (Texture2D)base.CloneObject();
            copy.data = (byte[])data.Clone();
            return copy;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Depth and format are ignored in this stub, while Unity uses them to create the texture's
        /// buffers.
        /// </summary>
        public RenderTexture(int width, int height, int depth, GraphicsFormat format)
        {
            this.width = width;
            this.height = height;
        }
    }

    public static class Graphics
    {
        // Nothing is rendered: a blit copies nothing.
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public static class ScreenCapture
    {
        /// <summary>
        /// Unity fills the texture with the rendered frame; this stub returns a blank texture (all
        /// zero bytes) of the screen's size.
        /// </summary>
        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height) { name = "Screenshot" };
    }

    // A blank sprite: a placeholder texture of its size.
    public class Sprite : Object
    {
        Texture2D tex;

        public Sprite() { }

        public Texture2D texture => tex ??= new Texture2D(1, 1) { name = name };
        public Rect rect => new Rect(0f, 0f, texture.width, texture.height);
    }

    public class Material : Object
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();

        internal Material() { }
        public Material(Material source)
        {
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetFloat(string property, float value) => properties[property] = value;
        public float GetFloat(string property) => properties.TryGetValue(property, out var v) && v is float f ? f : 0f;
        public void SetColor(string property, Color value) => properties[property] = value;
        public Color GetColor(string property) => properties.TryGetValue(property, out var v) && v is Color c ? c : Color.white;
        public void SetTexture(string property, Texture value) => properties[property] = value;
        Texture GetTexture(string property) => properties.TryGetValue(property, out var v) ? v as Texture : null;

        internal override Object CloneObject()
        {
            var copy = (Material)base.CloneObject();
            copy.properties = new Dictionary<string, object>(properties);
            return copy;
        }
    }

    // A mesh with named blend shapes (none unless the layout gives them).
    public class Mesh : Object
    {
        public List<string> blendShapeNames = new List<string>();

        public int blendShapeCount => blendShapeNames.Count;
        public int GetBlendShapeIndex(string blendShapeName) => blendShapeNames.IndexOf(blendShapeName);
    }

    public class TextAsset : Object
    {
        readonly string content;

        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text ?? ""; }

        public string text => content;
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(content);
        public override string ToString() => content;
    }

    public class LightProbes : Object { }

    public static class LightmapSettings
    {
        public static LightProbes lightProbes { get; set; }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    // A curve evaluated linearly between its keys.
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public int length => keys.Length;

        /// <summary>
        /// Unity interpolates between keys along their tangents, so mid-key values here match Unity
        /// only where the curve is a straight line; before the first key and after the last, this
        /// holds the end value.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                {
                    var a = keys[i - 1]; var b = keys[i];
                    return b.time > a.time ? a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time) : b.value;
                }
            return keys[keys.Length - 1].value;
        }
    }
}

// Stand-in for Unity's asset and presentation components: Texture2D (decoded/encoded with StbImageSharp and
// StbImageWriteSharp), Sprite, Material, Renderer, Animator (records the state played), AudioSource/AudioClip,
// AudioMixer (its exposed parameters).
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        private byte[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        public int width { get; private set; }
        public int height { get; private set; }

        public bool LoadImage(byte[] data)
        {
            try
            {
                ImageResult image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                pixels = image.Data;
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public byte[] EncodeToPNG()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WritePng(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot argument is ignored in this stub; Unity keeps it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = "Sprite " + texture.width + "x" + texture.height };
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;

        public Material()
        {
        }

        public Material(Material source)
        {
            color = source.color;
            name = source.name;
        }
    }

    public class Renderer : Component
    {
        private Material instance;

        public Material material
        {
            // With no material set, this stub gives a fresh white Material; Unity instead returns
            // a copy of the renderer's shared material.
            get { return instance ?? (instance = new Material()); }
            set { instance = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Animator : Behaviour
    {
        internal readonly HashSet<string> triggers = new HashSet<string>();

        public string currentState { get; private set; }

        public void Play(string stateName)
        {
            currentState = stateName;
        }

        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }

        public void ResetTrigger(string name)
        {
            triggers.Remove(name);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void UnPause()
        {
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        // The asset's exposed parameters and their values: Unity sets and gets only these.
        internal readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            if (!values.ContainsKey(name))
            {
                return false;
            }
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return values.TryGetValue(name, out value);
        }
    }
}

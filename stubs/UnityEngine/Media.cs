// Stand-in for Unity's textures, video and audio. Pixels are kept as RGBA bytes, top row first, and
// StbImageSharp / StbImageWriteSharp do the JPEG and PNG work. Left out: a GPU and renderer, video
// decoding (a VideoPlayer shows the still image in its file), a real camera (there is none), and real
// microphones and speakers: the microphone records microphone.raw and the speaker writes speaker.raw,
// 16-bit signed little-endian mono PCM in the working directory.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal byte[] pixels = new byte[0];

        public int width { get; private set; }
        public int height { get; private set; }

        internal void SetPixelData(int width, int height, byte[] rgba)
        {
            this.width = width;
            this.height = height;
            pixels = rgba ?? new byte[width * height * 4];
        }

        // Takes the picture in a JPEG or PNG file's bytes, with its size; false where it holds none.
        internal bool Decode(byte[] data)
        {
            if (data == null || !ImageInfo.FromStream(new MemoryStream(data)).HasValue) return false;
            ImageResult image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            SetPixelData(image.Width, image.Height, image.Data);
            return true;
        }
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) => SetPixelData(width, height, null);
        /// <summary>
        /// The format and mipChain arguments are ignored here: every texture holds RGBA bytes and
        /// no mipmaps, where Unity uses the given format and mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        public bool LoadImage(byte[] data) => Decode(data);
        public bool Resize(int width, int height)
        {
            SetPixelData(width, height, null);
            return true;
        }

        public byte[] EncodeToJPG() => EncodeToJPG(75);
        public byte[] EncodeToJPG(int quality)
        {
            var stream = new MemoryStream();
            new ImageWriter().WriteJpg(pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
            return stream.ToArray();
        }

        /// <summary>
        /// Rows count from the top here, since pixels are kept top row first, so source.y and destY
        /// are measured from the top edge. Unity measures them from the bottom.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Texture from = RenderTexture.active;
            for (int row = 0; row < (int)source.height; row++)
            {
                Array.Copy(from.pixels, (((int)source.y + row) * from.width + (int)source.x) * 4, pixels, ((destY + row) * width + destX) * 4, (int)source.width * 4);
            }
        }

        /// <summary>
        /// Colors are laid into the pixels top row first here, where Unity's SetPixels takes them
        /// bottom row first.
        /// </summary>
        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < colors.Length; i++)
            {
                pixels[i * 4] = (byte)(colors[i].r * 255);
                pixels[i * 4 + 1] = (byte)(colors[i].g * 255);
                pixels[i * 4 + 2] = (byte)(colors[i].b * 255);
                pixels[i * 4 + 3] = (byte)(colors[i].a * 255);
            }
        }

        /// <summary>
        /// Apply does nothing here, as pixel changes already sit in the array. In Unity it uploads
        /// them to the GPU and is needed before they show.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth) => SetPixelData(width, height, null);
    }

    public struct WebCamDevice
    {
        public string name;
    }

    /// <summary>This machine has no camera: there are no devices and nothing plays.</summary>
    public class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices => new WebCamDevice[0];

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) => SetPixelData(requestedWidth, requestedHeight, null);

        public bool isPlaying => false;
        public void Play() { }
        public void Stop() { }
        public Color[] GetPixels() => new Color[width * height];
    }

    public class Material
    {
        public Texture mainTexture;
    }

    public class Renderer : Component
    {
        public Material material = new Material();
    }

    public class Sprite : Object { }

    public class AudioClip : Object
    {
        internal float[] data;
        internal bool loop;

        public int samples => data.Length / channels;
        public int frequency { get; private set; }
        public int channels { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, data = new float[lengthSamples * channels], channels = channels, frequency = frequency };
        }

        public bool GetData(float[] buffer, int offsetSamples)
        {
            Microphone.Record(this);
            for (int i = 0; i < buffer.Length; i++) buffer[i] = data[(offsetSamples + i) % data.Length];
            return true;
        }

        public bool SetData(float[] buffer, int offsetSamples)
        {
            for (int i = 0; i < buffer.Length; i++) data[(offsetSamples + i) % data.Length] = buffer[i];
            return true;
        }
    }

    /// <summary>Plays by appending the clip's samples to speaker.raw as time passes; PlayOneShot appends them at once.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        bool playing;
        int played;
        float startTime;

        public void Play()
        {
            playing = clip != null;
            played = 0;
            startTime = Time.time;
        }

        public void PlayOneShot(AudioClip oneShot) => Write(oneShot.data);

        void Update()
        {
            if (!playing) return;
            int now = (int)((Time.time - startTime) * clip.frequency);
            if (!clip.loop && now >= clip.samples)
            {
                now = clip.samples;
                playing = false;
            }
            var buffer = new float[now - played];
            clip.GetData(buffer, played % clip.samples);
            played = now;
            Write(buffer);
        }

        static void Write(float[] samples)
        {
            var bytes = new byte[samples.Length * 2];
            for (int i = 0; i < samples.Length; i++)
            {
                BitConverter.TryWriteBytes(new Span<byte>(bytes, i * 2, 2), (short)Math.Clamp(samples[i] * 32768, -32768, 32767));
            }
            using var file = new FileStream("speaker.raw", FileMode.Append);
            file.Write(bytes);
        }
    }

    /// <summary>The default microphone records microphone.raw, then silence, into a clip as time passes.</summary>
    public static class Microphone
    {
        static AudioClip recording;
        static byte[] source;
        static float startTime;
        static int recorded;

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            recording = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            recording.loop = loop;
            source = File.Exists("microphone.raw") ? File.ReadAllBytes("microphone.raw") : new byte[0];
            startTime = Time.time;
            recorded = 0;
            return recording;
        }

        public static int GetPosition(string deviceName)
        {
            if (recording == null) return 0;
            Record(recording);
            return recorded % recording.samples;
        }

        public static void End(string deviceName) => recording = null;

        internal static void Record(AudioClip clip)
        {
            if (clip != recording) return;
            int now = (int)((Time.time - startTime) * clip.frequency);
            if (!clip.loop) now = Math.Min(now, clip.samples);
            for (; recorded < now; recorded++)
            {
                clip.data[recorded % clip.samples] = recorded * 2 + 1 < source.Length ? BitConverter.ToInt16(source, recorded * 2) / 32768f : 0;
            }
        }
    }
}

namespace UnityEngine.Video
{
    /// <summary>Decodes no video: Play shows the still image in the file at url, else a blank frame.</summary>
    public class VideoPlayer : Behaviour
    {
        public string url;
        public RenderTexture targetTexture;
        public Texture texture => targetTexture;

        public void Play()
        {
            if (!targetTexture.Decode(File.Exists(url) ? File.ReadAllBytes(url) : null))
            {
                targetTexture.SetPixelData(targetTexture.width, targetTexture.height, null);
            }
        }

        public void Stop() { }
    }
}

// Stand-in for the Unity engine: audio clips and sources (silent, timed by the frame clock) and the file loading request. Written from the project's callers; not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
    }

    public class AudioClip : Object
    {
        // Seconds; 0 when the data was not a WAV file.
        internal float Length;

        internal static AudioClip FromFile(string path)
        {
            return new AudioClip
            {
                name = Path.GetFileNameWithoutExtension(path),
                Length = WavSeconds(File.ReadAllBytes(path)),
            };
        }

        // Duration from the RIFF header: the data chunk's size over the fmt chunk's bytes per second.
        static float WavSeconds(byte[] d)
        {
            if (d.Length < 12 || Encoding.ASCII.GetString(d, 0, 4) != "RIFF" || Encoding.ASCII.GetString(d, 8, 4) != "WAVE")
            {
                return 0f;
            }
            int bytesPerSecond = 0;
            int at = 12;
            while (at + 8 <= d.Length)
            {
                string id = Encoding.ASCII.GetString(d, at, 4);
                int size = BitConverter.ToInt32(d, at + 4);
                if (id == "fmt " && at + 20 <= d.Length)
                {
                    bytesPerSecond = BitConverter.ToInt32(d, at + 16);
                }
                else if (id == "data")
                {
                    return bytesPerSecond > 0 ? (float)((double)(uint)size / bytesPerSecond) : 0f;
                }
                if (size < 0)
                {
                    break;
                }
                at += 8 + size + (size & 1);
            }
            return 0f;
        }
    }

    public class AudioSource : Behaviour
    {
        // Engine.Time at which the last started sound ends; +infinity while a looping clip plays.
        float mEndTime = float.NegativeInfinity;

        // What the sources started this frame, as "clip volume" (the driver reads it back).
        internal static readonly List<string> Played = new List<string>();

        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        public float volume { get; set; } = 1f;

        public bool isPlaying
        {
            get { return Engine.Time < mEndTime; }
        }

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            mEndTime = loop ? float.PositiveInfinity : Engine.Time + clip.Length;
            Played.Add(clip.name + " " + volume.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null)
            {
                mEndTime = Math.Max(mEndTime, Engine.Time + clip.Length);
                Played.Add(clip.name + " " + (volume * volumeScale).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public void Stop()
        {
            mEndTime = float.NegativeInfinity;
        }
    }
}

namespace UnityEngine.Audio
{
    // The namespace is imported but nothing in it is used.
    public class AudioMixer
    {
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation
    {
    }

    public class DownloadHandler
    {
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        public AudioClip audioClip { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        internal string Url;

        public DownloadHandler downloadHandler { get; internal set; }

        public bool isDone { get; private set; }

        // Loads the file at once, so the request is done when this returns.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var handler = downloadHandler as DownloadHandlerAudioClip;
            if (handler != null)
            {
                string path = LocalPath(Url);
                handler.audioClip = File.Exists(path) ? AudioClip.FromFile(path) : null;
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation();
        }

        // Nothing native is held, so there is nothing to release.
        public void Dispose()
        {
        }

        static string LocalPath(string url)
        {
            const string scheme = "file:///";
            string path = url.StartsWith(scheme, StringComparison.OrdinalIgnoreCase) ? url.Substring(scheme.Length) : url;
            if (Path.DirectorySeparatorChar == '/' && !path.StartsWith("/"))
            {
                path = "/" + path;
            }
            return Path.GetFullPath(path);
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest { Url = uri, downloadHandler = new DownloadHandlerAudioClip() };
        }
    }
}

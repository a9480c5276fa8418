// Stand-in for the Unity engine: Application, Debug, QualitySettings, Screen and Resources (text assets under ./Resources). Written from the project's callers; not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        // dataPath/.. is the working directory, where the game's data folder lives.
        public static string dataPath
        {
            get { return Path.Combine(Environment.CurrentDirectory, "Assets"); }
        }

        public static int targetFrameRate { get; set; } = -1;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1280;

        public static int height { get; internal set; } = 720;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message == null ? "Null" : message.ToString());
        }
    }

    // Assets are plain files under <current directory>/Resources/:
    //   <path>.prefab  one component type name per line (a UnityEngine type name, or a full type name)
    //   <path>.mat     first line is a shader name
    //   <path>.wav     an audio clip
    public static class Resources
    {
        static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object>();

        static readonly KeyValuePair<string, Type>[] sKinds =
        {
            new KeyValuePair<string, Type>(".prefab", typeof(GameObject)),
            new KeyValuePair<string, Type>(".mat", typeof(Material)),
            new KeyValuePair<string, Type>(".wav", typeof(AudioClip)),
        };

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        // Returns null when no file of a matching kind exists.
        public static Object Load(string path, Type systemTypeInstance)
        {
            string basePath = Path.Combine(Environment.CurrentDirectory, "Resources", path.Replace('\\', '/'));
            foreach (var kind in sKinds)
            {
                if (!systemTypeInstance.IsAssignableFrom(kind.Value))
                {
                    continue;
                }
                string file = Path.GetFullPath(basePath + kind.Key);
                if (sCache.TryGetValue(file, out var cached))
                {
                    return cached;
                }
                if (File.Exists(file))
                {
                    Object asset = Read(file, kind.Key);
                    sCache[file] = asset;
                    return asset;
                }
            }
            return null;
        }

        // The engine's built-in assets: only the Arial font.
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (path != "Arial.ttf" || !typeof(T).IsAssignableFrom(typeof(Font)))
            {
                return null;
            }
            if (!sCache.TryGetValue(path, out var font))
            {
                var material = new Material(Shader.Find("Font")) { name = "Font Material" };
                material.mainTexture = new Texture2D(256, 256);
                font = new Font { name = "Arial", material = material };
                sCache[path] = font;
            }
            return (T)font;
        }

        static Object Read(string file, string extension)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            switch (extension)
            {
                case ".prefab":
                    GameObject go = GameObject.CreateAsset(name);
                    foreach (string line in File.ReadAllLines(file))
                    {
                        string typeName = line.Trim();
                        if (typeName.Length == 0 || typeName.StartsWith("#"))
                        {
                            continue;
                        }
                        Type type = FindType(typeName);
                        if (type != typeof(Transform))
                        {
                            go.AddComponent(type);
                        }
                    }
                    return go;
                case ".mat":
                    string[] lines = File.ReadAllLines(file);
                    var material = new Material(lines.Length > 0 ? Shader.Find(lines[0].Trim()) : null);
                    material.name = name;
                    return material;
                default:
                    return AudioClip.FromFile(file);
            }
        }

        static Type FindType(string typeName)
        {
            Type type = typeof(Object).Assembly.GetType("UnityEngine." + typeName);
            if (type != null)
            {
                return type;
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName);
                if (type != null)
                {
                    return type;
                }
            }
            throw new InvalidDataException("Resources: unknown component type '" + typeName + "'");
        }

        internal static void Reset()
        {
            sCache.Clear();
        }
    }
}

namespace UnityEngine.Assertions
{
    // The namespace is imported but nothing in it is used.
    public static class Assert
    {
    }
}

namespace UnityEditor
{
    // The namespace is imported (under UNITY_EDITOR) but nothing in it is used.
    public class AssetDatabase
    {
    }
}

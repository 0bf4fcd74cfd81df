// Stand-in for Unity's Resources: reads Resources/<path>.<ext> from the output folder. A .prefab
// is a text view (Views), audio files load as blank AudioClips, other files as TextAssets. Not Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] audioExt = { ".wav", ".ogg", ".mp3" };
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path) { return Load(path, null); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            string dir = Path.GetDirectoryName(Path.Combine(Root, path));
            string stem = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            List<string> files = Directory.GetFiles(dir, stem + ".*").Where(f => Path.GetFileNameWithoutExtension(f) == stem).ToList();
            if (files.Count == 0) return null;
            string file;
            if (type == typeof(GameObject)) file = files.FirstOrDefault(f => f.EndsWith(".prefab"));
            else if (type == typeof(AudioClip)) file = files.FirstOrDefault(f => audioExt.Contains(Path.GetExtension(f)));
            else if (type == typeof(TextAsset)) file = files.FirstOrDefault(f => !f.EndsWith(".prefab") && !audioExt.Contains(Path.GetExtension(f)));
            else file = files.FirstOrDefault(f => f.EndsWith(".prefab")) ?? files[0];
            if (file == null) return null;
            if (file.EndsWith(".prefab")) return Views.LoadTemplate(path, File.ReadAllText(file));
            lock (cache)
            {
                if (cache.TryGetValue(file, out Object o)) return o;
                if (audioExt.Contains(Path.GetExtension(file))) o = new AudioClip(stem, File.ReadAllBytes(file));
                else o = new TextAsset(File.ReadAllBytes(file)) { name = stem };
                cache[file] = o;
                return o;
            }
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }
    }
}

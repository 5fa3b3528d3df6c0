// Stand-in for the Unity engine (UnityEngine): asset bundles, read from the placeholder text format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Reads UTF-8 text: '#' comment lines and blank lines skipped; first line "AssetBundle placeholder";
    /// "shader &lt;Name&gt;" starts a shader, "property &lt;name&gt; &lt;ShaderPropertyType&gt;" adds to it.
    /// </summary>
    public sealed class AssetBundle : Object
    {
        private readonly List<Object> _assets = new List<Object>();
        private readonly List<string> _names = new List<string>();

        private AssetBundle()
        {
        }

        public static AssetBundle LoadFromStream(Stream stream)
        {
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            return LoadFromMemory(copy.ToArray());
        }

        /// <summary>The bundle, or null when the bytes are not a placeholder bundle.</summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            List<string> lines = new List<string>();
            foreach (string raw in Encoding.UTF8.GetString(binary).Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length > 0 && !line.StartsWith("#")) lines.Add(line);
            }
            if (lines.Count == 0 || lines[0] != "AssetBundle placeholder") return null;

            List<(string name, List<(string, ShaderPropertyType)> props)> shaders = new List<(string, List<(string, ShaderPropertyType)>)>();
            for (int i = 1; i < lines.Count; i++)
            {
                string[] w = lines[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 2 && w[0] == "shader")
                {
                    shaders.Add((w[1], new List<(string, ShaderPropertyType)>()));
                }
                else if (w.Length == 3 && w[0] == "property" && shaders.Count > 0
                         && Enum.TryParse(w[2], out ShaderPropertyType type) && Enum.IsDefined(type))
                {
                    shaders[shaders.Count - 1].props.Add((w[1], type));
                }
                else
                {
                    return null;
                }
            }

            AssetBundle bundle = new AssetBundle();
            foreach ((string name, List<(string, ShaderPropertyType)> props) in shaders)
            {
                bundle._assets.Add(new Shader(name, props.ToArray()));
                bundle._names.Add("assets/shaders/" + name.Substring(name.LastIndexOf('/') + 1).ToLowerInvariant() + ".shader");
            }
            return bundle;
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object asset in _assets) if (asset is T t && t != null) found.Add(t);
            return found.ToArray();
        }

        public string[] GetAllAssetNames() => _names.ToArray();

        /// <summary>Frees the bundle; with true its loaded assets are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object asset in _assets) DestroyImmediate(asset);
            _assets.Clear();
            _names.Clear();
            DestroyImmediate(this);
        }
    }
}

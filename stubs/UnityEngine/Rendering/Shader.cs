// Stand-in for the Unity engine (UnityEngine): shaders, their declared properties and property ids.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShaderPropertyType { Color, Vector, Float, Range, Texture, Int }
}

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> Named = new Dictionary<string, Shader>();

        private readonly string[] _names;
        private readonly ShaderPropertyType[] _types;
        private readonly int[] _ids;

        /// <summary>Stand-in only: a shader declaring these properties, findable by its name.</summary>
        public Shader(string name, params (string name, ShaderPropertyType type)[] properties)
        {
            this.name = name;
            _names = new string[properties.Length];
            _types = new ShaderPropertyType[properties.Length];
            _ids = new int[properties.Length];
            for (int i = 0; i < properties.Length; i++)
            {
                _names[i] = properties[i].name;
                _types[i] = properties[i].type;
                _ids[i] = PropertyToID(properties[i].name);
            }
            Named[name] = this;
        }

        /// <summary>The same id for the same name, for the whole process.</summary>
        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id))
            {
                id = Ids.Count + 1;
                Ids[name] = id;
            }
            return id;
        }

        /// <summary>The last shader made under that name while it lives, else null.</summary>
        public static Shader Find(string name) => Named.TryGetValue(name, out Shader s) && s != null ? s : null;

        public bool isSupported => true;
        public int GetPropertyCount() => _names.Length;
        public string GetPropertyName(int index) => _names[index];
        public ShaderPropertyType GetPropertyType(int index) => _types[index];

        internal bool Declares(int id) => System.Array.IndexOf(_ids, id) >= 0;
    }
}

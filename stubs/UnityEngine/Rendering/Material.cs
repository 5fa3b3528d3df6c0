// Stand-in for the Unity engine (UnityEngine): materials (property values per id) and textures.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Material : Object
    {
        private Dictionary<int, object> _values = new Dictionary<int, object>();
        private string[] _keywords = new string[0];

        /// <summary>The renderer whose own copy this is (made by reading Renderer.material), else null.</summary>
        internal Renderer _owner;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>A copy: same shader, name, values, queue and keywords.</summary>
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            _values = new Dictionary<int, object>(source._values);
            _keywords = (string[])source._keywords.Clone();
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; set; }

        /// <summary>The draw order; the Geometry queue (2000) unless set.</summary>
        public int renderQueue { get; set; } = 2000;

        public string[] shaderKeywords { get => (string[])_keywords.Clone(); set => _keywords = (string[])(value ?? new string[0]).Clone(); }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        /// <summary>True when the material's shader declares the property.</summary>
        public bool HasProperty(int id) => shader != null && shader.Declares(id);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public Color GetColor(int id) => Get<Color>(id);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetColor(int id, Color value) => _values[id] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);

        public float GetFloat(int id) => Get<float>(id);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public void SetFloat(int id, float value) => _values[id] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);

        public Vector4 GetVector(int id) => Get<Vector4>(id);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));

        public Texture GetTexture(int id) => Get<Texture>(id);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        /// <summary>The stored value; an unset property reads as its type's default.</summary>
        private T Get<T>(int id) => _values.TryGetValue(id, out object v) && v is T t ? t : default;
    }
}

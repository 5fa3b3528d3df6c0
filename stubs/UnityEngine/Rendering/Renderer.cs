// Stand-in for the Unity engine (UnityEngine): renderers, their shared and own materials, bounds.
namespace UnityEngine
{
    public class Renderer : Component
    {
        // Replaced, never changed in place, so a copy made by Instantiate stays separate.
        private Material[] _materials = new Material[0];

        public bool enabled { get; set; } = true;

        /// <summary>The material drawn in the first slot, as assigned (no copy).</summary>
        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                Material[] next = _materials.Length > 0 ? (Material[])_materials.Clone() : new Material[1];
                next[0] = value;
                _materials = next;
            }
        }

        public Material[] sharedMaterials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }

        /// <summary>
        /// This renderer's own copy of the first material: the first read copies the shared one
        /// ("&lt;name&gt; (Instance)") and draws it; later reads return it while it is drawn.
        /// </summary>
        public Material material
        {
            get
            {
                Material m = sharedMaterial;
                if (m == null || m._owner == this) return m;
                sharedMaterial = OwnCopy(m);
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        /// <summary>Own copies of every slot, made as for <see cref="material"/>.</summary>
        public Material[] materials
        {
            get
            {
                Material[] next = (Material[])_materials.Clone();
                for (int i = 0; i < next.Length; i++) if (next[i] != null && next[i]._owner != this) next[i] = OwnCopy(next[i]);
                _materials = next;
                return (Material[])next.Clone();
            }
            set => sharedMaterials = value;
        }

        /// <summary>World-space box: centred on the transform, as large as its lossy scale.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        private Material OwnCopy(Material shared) => new Material(shared) { name = shared.name + " (Instance)", _owner = this };
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
    }
}

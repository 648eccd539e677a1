// Stand-in for UnityEngine.Renderer and Material (Unity engine): nothing is drawn; the material keeps its texture and colour.
namespace UnityEngine
{
    public class Material : Object
    {
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;
        public Material() { }
        public Material(Material source) { name = source.name; mainTexture = source.mainTexture; color = source.color; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        public bool enabled { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public Material sharedMaterial { get { return m_Material ?? (m_Material = new Material { name = "Default-Material" }); } set { m_Material = value; } }
        public Material material { get { return sharedMaterial; } set { m_Material = value; } }
    }
}

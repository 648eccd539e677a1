// Stand-in for UnityEngine.Renderer and Material (Unity engine): nothing is drawn; the material keeps its texture and colour.
namespace UnityEngine
{
    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        public Material sharedMaterial { get { return m_Material ?? (m_Material = new Material { name = "Default-Material" }); } set { m_Material = value; } }
        public Material material { get { return sharedMaterial; } set { m_Material = value; } }
    }
}

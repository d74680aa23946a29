// Stand-in for the Unity engine's legacy screen-space GUI components: GUIElement, GUIText, GUITexture.
namespace UnityEngine {
    public class GUIElement : Behaviour {
    }

    public class GUIText : GUIElement {
        Material m_Material;

        public string text { get; set; }

        /// The text's material; each GUIText gets its own the first time it is read.
        public Material material {
            get {
                if (m_Material == null) {
                    m_Material = new Material((Shader)null);
                    m_Material.name = "Font Material";
                    m_Material.color = Color.white;
                }
                return m_Material;
            }
            set { m_Material = value; }
        }

        /// The text colour, kept in the text's material.
        public Color color {
            get { return material.color; }
            set { material.color = value; }
        }
    }

    public class GUITexture : GUIElement {
        public Texture texture { get; set; }
        public Rect pixelInset { get; set; }
        public Color color { get; set; }

        public GUITexture() {
            color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        }
    }
}

// Stand-in for the Unity engine: Material and Shader. They keep the values the code sets; nothing is drawn.
namespace UnityEngine
{
    public class Material : Object
    {
        // For blank placeholder assets.
        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
        }

        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
    }

    public class Shader : Object
    {
    }
}

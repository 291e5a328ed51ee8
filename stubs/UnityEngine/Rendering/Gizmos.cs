// Stand-in for the Unity engine: Gizmos and the immediate-mode GUI calls. Nothing is drawn; Gizmos keeps its color.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color = Color.white;

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }

    public static class GUI
    {
        public static void Label(Rect position, string text)
        {
        }
    }

    public static class GUILayout
    {
        public static void Space(float pixels)
        {
        }

        public static void Label(string text)
        {
        }
    }
}

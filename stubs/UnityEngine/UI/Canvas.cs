// Stand-in for the Unity engine: Canvas and CanvasGroup. They keep the values the code sets; nothing is drawn.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;

        public bool interactable = true;
        public bool blocksRaycasts = true;

        public float alpha
        {
            get => _alpha;
            set => _alpha = Mathf.Clamp01(value);
        }
    }
}

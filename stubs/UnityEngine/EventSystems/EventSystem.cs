// Stand-in for the Unity engine: the event system types. No input is routed here: a test or the host
// sends pointer events by calling a handler (e.g. EventTrigger.OnPointerDown) with a PointerEventData.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> EventSystems = new List<EventSystem>();

        public int pixelDragThreshold = 10;

        /// <summary>The first enabled event system.</summary>
        public static EventSystem current
        {
            get
            {
                EventSystems.RemoveAll(e => e == null);
                return EventSystems.Count > 0 ? EventSystems[0] : null;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            EventSystems.Remove(this);
            base.OnDisable();
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped, while Unity's BaseEventData keeps it to reach the
        /// input module and the selected object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public GameObject pointerEnter { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

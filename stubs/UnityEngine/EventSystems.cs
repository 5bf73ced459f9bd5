// Stand-in for Unity's UnityEngine.EventSystems: the selection, pointer event data, the handler
// interfaces the host's input dispatch calls, and EventTrigger's enter/exit entries.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityStandIn;

namespace UnityEngine.EventSystems
{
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

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Unity's PointerEventData is built from an EventSystem and has a settable position; here
        /// the position is set only by this constructor.
        /// </summary>
        public PointerEventData(Vector2 position)
        {
            this.position = position;
        }

        public Vector2 position { get; }
    }

    /// <summary>
    /// Only two entry kinds exist, and EventTrigger answers only enter and exit, where Unity's
    /// covers many more pointer, drag and selection events.
    /// </summary>
    public enum EventTriggerType
    {
        PointerEnter,
        PointerExit
    }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerEnter;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();

        public void OnPointerEnter(PointerEventData eventData)
        {
            Execute(EventTriggerType.PointerEnter, eventData);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Execute(EventTriggerType.PointerExit, eventData);
        }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            if (triggers == null) return;
            foreach (Entry entry in triggers.ToArray())
            {
                if (entry.eventID == id) entry.callback.Invoke(eventData);
            }
        }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// The old selection hears OnDeselect and the new one OnSelect.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (currentSelectedGameObject == selected) return;
            GameObject old = currentSelectedGameObject;
            // The new selection is stored before OnDeselect runs, so deselect handlers already see
            // the new object as current; Unity still reports the old one during OnDeselect.
            currentSelectedGameObject = selected;
            var data = new BaseEventData();
            if (old != null)
            {
                foreach (IDeselectHandler handler in Engine.Handlers<IDeselectHandler>(old)) handler.OnDeselect(data);
            }

            if (selected != null)
            {
                foreach (ISelectHandler handler in Engine.Handlers<ISelectHandler>(selected)) handler.OnSelect(data);
            }
        }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if (current == this) current = null;
        }
    }
}

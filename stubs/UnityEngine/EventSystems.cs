// Stands in for Unity's event system (UnityEngine.EventSystems): selection, pointer event data, handler interfaces and ExecuteEvents.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public enum MoveDirection { Left, Up, Right, Down, None }
    public enum EventTriggerType
    {
        PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag, Drop, Scroll, UpdateSelected, Select, Deselect, Move,
        InitializePotentialDrag, BeginDrag, EndDrag, Submit, Cancel
    }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        protected virtual void OnValidate() { }
        protected virtual void Reset() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnBeforeTransformParentChanged() { }
        protected virtual void OnTransformParentChanged() { }
        protected virtual void OnDidApplyAnimationProperties() { }
        protected virtual void OnCanvasGroupChanged() { }
        protected virtual void OnCanvasHierarchyChanged() { }
        public bool IsDestroyed() => this == null;
    }

    public class AbstractEventData
    {
        protected bool m_Used;
        public virtual bool used => m_Used;
        public virtual void Use() => m_Used = true;
        public virtual void Reset() => m_Used = false;
    }
    public class BaseEventData : AbstractEventData
    {
        readonly EventSystem system;
        public BaseEventData(EventSystem eventSystem) { system = eventSystem; }
        public BaseInputModule currentInputModule => system?.currentInputModule;
        public GameObject selectedObject { get => system?.currentSelectedGameObject; set => system?.SetSelectedGameObject(value, this); }
    }
    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
    }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public GameObject pointerEnter { get; set; }
        public GameObject lastPress { get; private set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public GameObject pointerPress { get => press; set { if (press != value) { lastPress = press; press = value; } } }
        GameObject press;
        public RaycastResult pointerCurrentRaycast { get; set; }
        public RaycastResult pointerPressRaycast { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
        public bool eligibleForClick { get; set; }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public float clickTime { get; set; }
        public int clickCount { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool useDragThreshold { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
        public Camera enterEventCamera => pointerCurrentRaycast.module?.eventCamera;
        public Camera pressEventCamera => pointerPressRaycast.module?.eventCamera;
        public bool IsPointerMoving() => delta.sqrMagnitude > 0f;
        public bool IsScrolling() => scrollDelta.sqrMagnitude > 0f;
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingLayer;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
        public bool isValid => module != null && gameObject != null;
        public void Clear() => this = default;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public virtual int sortOrderPriority => int.MinValue;
        public virtual int renderOrderPriority => int.MinValue;
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        public abstract void Process();
        public virtual bool IsPointerOverGameObject(int pointerId) => false;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        /// <summary>
        /// Every EventSystem joins this list when it is constructed and is never removed. current
        /// returns the last one that is active and enabled, otherwise the last one not yet
        /// destroyed, and the setter moves a system to the end of the list. Unity instead adds a
        /// system in OnEnable, drops it in OnDisable and returns the first one in its list.
        /// </summary>
        public static EventSystem current { get => systems.LastOrDefault(s => s && s.isActiveAndEnabled) ?? systems.LastOrDefault(s => s); set { systems.Remove(value); systems.Add(value); } }
        public EventSystem() { systems.Add(this); }
        GameObject selected;
        public bool alreadySelecting { get; private set; }
        public GameObject firstSelectedGameObject { get; set; }
        public int pixelDragThreshold { get; set; } = 10;
        public bool sendNavigationEvents { get; set; } = true;
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();
        public GameObject currentSelectedGameObject => selected;
        /// <summary>
        /// This is always true in this stub, while Unity's value follows whether the application
        /// has focus.
        /// </summary>
        public bool isFocused => true;
        // a caller (a test, the player example) says whether the pointer is over a UI object; no raycasts run here
        public bool PointerOverGameObject { get; set; }
        public bool IsPointerOverGameObject() => PointerOverGameObject;
        /// <summary>
        /// The pointerId argument is ignored here, whereas Unity asks the current input module
        /// about that pointer.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => PointerOverGameObject;
        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // In this stub, a nested call made while a select or deselect handler is running
            // returns silently, whereas Unity logs an error before returning.
            if (alreadySelecting || selected == this.selected) return;
            alreadySelecting = true;
            ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
            this.selected = selected;
            ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            alreadySelecting = false;
        }
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            // Results stay in raycaster order in this stub, whereas Unity sorts them after every
            // raycaster has run, so here the first entry need not be the topmost hit.
            foreach (var r in FindObjectsOfType<BaseRaycaster>()) r.Raycast(eventData, raycastResults);
        }
        /// <summary>
        /// This does nothing in this stub, whereas Unity gathers the object's input modules here;
        /// currentInputModule above looks up the component each time it is read instead.
        /// </summary>
        public void UpdateModules() { }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, e) => h.OnPointerExit((PointerEventData)e);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, e) => h.OnInitializePotentialDrag((PointerEventData)e);
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, e) => h.OnBeginDrag((PointerEventData)e);
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, e) => h.OnDrag((PointerEventData)e);
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, e) => h.OnEndDrag((PointerEventData)e);
        public static EventFunction<IDropHandler> dropHandler { get; } = (h, e) => h.OnDrop((PointerEventData)e);
        public static EventFunction<IScrollHandler> scrollHandler { get; } = (h, e) => h.OnScroll((PointerEventData)e);
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get; } = (h, e) => h.OnUpdateSelected(e);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);
        public static EventFunction<IMoveHandler> moveHandler { get; } = (h, e) => h.OnMove((AxisEventData)e);
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, e) => h.OnSubmit(e);
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, e) => h.OnCancel(e);

        static IEnumerable<T> Handlers<T>(GameObject target) where T : IEventSystemHandler =>
            target.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled);
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            var handlers = Handlers<T>(target).ToArray();
            // In this stub, an exception thrown by a handler escapes and skips the remaining
            // handlers, whereas Unity catches and logs it for each handler and carries on.
            foreach (var h in handlers) functor(h, eventData);
            return handlers.Length > 0;
        }
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            var handler = GetEventHandler<T>(root);
            if (handler != null) Execute(handler, eventData, callbackFunction);
            return handler;
        }
        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => go != null && Handlers<T>(go).Any();
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root == null ? null : root.transform; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }
    }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDragHandler, IDropHandler, IPointerDownHandler,
        IPointerUpHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler, IScrollHandler, IMoveHandler, IUpdateSelectedHandler,
        IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        [SerializeField] List<Entry> m_Delegates;
        public List<Entry> triggers { get => m_Delegates ?? (m_Delegates = new List<Entry>()); set => m_Delegates = value; }
        public List<Entry> delegates { get => triggers; set => triggers = value; }
        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var e in triggers.ToArray()) if (e.eventID == id) e.callback?.Invoke(eventData);
        }
        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
        public virtual void OnDrop(PointerEventData eventData) => Execute(EventTriggerType.Drop, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnSelect(BaseEventData eventData) => Execute(EventTriggerType.Select, eventData);
        public virtual void OnDeselect(BaseEventData eventData) => Execute(EventTriggerType.Deselect, eventData);
        public virtual void OnScroll(PointerEventData eventData) => Execute(EventTriggerType.Scroll, eventData);
        public virtual void OnMove(AxisEventData eventData) => Execute(EventTriggerType.Move, eventData);
        public virtual void OnUpdateSelected(BaseEventData eventData) => Execute(EventTriggerType.UpdateSelected, eventData);
        public virtual void OnInitializePotentialDrag(PointerEventData eventData) => Execute(EventTriggerType.InitializePotentialDrag, eventData);
        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
        public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
        public virtual void OnSubmit(BaseEventData eventData) => Execute(EventTriggerType.Submit, eventData);
        public virtual void OnCancel(BaseEventData eventData) => Execute(EventTriggerType.Cancel, eventData);
    }
}

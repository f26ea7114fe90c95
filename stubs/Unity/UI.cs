// Stand-in for Unity's UI: UnityEngine.Events (UnityEvent, UnityAction), UnityEngine.EventSystems (pointer
// events, EventTrigger), UnityEngine.UI (Graphic, Image, RawImage, Text, Button, ScrollRect, GridLayoutGroup),
// CanvasGroup, TMPro.TextMeshProUGUI, and Input: touches and pointer events sent to the topmost UI element
// under the pointer, as Unity's EventSystem with a GraphicRaycaster does.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // a call set up in the view (Unity's inspector): a method without arguments on the target or its components
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;

        internal void Invoke()
        {
            // If no matching parameterless method is found, the call silently does nothing;
            // Unity's persistent calls can also pass a fixed int, float, string, bool or object
            // argument.
            var targets = target is GameObject go ? (IEnumerable<object>)go.GetComponents<Component>() : new object[] { target };
            foreach (var t in targets)
            {
                var m = t.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(t, null); return; }
            }
        }
    }

    public abstract class UnityEventBase
    {
        public List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        protected void InvokePersistent() { foreach (var call in m_PersistentCalls) call.Invoke(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction> mCalls = new List<UnityAction>();
        public void AddListener(UnityAction call) { mCalls.Add(call); }
        public void RemoveListener(UnityAction call) { mCalls.Remove(call); }
        public void RemoveAllListeners() { mCalls.Clear(); }
        public void Invoke() { InvokePersistent(); foreach (var call in mCalls.ToArray()) call(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0>> mCalls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { mCalls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { mCalls.Remove(call); }
        public void RemoveAllListeners() { mCalls.Clear(); }
        /// <summary>
        /// Persistent calls get no argument here, while Unity can hand arg0 to a persistent call
        /// set up as dynamic.
        /// </summary>
        public void Invoke(T0 arg0) { InvokePersistent(); foreach (var call in mCalls.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position, pressPosition, delta;
        public GameObject pointerPress;
    }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag }

    /// <summary>
    /// Entries for PointerEnter and Drag never fire here, because only down, up, exit and click are
    /// handled, whereas Unity's EventTrigger raises those too.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerClickHandler
    {
        [Serializable] public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData data)
        {
            foreach (var entry in triggers.ToArray())
            {
                if (entry.eventID == id) entry.callback.Invoke(data);
            }
        }
        public void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
        public void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
        public void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
        public void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public bool raycastTarget = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
        public bool preserveAspect;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }
        protected virtual void Awake()
        {
            if (targetGraphic == null) targetGraphic = GetComponent<Graphic>();
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // A parent CanvasGroup with interactable false does not stop the click here, while
            // Unity's button also checks its canvas groups.
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable] public class ScrollRectEvent : Events.UnityEvent<Vector2> { }
        public RectTransform content;
        public bool horizontal = true, vertical = true;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        [NonSerialized] Vector2 mLastPosition;

        protected virtual void Start() { }
        public void StopMovement() { }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        /// <summary>
        /// Content moves by the raw pointer delta with no bounds, elasticity or inertia, and
        /// StopMovement has nothing to stop; by default Unity's ScrollRect springs content back
        /// inside the viewport.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (content == null) return;
            content.anchoredPosition += new Vector2(horizontal ? eventData.delta.x : 0, vertical ? eventData.delta.y : 0);
        }
        public virtual void OnEndDrag(PointerEventData eventData) { }

        void LateUpdate()
        {
            if (content == null || content.anchoredPosition == mLastPosition) return;
            mLastPosition = content.anchoredPosition;
            // The event carries content.anchoredPosition, whereas Unity's ScrollRect sends
            // normalizedPosition in the 0 to 1 range.
            onValueChanged.Invoke(mLastPosition);
        }
    }

    /// <summary>
    /// This stub only holds the count and arranges no children, unlike Unity's GridLayoutGroup.
    /// </summary>
    public class GridLayoutGroup : MonoBehaviour
    {
        public int constraintCount;
    }

    // places its active children side by side from its left edge, each at its own size, as Unity's layout
    // rebuild does before the frame is drawn
    public class HorizontalLayoutGroup : MonoBehaviour
    {
        void LateUpdate()
        {
            float x = 0;
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = (RectTransform)transform.GetChild(i);
                if (!child.gameObject.activeSelf) continue;
                child.anchorMin = child.anchorMax = new Vector2(0, 1);
                child.anchoredPosition = new Vector2(x + child.sizeDelta.x * child.pivot.x, -child.sizeDelta.y * (1 - child.pivot.y));
                x += child.sizeDelta.x;
            }
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text = "";
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }

    public static class Input
    {
        enum Kind { Press, Move, Release, Click, Key }
        static readonly Queue<Tuple<Kind, Vector2, GameObject, KeyCode>> sEvents = new Queue<Tuple<Kind, Vector2, GameObject, KeyCode>>();
        static Touch[] sTouches = new Touch[0];
        static readonly HashSet<KeyCode> sKeysDown = new HashSet<KeyCode>();
        static bool sPressed, sDragging;
        static Vector2 sPosition;
        static GameObject sPressTarget, sDragTarget, sClickTarget, sOver;

        public static Touch[] touches { get { return sTouches; } }
        public static bool GetKeyDown(KeyCode key) { return sKeysDown.Contains(key); }

        // the host queues what the player does; it is delivered at the start of the next frame
        public static void Press(Vector2 screenPosition) { sEvents.Enqueue(Tuple.Create(Kind.Press, screenPosition, (GameObject)null, KeyCode.None)); }
        public static void Move(Vector2 screenPosition) { sEvents.Enqueue(Tuple.Create(Kind.Move, screenPosition, (GameObject)null, KeyCode.None)); }
        public static void Release() { sEvents.Enqueue(Tuple.Create(Kind.Release, Vector2.zero, (GameObject)null, KeyCode.None)); }
        public static void Click(GameObject target) { sEvents.Enqueue(Tuple.Create(Kind.Click, Vector2.zero, target, KeyCode.None)); }
        public static void PressKey(KeyCode key) { sEvents.Enqueue(Tuple.Create(Kind.Key, Vector2.zero, (GameObject)null, key)); }

        internal static void Deliver()
        {
            var touchList = new List<Touch>();
            if (sPressed) touchList.Add(new Touch { position = sPosition, phase = TouchPhase.Stationary });
            while (sEvents.Count > 0)
            {
                var e = sEvents.Dequeue();
                var data = new PointerEventData { position = e.Item2, pressPosition = sPosition, delta = e.Item2 - sPosition };
                switch (e.Item1)
                {
                    case Kind.Press:
                    case Kind.Move when !sPressed:
                        if (sPressed) break;
                        sPressed = true;
                        sDragging = false;
                        sPosition = e.Item2;
                        data.delta = Vector2.zero;
                        touchList.Clear();
                        touchList.Add(new Touch { position = sPosition, phase = TouchPhase.Began });
                        var hit = RaycastUI(sPosition);
                        sPressTarget = Execute<IPointerDownHandler>(hit, data, (h, d) => h.OnPointerDown(d));
                        sClickTarget = Handler<IPointerClickHandler>(hit);
                        sDragTarget = Handler<IDragHandler>(hit);
                        sOver = hit;
                        break;
                    case Kind.Move:
                        sPosition = e.Item2;
                        touchList.Clear();
                        touchList.Add(new Touch { position = sPosition, phase = TouchPhase.Moved });
                        if (sDragTarget == null) break;
                        // Dragging begins on the first move after a press, while Unity waits until
                        // the pointer passes the event system's drag threshold.
                        if (!sDragging)
                        {
                            sDragging = true;
                            Execute<IBeginDragHandler>(sDragTarget, data, (h, d) => h.OnBeginDrag(d));
                            // a press that turns into another object's drag ends there: the pressed object gets PointerUp
                            if (sPressTarget != sDragTarget) Execute<IPointerUpHandler>(sPressTarget, data, (h, d) => h.OnPointerUp(d));
                            // This is cleared even when the pressed object is also the drag
                            // target, so that object gets no PointerUp on release; Unity keeps it
                            // and sends PointerUp then.
                            sPressTarget = null;
                        }
                        Execute<IDragHandler>(sDragTarget, data, (h, d) => h.OnDrag(d));
                        break;
                    case Kind.Release:
                        if (!sPressed) break;
                        sPressed = false;
                        touchList.Clear();
                        touchList.Add(new Touch { position = sPosition, phase = TouchPhase.Ended });
                        data.position = sPosition;
                        data.delta = Vector2.zero;
                        Execute<IPointerUpHandler>(sPressTarget, data, (h, d) => h.OnPointerUp(d));
                        if (sDragging) Execute<IEndDragHandler>(sDragTarget, data, (h, d) => h.OnEndDrag(d));
                        else if (sClickTarget != null && Handler<IPointerClickHandler>(RaycastUI(sPosition)) == sClickTarget)
                        {
                            Execute<IPointerClickHandler>(sClickTarget, data, (h, d) => h.OnPointerClick(d));
                        }
                        sPressTarget = sDragTarget = sClickTarget = null;
                        Hover(null, data);
                        break;
                    case Kind.Click:
                        data.pointerPress = e.Item3;
                        Execute<IPointerDownHandler>(e.Item3, data, (h, d) => h.OnPointerDown(d));
                        Execute<IPointerUpHandler>(e.Item3, data, (h, d) => h.OnPointerUp(d));
                        Execute<IPointerClickHandler>(e.Item3, data, (h, d) => h.OnPointerClick(d));
                        break;
                    case Kind.Key:
                        sKeysDown.Add(e.Item4);
                        break;
                }
            }
            if (sPressed) Hover(RaycastUI(sPosition), new PointerEventData { position = sPosition, pressPosition = sPosition });
            sTouches = touchList.ToArray();
        }

        // while a finger is down, the objects it is no longer over (up to the one they share with the new one) get PointerExit
        static void Hover(GameObject over, PointerEventData data)
        {
            // Objects the pointer newly moves over get no PointerEnter here, whereas Unity sends
            // it to them.
            for (var t = sOver != null ? sOver.transform : null; t != null; t = t.mParent)
            {
                var shared = false;
                for (var o = over != null ? over.transform : null; o != null && !shared; o = o.mParent) shared = o == t;
                if (shared) break;
                if (t.gameObject.GetComponent<IPointerExitHandler>() != null) Execute<IPointerExitHandler>(t.gameObject, data, (h, d) => h.OnPointerExit(d));
            }
            sOver = over;
        }

        internal static void EndFrame() { sKeysDown.Clear(); }

        // the first object from target up its parents that handles T
        static GameObject Handler<T>(GameObject target)
        {
            for (var t = target != null ? target.transform : null; t != null; t = t.mParent)
            {
                if (t.gameObject.GetComponent<T>() != null) return t.gameObject;
            }
            return null;
        }

        static GameObject Execute<T>(GameObject target, PointerEventData data, Action<T, PointerEventData> call)
        {
            var handlerObject = Handler<T>(target);
            if (handlerObject == null || !handlerObject.activeInHierarchy) return handlerObject;
            foreach (var h in handlerObject.GetComponents<T>())
            {
                if (h is Behaviour b && !b.isActiveAndEnabled) continue;
                try { call(h, data); } catch (Exception ex) { Engine.Report(ex); }
            }
            return handlerObject;
        }

        // the topmost active UI graphic under a screen point (later in the hierarchy is drawn on top)
        public static GameObject RaycastUI(Vector2 screenPosition)
        {
            GameObject hit = null;
            foreach (var go in Engine.InDrawOrder())
            {
                var g = go.GetComponent<Graphic>();
                if (g == null || !g.raycastTarget || !g.isActiveAndEnabled) continue;
                var group = go.GetComponentInParent<CanvasGroup>();
                // Only the nearest CanvasGroup is checked, while in Unity a higher group with
                // blocksRaycasts false also blocks, unless a nearer one ignores parent groups.
                if (group != null && !group.blocksRaycasts) continue;
                if (go.transform is RectTransform rt && rt.WorldRect.Contains(screenPosition)) hit = go;
            }
            return hit;
        }
    }
}

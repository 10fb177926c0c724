// Stand-in for the game engine's UI (UnityEngine.UI/EventSystems/Events, RectTransform): controls hold values and raise events; no layout, no drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int vertical => top + bottom;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchoredPosition { get; set; }
        internal override void CopyValues(Transform t)
        {
            base.CopyValues(t);
            if (t is RectTransform r) { anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; sizeDelta = r.sizeDelta; anchoredPosition = r.anchoredPosition; }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        Rect ParentRect => parent is RectTransform p ? p.ScreenRect : new Rect(0, 0, Screen.width, Screen.height);
        // the rectangle in screen pixels from the anchors and offsets (a root canvas covers the screen)
        internal Rect ScreenRect
        {
            get
            {
                if (!(parent is RectTransform) && GetComponent<Canvas>() != null) return new Rect(0, 0, Screen.width, Screen.height);
                var pr = ParentRect;
                Vector2 mn = new Vector2(pr.x + pr.width * anchorMin.x, pr.y + pr.height * anchorMin.y) + offsetMin;
                Vector2 mx = new Vector2(pr.x + pr.width * anchorMax.x, pr.y + pr.height * anchorMax.y) + offsetMax;
                return new Rect(mn.x, mn.y, mx.x - mn.x, mx.y - mn.y);
            }
        }
    }

}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction a) => calls.Add(a);
        public void Invoke() { foreach (var c in calls.ToList()) c(); }
    }
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) => calls.Add(a);
        public void Invoke(T0 v) { foreach (var c in calls.ToList()) c(v); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour, UI.IRectComponent { }

    public class BaseEventData { public BaseEventData(EventSystem eventSystem) { } }
    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }
    public struct RaycastResult
    {
        public GameObject gameObject;
        public Vector2 screenPosition;
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        /// <summary>
        /// Each enable makes this instance current, and disabling it leaves current null. Unity
        /// keeps the first enabled EventSystem current and falls back to another one when it is
        /// disabled.
        /// </summary>
        void OnEnable() { current = this; }
        void OnDisable() { if (current == this) current = null; }
        // every raycast-target graphic whose rectangle holds the position, front (last drawn) first
        public void RaycastAll(PointerEventData e, List<RaycastResult> results)
        {
            results.Clear();
            // No raycaster, canvas sorting or Mask is consulted, so the rectangle test alone
            // decides a hit. Unity asks each raycaster and sorts the hits by sorting order and
            // depth.
            foreach (var g in FindObjectsOfType<UI.Graphic>().Where(g => g.enabled && g.raycastTarget).Reverse())
                if (g.transform is RectTransform rt && rt.ScreenRect.Contains(e.position))
                    results.Add(new RaycastResult { gameObject = g.gameObject, screenPosition = e.position });
        }
    }
}

namespace UnityEngine.UI
{
    internal interface IRectComponent { }

    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }
    public class MaskableGraphic : Graphic { public bool maskable { get; set; } = true; }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float pixelsPerUnitMultiplier { get; set; } = 1;
    }
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        // a plain estimate: half the font size per character, one line per text line
        public float preferredWidth => (text ?? "").Split('\n').Max(l => l.Length) * fontSize * 0.5f;
        public float preferredHeight => (text ?? "").Split('\n').Length * fontSize * 1.15f;
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1, fadeDuration = 0.1f
        };
    }
    public struct Navigation
    {
        public enum Mode { None = 0, Automatic = 3 }
        public Mode mode { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint }
        public bool interactable { get; set; } = true;
        /// <summary>
        /// Colors and transition are only held here, and no state change tints targetGraphic. Unity
        /// fades that graphic's colour on hover, on press and when interactable changes.
        /// </summary>
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Transition transition { get; set; } = Transition.ColorTint;
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        /// <summary>
        /// PointerEventData here carries no button, so a click with any button invokes onClick.
        /// Unity's Button answers the left button only.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        bool state;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public bool isOn { get => state; set { if (state == value) return; state = value; onValueChanged.Invoke(value); } }
        public void SetIsOnWithoutNotify(bool value) => state = value;
        /// <summary>
        /// Any pointer button flips the toggle here, while Unity's Toggle takes the left button
        /// only.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && interactable) isOn = !isOn; }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        float v;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public bool wholeNumbers { get; set; }
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        float Clamp(float x) { x = Mathf.Clamp(x, minValue, maxValue); return wholeNumbers ? Mathf.Round(x) : x; }
        /// <summary>
        /// The value is clamped again on each read, so narrowing minValue or maxValue changes what
        /// it returns without raising onValueChanged. Unity clamps the stored value when the range
        /// changes and raises the event then. No value change here moves fillRect or handleRect.
        /// </summary>
        public float value { get => Clamp(v); set { var n = Clamp(value); if (n == v) return; v = n; onValueChanged.Invoke(n); } }
        public void SetValueWithoutNotify(float x) => v = Clamp(x);
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public Direction direction { get; set; }
        public RectTransform handleRect { get; set; }
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide }
        public RectTransform content { get; set; }
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1;
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
    }

    public class Dropdown : Selectable, IPointerClickHandler
    {
        public class OptionData
        {
            public string text { get; set; }
            public OptionData() { }
        }
        public class DropdownEvent : UnityEvent<int> { }
        int v;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public Text captionText { get; set; }
        public Text itemText { get; set; }
        public RectTransform template { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public int value
        {
            get => v;
            set { var n = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1); if (n == v) return; v = n; RefreshShownValue(); onValueChanged.Invoke(n); }
        }
        public void SetValueWithoutNotify(int x) { v = options.Count == 0 ? 0 : Mathf.Clamp(x, 0, options.Count - 1); RefreshShownValue(); }
        public void RefreshShownValue() { if (captionText != null) captionText.text = v < options.Count ? options[v].text : ""; }
        /// <summary>
        /// Clicking opens no list here, while Unity's Dropdown shows one built from template.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber }
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        string t = "";
        public ContentType contentType { get; set; }
        public Text textComponent { get; set; }
        public bool readOnly { get; set; }
        public bool isFocused { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        /// <summary>
        /// contentType filters nothing here, so an IntegerNumber field takes any text. Unity's
        /// setter drops the characters that the content type rejects.
        /// </summary>
        public string text { get => t; set { value = value ?? ""; if (value == t) return; SetTextWithoutNotify(value); onValueChanged.Invoke(value); } }
        public void SetTextWithoutNotify(string value) { t = value ?? ""; if (textComponent != null) textComponent.text = t; }
    }

    public class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
        protected IEnumerable<LayoutElement> Elements => transform.Cast<Transform>().Where(t => t.gameObject.activeSelf)
            .Select(t => t.GetComponent<LayoutElement>()).Where(e => e != null && !e.ignoreLayout);
    }
    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childScaleWidth { get; set; }
        public bool childScaleHeight { get; set; }
        internal virtual bool Vertical => false;
        // preferred sizes: along the axis the children's layout elements add up (no placement is done)
        float Size(Func<LayoutElement, float> f, bool along) =>
            along ? Elements.Sum(e => Math.Max(0, f(e))) + spacing * Math.Max(0, Elements.Count() - 1) : Elements.Select(e => Math.Max(0, f(e))).DefaultIfEmpty(0).Max();
        /// <summary>
        /// This is computed on each read from the children's LayoutElement values alone, with -1
        /// counting as 0. Unity reports the size from its last layout pass and also counts Text,
        /// Image and nested groups.
        /// </summary>
        public float preferredHeight => padding.vertical + Size(e => e.preferredHeight, Vertical);
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { internal override bool Vertical => true; }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1;
        public float minHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public bool ignoreLayout { get; set; }
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    public class Mask : UIBehaviour { }
    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
    }
    public class Outline : Shadow { }

    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor { get; set; } = 1;
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour, UI.IRectComponent { }
    public struct RaycastHit { }
}

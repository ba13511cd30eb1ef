// Stand-in for UnityEngine.Events, UnityEngine.UI, UnityEngine.EventSystems and TextMeshPro: the UI
// components keep their state (texts, options, toggles) and fire their events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> listeners = new List<Delegate>();
        public void RemoveAllListeners() => listeners.Clear();
        /// <summary>
        /// Always 0 in this stub, unlike Unity, which counts the listeners set in the Inspector;
        /// listeners added with AddListener are not counted in either.
        /// </summary>
        public int GetPersistentEventCount() => 0;
        protected void Fire(Action<Delegate> call) { foreach (var l in listeners.ToList()) call(l); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() => Fire(l => ((UnityAction)l)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg0) => Fire(l => ((UnityAction<T0>)l)(arg0));
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { public BaseEventData(EventSystem eventSystem) { } }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
    }
    public struct RaycastResult { public GameObject gameObject { get; set; } }
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class EventSystem : MonoBehaviour
    {
        static EventSystem current_;
        /// <summary>
        /// With no EventSystem yet, this stub creates one on first read, unlike Unity, which
        /// returns null.
        /// </summary>
        public static EventSystem current { get => current_ ? current_ : (current_ = new GameObject("EventSystem").AddComponent<EventSystem>()); set => current_ = value; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        /// <summary>
        /// Leaves the list empty in this stub, unlike Unity, which fills it with every object hit
        /// under the pointer.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
        public bool raycastTarget { get; set; } = true;
    }
    public class MaskableGraphic : Graphic { }
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;
        public Type type { get; set; }
    }
    public class RawImage : MaskableGraphic { public Texture texture { get; set; } }
    public class Text : MaskableGraphic { public string text { get; set; } = ""; }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, selectedColor = Color.white, disabledColor = Color.white };
    }
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Navigation navigation { get; set; }
        Graphic m_TargetGraphic; // the editor sets it to the object's own Image
        public Graphic targetGraphic { get => m_TargetGraphic ?? (m_TargetGraphic = GetComponent<Image>()); set => m_TargetGraphic = value; }
        public Image image { get => targetGraphic as Image ?? GetComponent<Image>(); set => targetGraphic = value; }
        public virtual void Select() => EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public ToggleGroup group { get; set; }
        public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
        public void SetIsOnWithoutNotify(bool value) => on = value;
    }
    public class ToggleGroup : MonoBehaviour { public bool allowSwitchOff { get; set; } }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float v;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float value { get => v; set { var c = Mathf.Clamp(value, minValue, maxValue); if (c == v) return; v = c; onValueChanged.Invoke(c); } }
    }

    public class Scrollbar : Selectable { public float value { get; set; } }
    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content { get; set; }
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public bool inertia { get; set; } = true;
        public float verticalNormalizedPosition { get; set; }
        public float horizontalNormalizedPosition { get; set; }
    }
    public class LayoutGroup : MonoBehaviour { }
    public class GridLayoutGroup : LayoutGroup { public Vector2 cellSize { get; set; } = new Vector2(100, 100); public Vector2 spacing { get; set; } }
    public class HorizontalOrVerticalLayoutGroup : LayoutGroup { public float spacing { get; set; } }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class ContentSizeFitter : MonoBehaviour { }
    public class LayoutElement : MonoBehaviour { public float preferredHeight { get; set; } public float preferredWidth { get; set; } }
    /// <summary>
    /// Does nothing in this stub, unlike Unity, which recalculates sizes and positions under the
    /// given root at once.
    /// </summary>
    public static class LayoutRebuilder { public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { } }
    /// <summary>
    /// Appends nothing in this stub, unlike Unity, which adds the graphics under the pointer.
    /// </summary>
    public class GraphicRaycaster : MonoBehaviour { public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { } }
}

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>
        /// Hands back the screen point unchanged and always true in this stub, unlike Unity, which
        /// converts it into the rectangle's local space and returns whether the point reaches its
        /// plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        { localPoint = screenPoint; return true; }
        /// <summary>
        /// Always false in this stub, unlike Unity, which tests the point against the rectangle.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => false;
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) => false;
    }
}

namespace TMPro
{
    using UnityEngine;
    using UnityEngine.UI;

    public class TMP_FontAsset : Object { }
    public enum TextAlignmentOptions { Left = 513, Center = 514, Right = 516, Justified = 520, TopLeft = 257, MidlineLeft = 4097 }
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

    public class TMP_Text : MaskableGraphic
    {
        protected string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public bool richText { get; set; } = true;
        /// <summary>
        /// Estimated from the text alone (lines × fontSize × 1.2, and longest line × fontSize × 0.5
        /// below), unlike TextMeshPro, which measures the glyphs of the font; 36-point text of two
        /// lines gives 86.4.
        /// </summary>
        public float preferredHeight => (m_text.Count(c => c == '\n') + 1) * fontSize * 1.2f;
        public float preferredWidth => m_text.Split('\n').Max(l => l.Length) * fontSize * 0.5f;
        public Vector2 GetPreferredValues() => new Vector2(preferredWidth, preferredHeight);
        public Vector2 GetPreferredValues(string t) => new Vector2(t.Length * fontSize * 0.5f, (t.Count(c => c == '\n') + 1) * fontSize * 1.2f);
        /// <summary>
        /// The width and height are ignored in this stub, unlike TextMeshPro, which lays the text
        /// out within them.
        /// </summary>
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues();
        public void SetText(string t) => text = t;
        public void ForceMeshUpdate() { }
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        string m_text = "";
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public ContentType contentType { get; set; }
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        public int caretPosition { get; set; }
        public int stringPosition { get; set; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public bool isFocused { get; private set; }
        TMP_Text textComp;
        public TMP_Text textComponent { get => textComp ? textComp : (textComp = Child<TextMeshProUGUI>("Text")); set => textComp = value; }
        Graphic holder;
        public Graphic placeholder { get => holder ? holder : (holder = Child<TextMeshProUGUI>("Placeholder")); set => holder = value; }
        RectTransform viewport;
        public RectTransform textViewport { get => viewport ? viewport : (viewport = (RectTransform)Child<Image>("Text Area").transform); set => viewport = value; }
        /// <summary>
        /// Builds a new child object when the reference is unset, unlike TextMeshPro, whose input
        /// field gives null for a component that was never assigned.
        /// </summary>
        T Child<T>(string n) where T : Component { var g = new GameObject(n); g.transform.SetParent(transform); return g.AddComponent<T>(); }

        public string text
        {
            get => m_text;
            set { var v = value ?? ""; if (v == m_text) return; m_text = v; textComponent.text = v; onValueChanged.Invoke(v); }
        }
        public void SetTextWithoutNotify(string value) { m_text = value ?? ""; textComponent.text = m_text; }
        public void ActivateInputField() { isFocused = true; onSelect.Invoke(m_text); }
        public void DeactivateInputField() { isFocused = false; onDeselect.Invoke(m_text); }
        public override void Select() { base.Select(); ActivateInputField(); }
        public void OnPointerClick(PointerEventData eventData) => ActivateInputField();
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public OptionData(Sprite image) { this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
            public Color color { get; set; } = Color.white;
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        int m_value;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        TMP_Text caption;
        public TMP_Text captionText { get => caption ? caption : (caption = GetComponentInChildren<TextMeshProUGUI>()); set => caption = value; }
        public int value
        {
            get => m_value;
            set { var v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1); if (v == m_value) return; m_value = v; RefreshShownValue(); onValueChanged.Invoke(v); }
        }
        public void SetValueWithoutNotify(int v) { m_value = v; RefreshShownValue(); }
        public void AddOptions(List<string> list) { options.AddRange(list.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void AddOptions(List<OptionData> list) { options.AddRange(list); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_value = 0; RefreshShownValue(); }
        public void RefreshShownValue() => captionText.text = options.Count > m_value ? options[m_value].text : "";
        /// <summary>
        /// Show and Hide do nothing in this stub, unlike TextMeshPro, where Show builds and opens
        /// the option list and Hide closes it.
        /// </summary>
        public void Show() { }
        public void Hide() { }
    }
}

// Stand-in for UnityEngine.UI, UnityEngine.Events and UnityEngine.EventSystems: plain holders with their events; no drawing,
// no layout maths beyond what the code reads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        // The listeners added at run time (the engine's Instantiate carries over those wired inside the cloned object).
        internal abstract System.Collections.IList Listeners { get; }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        internal override System.Collections.IList Listeners => listeners;
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        // A listener may change the list while it runs (Popup.DoCallback clears it): invoke a snapshot.
        public void Invoke() { foreach (UnityAction a in listeners.ToList()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        internal override System.Collections.IList Listeners => listeners;
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg) { foreach (UnityAction<T0> a in listeners.ToList()) a(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public class PointerEventData : BaseEventData { public Vector2 position { get; set; } }
    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public virtual void SetNativeSize() { }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public override void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public override void SetNativeSize() { if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height); }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        /// <summary>
        /// Reads the Image on the same object and ignores any value assigned, whereas Unity's
        /// Selectable.image is the target graphic cast to Image, and setting it replaces the target
        /// graphic.
        /// </summary>
        public Image image { get { return GetComponent<Image>(); } set { } }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        ToggleGroup groupRef;
        bool on;

        public ToggleGroup group
        {
            get { return groupRef; }
            set { groupRef?.toggles.Remove(this); groupRef = value; if (value != null && !value.toggles.Contains(this)) value.toggles.Add(this); }
        }

        public bool isOn
        {
            get { return on; }
            // Turning a grouped toggle on turns the others in its group off, but turning the last
            // one off is always accepted here, whereas Unity's ToggleGroup without allowSwitchOff
            // keeps one toggle on.
            set
            {
                if (on == value) return;
                on = value;
                if (value && groupRef != null) foreach (Toggle t in groupRef.toggles.ToList()) if (t != this) t.isOn = false;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }
        string value = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        /// <summary>
        /// Only stored: text takes any characters whatever the content type, whereas Unity's
        /// InputField validates its text against it.
        /// </summary>
        public ContentType contentType { get; set; }
        public bool isFocused { get; set; }
        public Graphic placeholder { get; set; }
        public string text
        {
            get { return value; }
            set { string v = value ?? ""; if (this.value == v) return; this.value = v; onValueChanged.Invoke(v); }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public bool vertical { get; set; } = true;
        /// <summary>
        /// Starts false here, whereas Unity's ScrollRect starts with horizontal scrolling on.
        /// </summary>
        public bool horizontal { get; set; }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        float v;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public float value { get { return v; } set { float c = Mathf.Clamp(value, minValue, maxValue); if (c == v) return; v = c; onValueChanged.Invoke(c); } }
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredHeight { get; set; } = -1;
    }

    public class LayoutGroup : UIBehaviour { }
    public class HorizontalOrVerticalLayoutGroup : LayoutGroup { public float spacing { get; set; } }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}

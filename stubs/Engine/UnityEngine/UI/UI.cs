// Stand-in for UnityEngine.UI: widgets that keep their state and fire Unity's events (a Button's onClick when clicked,
// onValueChanged of Toggle, Dropdown, InputField and Slider when their value changes; a ToggleGroup keeps one toggle on).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		public virtual Color color { get => m_Color; set => m_Color = value; }
		public RectTransform rectTransform => transform as RectTransform;
	}
	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";
		public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
		public bool supportRichText { get; set; } = true;
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
		/// <summary>
		/// Stored as given in this stub, while Unity's Image clamps fillAmount to the range 0 to 1.
		/// </summary>
		public float fillAmount { get; set; } = 1;
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;
		public bool interactable { get => m_Interactable; set => m_Interactable = value; }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
		/// <summary>
		/// Any pointer button clicks here, while Unity's Button ignores clicks other than the left
		/// button.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (isActiveAndEnabled && interactable) onClick.Invoke();
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		internal readonly List<Toggle> toggles = new List<Toggle>();
		public bool allowSwitchOff { get; set; }
		internal void NotifyOn(Toggle t)
		{
			foreach (Toggle o in toggles.ToArray()) if (o != t && o && o.isOn) o.isOn = false;
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] bool m_IsOn;
		[SerializeField] ToggleGroup m_Group;

		public ToggleGroup group
		{
			get => m_Group;
			set
			{
				m_Group?.toggles.Remove(this);
				m_Group = value;
				if (value && !value.toggles.Contains(this)) value.toggles.Add(this);
				if (value && m_IsOn) value.NotifyOn(this);
			}
		}
		void Awake() { if (m_Group && !m_Group.toggles.Contains(this)) m_Group.toggles.Add(this); }
		public bool isOn
		{
			get => m_IsOn;
			set
			{
				if (m_IsOn == value) return;
				if (!value && m_Group && !m_Group.allowSwitchOff && !m_Group.toggles.Any(t => t != this && t && t.isOn) && m_Group.toggles.Contains(this) && isActiveAndEnabled && m_Group.isActiveAndEnabled)
					return;
				m_IsOn = value;
				if (value && m_Group) m_Group.NotifyOn(this);
				onValueChanged.Invoke(value);
			}
		}
		/// <summary>
		/// Any pointer button toggles here, while Unity's Toggle reacts only to the left button.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData)
		{
			if (isActiveAndEnabled && interactable) isOn = !isOn;
		}
	}

	public class InputField : Selectable
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[SerializeField] string m_Text = "";
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public int characterLimit { get; set; }
		public string text
		{
			get => m_Text;
			set
			{
				value = value ?? "";
				if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
				if (m_Text == value) return;
				m_Text = value;
				onValueChanged?.Invoke(value);
			}
		}
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		[SerializeField] float m_Min, m_Max = 1, m_Value;
		public bool wholeNumbers { get; set; }
		public float maxValue { get => m_Max; set { m_Max = value; this.value = m_Value; } }
		public float value
		{
			get => m_Value;
			set
			{
				float v = Mathf.Clamp(value, m_Min, m_Max);
				if (wholeNumbers) v = Mathf.Round(v);
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Scrollbar : Selectable { }

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
		public RectTransform viewport;
		/// <summary>
		/// The normalized positions are plain stored values here and never move content, while
		/// Unity's ScrollRect reads and writes them through the content's position in the viewport.
		/// </summary>
		public float horizontalNormalizedPosition { get; set; }
		public float verticalNormalizedPosition { get; set; }
		public Vector2 normalizedPosition
		{
			get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
			set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
		}
	}

	public class Dropdown : Selectable
	{
		[Serializable] public class DropdownEvent : UnityEvent<int> { }
		[Serializable]
		public class OptionData
		{
			public string m_Text;
			public Sprite m_Image;
			public OptionData() { }
			public OptionData(string text) { m_Text = text; }
			public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
			public string text { get => m_Text; set => m_Text = value; }
			public Sprite image { get => m_Image; set => m_Image = value; }
		}
		public Text captionText;
		public Image captionImage;
		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] int m_Value;
		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
		public List<OptionData> options { get => m_Options; set { m_Options = value; RefreshShownValue(); } }
		public bool expanded { get; private set; }
		public int value
		{
			get => m_Value;
			set
			{
				int v = Mathf.Clamp(value, 0, Math.Max(m_Options.Count - 1, 0));
				if (v == m_Value) return;
				m_Value = v;
				RefreshShownValue();
				onValueChanged.Invoke(v);
			}
		}
		public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
		public void RefreshShownValue()
		{
			OptionData o = m_Value < m_Options.Count ? m_Options[m_Value] : null;
			if (captionText) captionText.text = o?.text ?? "";
			// The enabled state of captionImage is left alone here, while Unity enables it only
			// when it gets a sprite.
			if (captionImage) captionImage.sprite = o?.image;
		}
		/// <summary>
		/// Only clears the flag here, while Unity's Hide also fades out and destroys the open list.
		/// </summary>
		public void Hide() => expanded = false;
	}

	public class LayoutGroup : UIBehaviour
	{
		[SerializeField] RectOffset m_Padding = new RectOffset();
		public RectOffset padding { get => m_Padding; set => m_Padding = value; }
	}
	public class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }
	}
}

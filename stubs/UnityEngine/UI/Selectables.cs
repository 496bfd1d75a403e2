// Stand-in for UnityEngine.UI's selectable controls (Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar,
// Dropdown, InputField): values, navigation, selection and their UnityEvents work as in Unity; nothing is drawn.
// Host hooks (not Unity API): Button.Press(), Toggle.Press(), InputField.HostSubmit().
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct Navigation
	{
		[Flags]
		public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

		public Mode mode;
		public Selectable selectOnUp;
		public Selectable selectOnDown;
		public Selectable selectOnLeft;
		public Selectable selectOnRight;

		public static Navigation defaultNavigation { get { Navigation n = new Navigation(); n.mode = Mode.Automatic; return n; } }
	}

	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color disabledColor;
		public float colorMultiplier;
		public float fadeDuration;

		public static ColorBlock defaultColorBlock
		{
			get
			{
				ColorBlock c = new ColorBlock();
				c.normalColor = new Color(1f, 1f, 1f, 1f);
				c.highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f);
				c.pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f);
				c.disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f);
				c.colorMultiplier = 1f;
				c.fadeDuration = 0.1f;
				return c;
			}
		}
	}

	[Serializable]
	public struct SpriteState
	{
		public Sprite highlightedSprite;
		public Sprite pressedSprite;
		public Sprite disabledSprite;
	}

	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
		IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

		private static readonly List<Selectable> s_List = new List<Selectable>();
		public static List<Selectable> allSelectables { get { return s_List; } }

		[SerializeField] private Navigation m_Navigation = Navigation.defaultNavigation;
		[SerializeField] private Transition m_Transition = Transition.ColorTint;
		[SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] private SpriteState m_SpriteState;
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private Graphic m_TargetGraphic;

		public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }
		public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
		public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
		public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; } }
		public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }
		public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }
		public Animator animator { get { return GetComponent<Animator>(); } }

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value) return;
				m_Interactable = value;
				if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
					EventSystem.current.SetSelectedGameObject(null);
			}
		}

		// Not interactable when a CanvasGroup above says so (up to one that ignores its parents).
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			Transform t = transform;
			while (t != null)
			{
				CanvasGroup g = t.GetComponent<CanvasGroup>();
				if (g != null && g.enabled)
				{
					if (!g.interactable) return false;
					if (g.ignoreParentGroups) break;
				}
				t = t.parent;
			}
			return true;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (!s_List.Contains(this)) s_List.Add(this);
		}

		protected override void OnDisable()
		{
			s_List.Remove(this);
			base.OnDisable();
		}

		protected override void OnDestroy()
		{
			s_List.Remove(this);
			base.OnDestroy();
		}

		// Unity's spatial search: the best selectable lying in direction dir from this one's rect edge.
		public Selectable FindSelectable(Vector3 dir)
		{
			dir = dir.normalized;
			Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
			Vector3 pos = transform.TransformPoint(GetPointOnRectEdge(transform as RectTransform, new Vector2(localDir.x, localDir.y)));
			float maxScore = float.NegativeInfinity;
			Selectable best = null;
			foreach (Selectable sel in s_List)
			{
				if (sel == this || sel == null) continue;
				if (!sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None) continue;
				RectTransform selRect = sel.transform as RectTransform;
				Vector3 selCenter = Vector3.zero;
				if (selRect != null) { Rect r = selRect.rect; selCenter = new Vector3(r.x + r.width * 0.5f, r.y + r.height * 0.5f, 0f); }
				Vector3 myVector = sel.transform.TransformPoint(selCenter) - pos;
				float dot = Vector3.Dot(dir, myVector);
				if (dot <= 0) continue;
				float score = dot / myVector.sqrMagnitude;
				if (score > maxScore) { maxScore = score; best = sel; }
			}
			return best;
		}

		private static Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
		{
			if (rect == null) return Vector3.zero;
			if (dir != Vector2.zero) dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
			Rect r = rect.rect;
			return new Vector3(r.x + r.width * (dir.x + 1f) * 0.5f, r.y + r.height * (dir.y + 1f) * 0.5f, 0f);
		}

		private Selectable Find(Selectable explicitTarget, Navigation.Mode axis, Vector3 dir)
		{
			if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
			if ((m_Navigation.mode & axis) != 0) return FindSelectable(transform.rotation * dir);
			return null;
		}

		public virtual Selectable FindSelectableOnLeft() { return Find(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, Vector3.left); }
		public virtual Selectable FindSelectableOnRight() { return Find(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right); }
		public virtual Selectable FindSelectableOnUp() { return Find(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up); }
		public virtual Selectable FindSelectableOnDown() { return Find(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down); }

		public virtual void Select()
		{
			EventSystem es = EventSystem.current;
			if (es == null || es.alreadySelecting) return;
			es.SetSelectedGameObject(gameObject);
		}

		/// <summary>
		/// Both always return false here because pointer state is not tracked; Unity derives them
		/// from pointer-over, pointer-down and selection state.
		/// </summary>
		protected bool IsHighlighted(BaseEventData eventData) { return false; }
		protected bool IsPressed() { return false; }

		public virtual void OnMove(AxisEventData eventData)
		{
			Selectable next = null;
			switch (eventData.moveDir)
			{
				case MoveDirection.Left: next = FindSelectableOnLeft(); break;
				case MoveDirection.Right: next = FindSelectableOnRight(); break;
				case MoveDirection.Up: next = FindSelectableOnUp(); break;
				case MoveDirection.Down: next = FindSelectableOnDown(); break;
			}
			if (next != null && next.IsActive()) { eventData.selectedObject = next.gameObject; eventData.Use(); }
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject, eventData);
		}

		/// <summary>
		/// These handlers do nothing here, so colour tint, sprite swap and animation transitions
		/// are never applied; Unity updates the transition state in each of them.
		/// </summary>
		public virtual void OnPointerUp(PointerEventData eventData) { }
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
		public virtual void OnSelect(BaseEventData eventData) { }
		public virtual void OnDeselect(BaseEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		// Host hook: what a click does. Like Unity, nothing happens when inactive or not interactable.
		public void Press()
		{
			if (!IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData) { Press(); }
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
	{
		public enum ToggleTransition { None = 0, Fade = 1 }

		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		public ToggleTransition toggleTransition = ToggleTransition.Fade;
		public Graphic graphic;
		[SerializeField] private ToggleGroup m_Group;
		[SerializeField] private bool m_IsOn;
		private ToggleEvent m_OnValueChanged = new ToggleEvent();
		public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public ToggleGroup group
		{
			get { return m_Group; }
			set { m_Group = value; SetToggleGroup(m_Group, true); }
		}

		public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

		protected override void OnEnable()
		{
			base.OnEnable();
			SetToggleGroup(m_Group, false);
		}

		protected override void OnDisable()
		{
			SetToggleGroup(null, false);
			base.OnDisable();
		}

		private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			ToggleGroup oldGroup = m_Group;
			if (m_Group != null) m_Group.UnregisterToggle(this);
			if (setMemberValue) m_Group = newGroup;
			if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
			if (newGroup != null && newGroup != oldGroup && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
		}

		private void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (m_Group != null && IsActive())
			{
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this);
				}
			}
			// The alpha changes at once whatever toggleTransition is set to; with Fade, Unity
			// cross-fades the graphic over a short time instead.
			if (graphic != null) graphic.canvasRenderer.SetAlpha(m_IsOn ? 1f : 0f);
			if (sendCallback) m_OnValueChanged.Invoke(m_IsOn);
		}

		// Host hook (not Unity API): a click, which flips isOn when active and interactable.
		public void Press()
		{
			if (!IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}

		public virtual void OnSubmit(BaseEventData eventData) { Press(); }
	}

	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] private bool m_AllowSwitchOff;
		private readonly List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

		public void NotifyToggleOn(Toggle toggle)
		{
			// A toggle that is not in this group is silently ignored here; Unity throws an
			// ArgumentException for it.
			if (toggle == null || !m_Toggles.Contains(toggle)) return;
			foreach (Toggle t in m_Toggles.ToArray())
				if (t != toggle) t.isOn = false;
		}

		public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }
		public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }

		public bool AnyTogglesOn()
		{
			foreach (Toggle t in m_Toggles) if (t.isOn) return true;
			return false;
		}
	}

	public class Slider : Selectable
	{
		public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }

		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] private RectTransform m_FillRect;
		[SerializeField] private RectTransform m_HandleRect;
		[SerializeField] private Direction m_Direction = Direction.LeftToRight;
		[SerializeField] private float m_MinValue;
		[SerializeField] private float m_MaxValue = 1f;
		[SerializeField] private bool m_WholeNumbers;
		[SerializeField] protected float m_Value;
		private SliderEvent m_OnValueChanged = new SliderEvent();

		public RectTransform fillRect { get { return m_FillRect; } set { m_FillRect = value; } }
		public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; } }
		public Direction direction { get { return m_Direction; } set { m_Direction = value; } }
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public float minValue { get { return m_MinValue; } set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value, true); } }

		public virtual float value
		{
			get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
			set { Set(value, true); }
		}

		public float normalizedValue
		{
			get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
			set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
		}

		protected virtual void Set(float input, bool sendCallback)
		{
			float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (m_WholeNumbers) newValue = Mathf.Round(newValue);
			if (m_Value == newValue) return;
			// Only the stored value changes. fillRect and handleRect are not moved and direction
			// has no effect, whereas Unity moves them to show the new value.
			m_Value = newValue;
			if (sendCallback) m_OnValueChanged.Invoke(newValue);
		}
	}

	public class Scrollbar : Selectable
	{
		public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }

		[Serializable]
		public class ScrollEvent : UnityEvent<float> { }

		[SerializeField] private RectTransform m_HandleRect;
		[SerializeField] private Direction m_Direction = Direction.LeftToRight;
		[SerializeField] private float m_Value;
		[SerializeField] private float m_Size = 0.2f;
		[SerializeField] private int m_NumberOfSteps;
		private ScrollEvent m_OnValueChanged = new ScrollEvent();

		public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; } }
		public Direction direction { get { return m_Direction; } set { m_Direction = value; } }
		public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
		public int numberOfSteps { get { return m_NumberOfSteps; } set { m_NumberOfSteps = value; } }
		public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public float value
		{
			get
			{
				float v = m_Value;
				if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
				return v;
			}
			set
			{
				float v = Mathf.Clamp01(value);
				if (m_Value == v) return;
				// The handle is not moved and size has no visual effect here; Unity updates
				// handleRect whenever value or size changes.
				m_Value = v;
				m_OnValueChanged.Invoke(this.value);
			}
		}
	}

	public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] private string m_Text;
			[SerializeField] private Sprite m_Image;
			public string text { get { return m_Text; } set { m_Text = value; } }
			public Sprite image { get { return m_Image; } set { m_Image = value; } }
			public OptionData() { }
			public OptionData(string text) { m_Text = text; }
			public OptionData(Sprite image) { m_Image = image; }
			public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] private RectTransform m_Template;
		[SerializeField] private Text m_CaptionText;
		[SerializeField] private Image m_CaptionImage;
		[SerializeField] private Text m_ItemText;
		[SerializeField] private Image m_ItemImage;
		[SerializeField] private int m_Value;
		private List<OptionData> m_Options = new List<OptionData>();
		private DropdownEvent m_OnValueChanged = new DropdownEvent();

		public RectTransform template { get { return m_Template; } set { m_Template = value; } }
		public Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }
		public Image captionImage { get { return m_CaptionImage; } set { m_CaptionImage = value; RefreshShownValue(); } }
		public Text itemText { get { return m_ItemText; } set { m_ItemText = value; } }
		public Image itemImage { get { return m_ItemImage; } set { m_ItemImage = value; } }
		public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }
		public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		public int value
		{
			get { return m_Value; }
			set
			{
				int v = Mathf.Clamp(value, 0, Math.Max(0, m_Options.Count - 1));
				if (m_Value == v) return;
				m_Value = v;
				RefreshShownValue();
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		public void RefreshShownValue()
		{
			OptionData data = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
			if (m_CaptionText != null) m_CaptionText.text = data != null && data.text != null ? data.text : string.Empty;
			if (m_CaptionImage != null) { m_CaptionImage.sprite = data != null ? data.image : null; m_CaptionImage.enabled = m_CaptionImage.sprite != null; }
		}

		public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
		public void AddOptions(List<string> options) { foreach (string s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }
		public void AddOptions(List<Sprite> options) { foreach (Sprite s in options) m_Options.Add(new OptionData(s)); RefreshShownValue(); }

		/// <summary>
		/// Show and Hide do nothing here, so a click or submit opens no list, and template,
		/// itemText and itemImage go unused; in Unity, Show builds the option list from the
		/// template.
		/// </summary>
		public void Show() { }
		public void Hide() { }
		public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
		public virtual void OnSubmit(BaseEventData eventData) { Show(); }
	}

	public class InputField : Selectable, IPointerClickHandler, ISubmitHandler, IUpdateSelectedHandler
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum InputType { Standard, AutoCorrect, Password }
		public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
		public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] protected Text m_TextComponent;
		[SerializeField] protected Graphic m_Placeholder;
		[SerializeField] private ContentType m_ContentType = ContentType.Standard;
		[SerializeField] private InputType m_InputType = InputType.Standard;
		[SerializeField] private char m_AsteriskChar = '*';
		[SerializeField] private CharacterValidation m_CharacterValidation = CharacterValidation.None;
		[SerializeField] private LineType m_LineType = LineType.SingleLine;
		[SerializeField] private int m_CharacterLimit;
		[SerializeField] private bool m_ReadOnly;
		[SerializeField] private Color m_SelectionColor = new Color(0.66f, 0.81f, 1f, 0.75f);
		[SerializeField] private float m_CaretBlinkRate = 0.85f;
		[SerializeField] protected string m_Text = string.Empty;
		private SubmitEvent m_OnEndEdit = new SubmitEvent();
		private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		private OnValidateInput m_OnValidateInput;
		private bool m_AllowInput;
		private bool m_WasCanceled;
		private string m_OriginalText = string.Empty;

		public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
		public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
		/// <summary>
		/// Only stored here. In Unity, setting contentType also sets lineType, inputType and
		/// characterValidation to match, so here, for example, IntegerNumber restricts no
		/// characters unless characterValidation is also set.
		/// </summary>
		public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; } }
		public InputType inputType { get { return m_InputType; } set { m_InputType = value; } }
		public char asteriskChar { get { return m_AsteriskChar; } set { m_AsteriskChar = value; UpdateLabel(); } }
		public CharacterValidation characterValidation { get { return m_CharacterValidation; } set { m_CharacterValidation = value; } }
		public LineType lineType { get { return m_LineType; } set { m_LineType = value; } }
		public bool multiLine { get { return m_LineType != LineType.SingleLine; } }
		public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); } }
		public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
		public Color selectionColor { get { return m_SelectionColor; } set { m_SelectionColor = value; } }
		public float caretBlinkRate { get { return m_CaretBlinkRate; } set { m_CaretBlinkRate = value; } }
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		[Obsolete("onValueChange has been renamed to onValueChanged")]
		public OnChangeEvent onValueChange { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public OnValidateInput onValidateInput { get { return m_OnValidateInput; } set { m_OnValidateInput = value; } }
		public bool isFocused { get { return m_AllowInput; } }
		public bool wasCanceled { get { return m_WasCanceled; } }
		/// <summary>
		/// Stored as given here; Unity clamps the caret and selection positions to the text length.
		/// </summary>
		public int caretPosition { get; set; }
		public int selectionAnchorPosition { get; set; }
		public int selectionFocusPosition { get; set; }

		// Setting text from code sends onValueChanged when it changes (Unity 5 behaviour). A single-line
		// field drops newlines and tabs; the character limit applies.
		public string text
		{
			get { return m_Text; }
			set
			{
				if (m_Text == value) return;
				if (value == null) value = string.Empty;
				value = value.Replace("\0", string.Empty);
				if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
				if (m_OnValidateInput != null || m_CharacterValidation != CharacterValidation.None)
				{
					string validated = string.Empty;
					for (int i = 0; i < value.Length; i++)
					{
						char c = m_OnValidateInput != null ? m_OnValidateInput(validated, validated.Length, value[i]) : Validate(validated, value[i]);
						if (c != 0) validated += c;
					}
					value = validated;
				}
				if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
				if (m_Text == value) return;
				m_Text = value;
				caretPosition = m_Text.Length;
				UpdateLabel();
				m_OnValueChanged.Invoke(m_Text);
			}
		}

		private char Validate(string current, char ch)
		{
			switch (m_CharacterValidation)
			{
				case CharacterValidation.Integer: return char.IsDigit(ch) || (ch == '-' && current.Length == 0) ? ch : (char)0;
				case CharacterValidation.Decimal:
					if (char.IsDigit(ch) || (ch == '-' && current.Length == 0) || (ch == '.' && !current.Contains("."))) return ch;
					return (char)0;
				case CharacterValidation.Alphanumeric: return char.IsLetterOrDigit(ch) ? ch : (char)0;
				// Name and EmailAddress fall through here and accept every character; Unity
				// applies its own rules to both.
				default: return ch;
			}
		}

		private void UpdateLabel()
		{
			if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
			if (m_TextComponent != null)
			{
				bool hidden = m_InputType == InputType.Password || m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin;
				m_TextComponent.text = hidden ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
			}
		}

		// Focus starts at once here (Unity waits for the next LateUpdate).
		public void ActivateInputField()
		{
			if (!IsActive() || !IsInteractable() || m_AllowInput) return;
			m_AllowInput = true;
			m_WasCanceled = false;
			m_OriginalText = m_Text;
			caretPosition = m_Text.Length;
		}

		// Ends editing and sends onEndEdit, as Unity does when a focused field loses focus.
		public void DeactivateInputField()
		{
			if (!m_AllowInput) return;
			m_AllowInput = false;
			if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
			if (IsInteractable())
			{
				// m_WasCanceled is only ever set to false, because no keys are read here, so the
				// original text is never restored; Unity sets it when Escape ends the edit.
				if (m_WasCanceled) text = m_OriginalText;
				m_OnEndEdit.Invoke(m_Text);
			}
		}

		// Host hook (not Unity API): the user pressed Enter in the field: editing ends and onEndEdit is sent.
		public void HostSubmit()
		{
			if (m_AllowInput) DeactivateInputField();
			else m_OnEndEdit.Invoke(m_Text);
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			DeactivateInputField();
			base.OnDeselect(eventData);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
			ActivateInputField();
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !IsInteractable()) return;
			if (!isFocused) ActivateInputField();
		}

		/// <summary>
		/// Does nothing here, where Unity reads the keyboard for the focused field, so new text
		/// reaches the field only through the text property.
		/// </summary>
		public virtual void OnUpdateSelected(BaseEventData eventData) { }

		protected override void OnDisable()
		{
			m_AllowInput = false;
			base.OnDisable();
		}
	}
}

// Stands in for TextMeshPro (TMPro): TMP_InputField, a single-line text field. It holds the text,
// checks every typed or set character (limit and validation), and keeps one field focused at a
// time: a left press on the field or ActivateInputField focuses and selects it (onSelect); Return
// or KeypadEnter, Escape (which restores the text from before the edit), the event system
// selecting something else (a press elsewhere), disabling or DeactivateInputField end the edit
// (onEndEdit). Typed text comes from
// Input.inputString (StandIn.Player.TypeText) or at once from StandIn.TextInput.Type. Once started
// with its text set, the field puts a caret graphic first beside the text, over the text's area,
// as the library does: a press on the text area hits the caret and so reaches the field.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro {
	public class TMP_InputField : Selectable {
		public enum CharacterValidation {
			None,
			Integer,
			Alphanumeric,
			Filename,
			NoControlChars
		}

		public class OnChangeEvent : UnityEvent<string> {
		}

		public class SubmitEvent : UnityEvent<string> {
		}

		public class SelectionEvent : UnityEvent<string> {
		}

		internal static TMP_InputField focused;

		string m_Text = "";
		string originalText;

		public TMP_Text textComponent;
		public RectTransform textViewport;
		public Graphic placeholder;
		public float caretBlinkRate;
		public int caretWidth;
		public Color selectionColor;
		public int characterLimit;
		public CharacterValidation characterValidation;

		public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();
		public SubmitEvent onEndEdit { get; } = new SubmitEvent();
		public SelectionEvent onSelect { get; } = new SelectionEvent();

		// Set text passes the same checks as typed text.
		public string text {
			get { return m_Text; }
			set {
				if (m_Text == value) {
					return;
				}
				value = value ?? "";
				string checkedText = "";
				foreach (char c in value) {
					checkedText = Append(checkedText, c);
				}
				SetChecked(checkedText);
			}
		}

		public void ActivateInputField() {
			if (focused == this) {
				return;
			}
			if (focused != null) {
				focused.DeactivateInputField();
			}
			focused = this;
			originalText = m_Text;
			if (EventSystem.current != null) {
				EventSystem.current.SetSelectedGameObject(gameObject);
			}
			onSelect.Invoke(m_Text);
		}

		public void DeactivateInputField() {
			if (focused != this) {
				return;
			}
			focused = null;
			onEndEdit.Invoke(m_Text);
		}

		public override void OnPointerDown(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left || !IsInteractable()) {
				return;
			}
			base.OnPointerDown(eventData);
			ActivateInputField();
		}

		protected override void Start() {
			base.Start();
			if (textComponent == null) {
				return;
			}
			GameObject go = new GameObject("Caret");
			RectTransform caret = go.AddComponent<RectTransform>();
			RectTransform text = textComponent.rectTransform;
			caret.SetParent(text.parent, false);
			caret.SetAsFirstSibling();
			go.layer = gameObject.layer;
			caret.anchorMin = text.anchorMin;
			caret.anchorMax = text.anchorMax;
			caret.pivot = text.pivot;
			caret.anchoredPosition = text.anchoredPosition;
			caret.sizeDelta = text.sizeDelta;
			go.AddComponent<TMP_SelectionCaret>();
		}

		protected override void OnDisable() {
			DeactivateInputField();
			base.OnDisable();
		}

		void Update() {
			if (focused != this) {
				return;
			}
			Type(Input.inputString);
			if (Input.GetKeyDown(KeyCode.Backspace)) {
				Type("\b");
			}
			if (Input.GetKeyDown(KeyCode.Escape)) {
				SetChecked(originalText);
				DeactivateInputField();
			}
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
				Type("\n");
			}
		}

		// Pointer presses reach the event system during Update; one that selected something else
		// (or nothing) ends the edit, as the engine's deselect does.
		void LateUpdate() {
			if (focused == this && EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject) {
				DeactivateInputField();
			}
		}

		// Typed characters, as in Input.inputString: '\b' deletes the last character, a line end
		// ends the edit, and every other character that passes the limit and the validation is
		// added, each addition followed by onValueChanged.
		internal void Type(string typed) {
			foreach (char c in typed) {
				if (focused != this) {
					return;
				}
				if (c == '\b') {
					SetChecked(m_Text.Substring(0, System.Math.Max(0, m_Text.Length - 1)));
				} else if (c == '\n' || c == '\r') {
					DeactivateInputField();
				} else {
					SetChecked(Append(m_Text, c));
				}
			}
		}

		string Append(string s, char c) {
			if (characterLimit > 0 && s.Length >= characterLimit) {
				return s;
			}
			switch (characterValidation) {
				case CharacterValidation.Integer:
					if (!(c >= '0' && c <= '9') && !(c == '-' && s.Length == 0)) {
						return s;
					}
					break;
				case CharacterValidation.Alphanumeric:
					if (!(c >= 'A' && c <= 'Z') && !(c >= 'a' && c <= 'z') && !(c >= '0' && c <= '9')) {
						return s;
					}
					break;
				case CharacterValidation.Filename:
					if (char.IsControl(c) || "\\/:*?\"<>|".IndexOf(c) >= 0) {
						return s;
					}
					break;
				case CharacterValidation.NoControlChars:
					if (char.IsControl(c)) {
						return s;
					}
					break;
			}
			return s + c;
		}

		void SetChecked(string value) {
			if (m_Text == value) {
				return;
			}
			m_Text = value;
			if (textComponent != null) {
				textComponent.text = m_Text;
			}
			if (placeholder != null) {
				placeholder.enabled = m_Text.Length == 0;
			}
			onValueChanged.Invoke(m_Text);
		}
	}

	public class TMP_SelectionCaret : MaskableGraphic {
	}
}

namespace StandIn {
	public static class TextInput {
		// Types text into the focused input field, as keystrokes would; false when no field has
		// focus.
		public static bool Type(string text) {
			TMPro.TMP_InputField field = TMPro.TMP_InputField.focused;
			if (field == null) {
				return false;
			}
			field.Type(text);
			return true;
		}
	}
}

// Stands in for the engine's Selectable, Button, ColorBlock and Navigation (UnityEngine.UI): the
// interactive controls. Interactable state, selection on press and the Button's click are real;
// colour transitions only draw, so they are held and not applied.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public struct ColorBlock {
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color selectedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		public float fadeDuration { get; set; }

		public static ColorBlock defaultColorBlock {
			get {
				return new ColorBlock {
					normalColor = new Color(1f, 1f, 1f, 1f),
					highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
					pressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f),
					selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
					disabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f),
					colorMultiplier = 1f,
					fadeDuration = 0.1f
				};
			}
		}
	}

	public struct Navigation {
		public enum Mode {
			None = 0,
			Horizontal = 1,
			Vertical = 2,
			Automatic = 3,
			Explicit = 4
		}

		public Mode mode { get; set; }

		public static Navigation defaultNavigation {
			get { return new Navigation { mode = Mode.Automatic }; }
		}
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler {
		public enum Transition {
			None,
			ColorTint,
			SpriteSwap,
			Animation
		}

		bool m_Interactable = true;

		public Navigation navigation { get; set; } = Navigation.defaultNavigation;
		public Transition transition { get; set; } = Transition.ColorTint;
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
		public Graphic targetGraphic { get; set; }

		public Image image {
			get { return targetGraphic as Image; }
			set { targetGraphic = value; }
		}

		// Turning it off drops the selection, as in the engine.
		public bool interactable {
			get { return m_Interactable; }
			set {
				m_Interactable = value;
				if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) {
					EventSystem.current.SetSelectedGameObject(null);
				}
			}
		}

		public virtual bool IsInteractable() {
			return m_Interactable;
		}

		public virtual void Select() {
			if (EventSystem.current != null) {
				EventSystem.current.SetSelectedGameObject(gameObject);
			}
		}

		// A left press selects the control unless its navigation is off.
		public virtual void OnPointerDown(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) {
				return;
			}
			if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null) {
				EventSystem.current.SetSelectedGameObject(gameObject);
			}
		}

		// In the engine these only change the transition state, which is not drawn here.
		public virtual void OnPointerUp(PointerEventData eventData) {
		}

		public virtual void OnPointerEnter(PointerEventData eventData) {
		}

		public virtual void OnPointerExit(PointerEventData eventData) {
		}
	}

	public class Button : Selectable, IPointerClickHandler {
		public class ButtonClickedEvent : UnityEvent {
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) {
				return;
			}
			onClick.Invoke();
		}
	}
}

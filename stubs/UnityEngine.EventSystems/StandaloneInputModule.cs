// Stands in for the engine's StandaloneInputModule (UnityEngine.EventSystems): turns the mouse state
// of Input into pointer events, with the engine's rules. The topmost raycast-target graphic under
// the pointer is the current object. Enter and exit go to every object of the hovered chain that
// changes; down goes to the nearest down handler (or else click handler) from the current object
// up, up to that same object, click to the click handler found at the press if the release finds
// it again; a move past the drag threshold while pressed begins a drag on the nearest drag handler;
// the scroll wheel goes to the nearest scroll handler. Left, right and middle buttons each have
// their own event data; hover follows the left one.
using StandIn;
using UnityEngine.UI;

namespace UnityEngine.EventSystems {
	public class StandaloneInputModule : UIBehaviour {
		readonly PointerEventData[] m_Pointers = new PointerEventData[3];
		Vector2 m_LastPosition;
		bool m_HasLastPosition;

		internal void Process() {
			EventSystem eventSystem = GetComponent<EventSystem>();
			Vector2 position = Input.mousePosition;
			Vector2 delta = m_HasLastPosition ? position - m_LastPosition : Vector2.zero;
			m_LastPosition = position;
			m_HasLastPosition = true;
			bool locked = Cursor.lockState == CursorLockMode.Locked;
			GameObject over = UIRaycast.Topmost(position);
			for (int i = 0; i < 3; i++) {
				if (m_Pointers[i] == null) {
					m_Pointers[i] = new PointerEventData(eventSystem) { button = (PointerEventData.InputButton)i };
				}
				m_Pointers[i].position = position;
				m_Pointers[i].delta = delta;
				m_Pointers[i].scrollDelta = Input.mouseScrollDelta;
			}
			PointerEventData left = m_Pointers[0];
			ProcessPress(left, over, eventSystem);
			HandlePointerExitAndEnter(left, locked ? null : over);
			ProcessDrag(left, eventSystem, locked);
			for (int i = 1; i < 3; i++) {
				ProcessPress(m_Pointers[i], over, eventSystem);
				ProcessDrag(m_Pointers[i], eventSystem, locked);
			}
			if (left.scrollDelta != Vector2.zero) {
				UIDispatch.ExecuteHierarchy<IScrollHandler>(over, h => h.OnScroll(left));
			}
		}

		static void ProcessPress(PointerEventData data, GameObject over, EventSystem eventSystem) {
			int button = (int)data.button;
			if (Input.GetMouseButtonDown(button)) {
				Press(data, over, eventSystem);
			}
			if (Input.GetMouseButtonUp(button)) {
				Release(data, over);
			}
		}

		static void Press(PointerEventData data, GameObject over, EventSystem eventSystem) {
			data.eligibleForClick = true;
			data.delta = Vector2.zero;
			data.dragging = false;
			data.pressPosition = data.position;
			if (eventSystem != null && UIDispatch.GetEventHandler<Selectable>(over) != eventSystem.currentSelectedGameObject) {
				eventSystem.SetSelectedGameObject(null);
			}
			GameObject pressed = UIDispatch.ExecuteHierarchy<IPointerDownHandler>(over, h => h.OnPointerDown(data));
			GameObject click = UIDispatch.GetEventHandler<IPointerClickHandler>(over);
			data.pointerPress = pressed != null ? pressed : click;
			data.pointerClick = click;
			data.pointerDrag = UIDispatch.GetEventHandler<IDragHandler>(over);
		}

		static void Release(PointerEventData data, GameObject over) {
			UIDispatch.Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
			if (data.eligibleForClick && data.pointerClick != null && data.pointerClick == UIDispatch.GetEventHandler<IPointerClickHandler>(over)) {
				UIDispatch.Execute<IPointerClickHandler>(data.pointerClick, h => h.OnPointerClick(data));
			}
			data.eligibleForClick = false;
			data.pointerPress = null;
			data.pointerClick = null;
			if (data.pointerDrag != null && data.dragging) {
				UIDispatch.Execute<IEndDragHandler>(data.pointerDrag, h => h.OnEndDrag(data));
			}
			data.dragging = false;
			data.pointerDrag = null;
		}

		static void ProcessDrag(PointerEventData data, EventSystem eventSystem, bool locked) {
			if (data.pointerDrag == null || data.delta == Vector2.zero || locked) {
				return;
			}
			if (!data.dragging) {
				float threshold = eventSystem != null ? eventSystem.pixelDragThreshold : 10f;
				if ((data.pressPosition - data.position).magnitude < threshold) {
					return;
				}
				UIDispatch.Execute<IBeginDragHandler>(data.pointerDrag, h => h.OnBeginDrag(data));
				data.dragging = true;
			}
			if (data.pointerPress != data.pointerDrag) {
				UIDispatch.Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
				data.eligibleForClick = false;
				data.pointerPress = null;
			}
			UIDispatch.Execute<IDragHandler>(data.pointerDrag, h => h.OnDrag(data));
		}

		// Exit for the old chain up to the first ancestor shared with the new one, enter for the new.
		static void HandlePointerExitAndEnter(PointerEventData data, GameObject target) {
			if (target == null || data.pointerEnter == null) {
				foreach (GameObject hovered in data.hovered.ToArray()) {
					UIDispatch.Execute<IPointerExitHandler>(hovered, h => h.OnPointerExit(data));
				}
				data.hovered.Clear();
				if (target == null) {
					data.pointerEnter = null;
					return;
				}
			}
			if (data.pointerEnter == target) {
				return;
			}
			Transform common = CommonRoot(data.pointerEnter, target);
			if (data.pointerEnter != null) {
				for (Transform t = data.pointerEnter.transform; t != null && t != common; t = t.parent) {
					UIDispatch.Execute<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(data));
					data.hovered.Remove(t.gameObject);
				}
			}
			data.pointerEnter = target;
			for (Transform t = target.transform; t != null && t != common; t = t.parent) {
				UIDispatch.Execute<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(data));
				data.hovered.Add(t.gameObject);
			}
		}

		static Transform CommonRoot(GameObject a, GameObject b) {
			if (a == null || b == null) {
				return null;
			}
			for (Transform t = a.transform; t != null; t = t.parent) {
				for (Transform u = b.transform; u != null; u = u.parent) {
					if (t == u) {
						return t;
					}
				}
			}
			return null;
		}

		// StandIn.UIInput.Click: a whole click on one object, as if the pointer were over it. With a
		// module the object stays hovered until the pointer's own object takes over.
		internal static void Click(StandaloneInputModule module, GameObject target, PointerEventData.InputButton button) {
			EventSystem eventSystem = EventSystem.current;
			PointerEventData data = new PointerEventData(eventSystem) { button = button, position = UIRaycast.ScreenCenter(target) };
			PointerEventData hover = data;
			if (module != null) {
				hover = module.m_Pointers[0] ?? (module.m_Pointers[0] = new PointerEventData(eventSystem));
				hover.position = data.position;
			}
			HandlePointerExitAndEnter(hover, target);
			data.pointerEnter = target;
			Press(data, target, eventSystem);
			Release(data, target);
		}
	}
}

// Stands in for the engine's Toggle and ToggleGroup (UnityEngine.UI), with the engine's rules: a
// click flips an interactable toggle; in an active group switching one on switches the others off,
// and with allowSwitchOff false the last one on stays on (its onValueChanged still fires, with
// true); a group made active or started with none on switches its first toggle on. The on-graphic
// fade only draws and is not applied.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	/// <summary>
	/// Unlike the engine's Toggle, this one does not implement ISubmitHandler, so a submit event
	/// from the event system does not flip it; only a left click through OnPointerClick does.
	/// </summary>
	public class Toggle : Selectable, IPointerClickHandler {
		public class ToggleEvent : UnityEvent<bool> {
		}

		bool m_IsOn;
		ToggleGroup m_Group;

		public Graphic graphic { get; set; }
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		public ToggleGroup group {
			get { return m_Group; }
			set { SetToggleGroup(value, true); }
		}

		public bool isOn {
			get { return m_IsOn; }
			set { Set(value, true); }
		}

		public void SetIsOnWithoutNotify(bool value) {
			Set(value, false);
		}

		void Set(bool value, bool sendCallback) {
			if (m_IsOn == value) {
				return;
			}
			m_IsOn = value;
			if (m_Group != null && m_Group.isActiveAndEnabled && IsActive()) {
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)) {
					m_IsOn = true;
					m_Group.NotifyToggleOn(this, sendCallback);
				}
			}
			if (sendCallback) {
				onValueChanged.Invoke(m_IsOn);
			}
		}

		void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue) {
			if (m_Group != null) {
				m_Group.UnregisterToggle(this);
			}
			if (setMemberValue) {
				m_Group = newGroup;
			}
			if (newGroup != null && IsActive()) {
				newGroup.RegisterToggle(this);
				if (isOn) {
					newGroup.NotifyToggleOn(this);
				}
			}
		}

		protected override void OnEnable() {
			base.OnEnable();
			SetToggleGroup(m_Group, false);
		}

		protected override void OnDisable() {
			SetToggleGroup(null, false);
			base.OnDisable();
		}

		public virtual void OnPointerClick(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) {
				return;
			}
			isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour {
		readonly List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff { get; set; }

		protected override void Start() {
			EnsureValidState();
			base.Start();
		}

		protected override void OnEnable() {
			EnsureValidState();
			base.OnEnable();
		}

		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true) {
			if (toggle == null || !m_Toggles.Contains(toggle)) {
				throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", new object[] { toggle, this }));
			}
			foreach (Toggle other in m_Toggles.ToArray()) {
				if (other == toggle) {
					continue;
				}
				if (sendCallback) {
					other.isOn = false;
				} else {
					other.SetIsOnWithoutNotify(false);
				}
			}
		}

		public void UnregisterToggle(Toggle toggle) {
			m_Toggles.Remove(toggle);
		}

		public void RegisterToggle(Toggle toggle) {
			if (!m_Toggles.Contains(toggle)) {
				m_Toggles.Add(toggle);
			}
		}

		public void EnsureValidState() {
			if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0) {
				m_Toggles[0].isOn = true;
				NotifyToggleOn(m_Toggles[0]);
			}
			Toggle[] on = ActiveToggles().ToArray();
			for (int i = 1; i < on.Length; i++) {
				on[i].isOn = false;
			}
		}

		public bool AnyTogglesOn() {
			return m_Toggles.Find(t => t.isOn) != null;
		}

		public IEnumerable<Toggle> ActiveToggles() {
			return m_Toggles.Where(t => t.isOn);
		}

		public void SetAllTogglesOff(bool sendCallback = true) {
			bool oldAllowSwitchOff = allowSwitchOff;
			allowSwitchOff = true;
			foreach (Toggle toggle in m_Toggles.ToArray()) {
				if (sendCallback) {
					toggle.isOn = false;
				} else {
					toggle.SetIsOnWithoutNotify(false);
				}
			}
			allowSwitchOff = oldAllowSwitchOff;
		}
	}
}

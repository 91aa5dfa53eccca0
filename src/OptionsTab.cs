using System;

/// <summary>
/// What the options tabs share: storing an on/off dropdown's choice.
/// </summary>
public static class OptionsTab {
	/// <summary>
	/// Stores the entry's number (-1/0, or 0/1 for a setting that defaults off) in the global
	/// setting of that id, which saves at once, then runs the optional callback.
	/// </summary>
	public static void OnSelectOnOffSetting(string id, DropdownData data, Action optionalCallBack) {
		GlobalSave.instance.SetGenericSetting<int>(id, data.number);
		if (optionalCallBack != null) {
			optionalCallBack();
		}
	}
}

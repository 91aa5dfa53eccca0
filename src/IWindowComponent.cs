/// <summary>
/// One section of an ObjectWindow. UpdateValues runs on the model thread with the window's object;
/// the section shows itself only for an object it applies to. PostDismiss runs when the window
/// closes.
/// </summary>
public interface IWindowComponent {
	void UpdateValues(ObjectData cachedObject);
	void PostDismiss();
}

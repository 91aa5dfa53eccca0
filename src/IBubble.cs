/// <summary>
/// A widget BubblePositioner stacks over its object: lower height priorities sit lower.
/// </summary>
public interface IBubble {
	UIObject GetUIObject();
	ObjectData GetObjectData();
	int GetHeightPriority();
}

/// <summary>
/// Pivot names kept from an older API; each is the UIAnchor of the same position.
/// </summary>
public static class PivotPresets {
	public const UIAnchor TopCenter = UIAnchor.TopCenter;
	public const UIAnchor MiddleCenter = UIAnchor.MiddleCenter;
	public const UIAnchor MiddleLeft = UIAnchor.MiddleLeft;
}

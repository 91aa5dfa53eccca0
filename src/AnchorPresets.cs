/// <summary>
/// Anchor names kept from an older API; each is the UIAnchor of the same position.
/// </summary>
public static class AnchorPresets {
	public const UIAnchor StretchAll = UIAnchor.StretchAll;
	public const UIAnchor HorStretchTop = UIAnchor.HorStretchTop;
	public const UIAnchor TopStretch = UIAnchor.TopStretch;
	public const UIAnchor StretchTop = UIAnchor.HorStretchTop;
	public const UIAnchor BottomStretch = UIAnchor.BottomStretch;
	public const UIAnchor MiddleRight = UIAnchor.MiddleRight;
}

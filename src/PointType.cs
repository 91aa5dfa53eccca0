/// <summary>
/// The kinds of points. The names are also sprite, sticker and string ids (lower-cased).
/// </summary>
public enum PointType {
	Ecology,
	Science,
	Prestige,
	NegEcology,
	NegScience,
	NegPrestige,
	Fish
}

/// <summary>
/// The staff skill level a sticker asks for (StickerData.skillReq); its icon is "skill_" + level.
/// </summary>
public static class SkillReq {
	public const int None = 0;
}

/// <summary>
/// How a sound with several files picks one: single plays file; randomNoRepeat picks at random but
/// never the last one again; sequential steps through files in order.
/// </summary>
public enum CycleMode {
	single,
	randomNoRepeat,
	sequential
}

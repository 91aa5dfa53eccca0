/// <summary>
/// A moment in game time: the day (0 is the first, shown as day 1) and the tick within it.
/// </summary>
public class DayTick {
	public int dayNumber;
	public int timeTickNumber;

	public DayTick() { }

	public DayTick(int dayNumber, int timeTickNumber) {
		this.dayNumber = dayNumber;
		this.timeTickNumber = timeTickNumber;
	}

	/// <summary>
	/// Ticks since the start of the first day.
	/// </summary>
	public int ToTicks() {
		return dayNumber * DateAndTimeData.TicksInDay + timeTickNumber;
	}

	/// <summary>
	/// The day number as a day count, e.g. "3 days".
	/// </summary>
	public string ToDays() {
		return ToDays(dayNumber);
	}

	public static string ToDays(int days) {
		return SS.Get("justDays", days, SS.Get("days"));
	}

	public static bool operator <=(DayTick a, DayTick b) {
		return a.ToTicks() <= b.ToTicks();
	}

	public static bool operator >=(DayTick a, DayTick b) {
		return a.ToTicks() >= b.ToTicks();
	}
}

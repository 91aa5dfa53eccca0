/*
 * Holds a mood change with its reason and optional end tick; CheckEnded reports ended only when an
 * end tick exists and current has reached it.
 */
using UnityEngine;

public class MoodModifier {
    public int value;
    public string why;
    public DayTick timeoutTick;
    public MoodModifier() { }
    public MoodModifier(int value, string why) { this.value = value; this.why = why; }
    public MoodModifier(int value, string why, DayTick timeoutTick) { this.value = value; this.why = why; this.timeoutTick = timeoutTick; }
    public bool CheckEnded(DayTick current) {
        if (timeoutTick == null) return false;
        else return timeoutTick <= current;
    }
}

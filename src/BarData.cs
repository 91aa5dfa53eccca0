/*
 * Per-object bar data with a showFace flag that is not written to JSON. Create does nothing and
 * the tooltip is always empty.
 */
using Newtonsoft.Json;

public class BarData : ObjectDataChild {

	private BarSpec spec;
	[JsonIgnore]
	public bool showFace;

	public override void RegisterCallbacks() {
		o.RegisterDo(this, Events.Create, Create);
		spec = o.GetSpec().bar;
	}
	
	private void Create() {
	}

	public string GetTooltip() {
		return string.Empty;
	}

	public bool IsShowFace() {
		return showFace;
	}
}

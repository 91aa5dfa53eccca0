/// <summary>
/// Bar settings. Load replaces a defaultValue of zero with 55, so zero can never stay configured.
/// </summary>
public class BarSpec : AbstractObjectSpec {
	public int defaultValue;

	public override void Load(ObjectSpec spec) {
		if (defaultValue == 0)
			defaultValue = 55;
	}

	public override void CreateData(ObjectData o) { if (o.bar == null) o.bar = new BarData(); }
}

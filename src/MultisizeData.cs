/// <summary>
/// Holds no state and registers no callbacks.
/// </summary>
public class MultisizeData : ObjectDataChild {
	public MultisizeData ()
	{
	}

	public override void RegisterCallbacks(){
	}


}

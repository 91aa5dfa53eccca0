/*
 * Holds the serialized tags returned by TaskfinderData.GetTags, and gives objects a TaskfinderData
 * if they lack one.
 */
using Newtonsoft.Json;

/**
 * The taskfinder spec
 */
public class TaskfinderSpec : AbstractObjectSpec
{
	public string[] tags;

	public override void Load(ObjectSpec spec) {
	}

	public override void CreateData (ObjectData o)
	{
		if (o.taskfinder == null) {
			o.taskfinder = new TaskfinderData ();
		}
	}
}

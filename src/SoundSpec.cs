/// <summary>
/// The sounds of an object, each an id of the sound data; a null id plays nothing. A distance of
/// 0 keeps the default hearing range of the object's audio source.
/// </summary>
public class SoundSpec : AbstractObjectSpec {
	public string placeSound;
	public string moveSound;
	public string turnLeftSound;
	public string turnRightSound;
	public string createSound;
	public string finishSound;

	public float minDistance;
	public float maxDistance;

	public override void CreateData(ObjectData o) { if(o.sound == null) o.sound = new SoundSpecData(); }

	/// <summary>
	/// Maps the name sent with Events.PlaySound, such as "create", to this spec's sound id.
	/// </summary>
	internal string GetSoundId(string name) {
		switch (name) {
			case "place": return placeSound;
			case "move": return moveSound;
			case "turnLeft": return turnLeftSound;
			case "turnRight": return turnRightSound;
			case "create": return createSound;
			case "finish": return finishSound;
		}
		return null;
	}
}

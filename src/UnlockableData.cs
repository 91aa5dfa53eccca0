/*
 * Per-object unlockable data; it registers no callbacks and holds no state.
 */
using Newtonsoft.Json;
using UnityEngine;

public class UnlockableData : ObjectDataChild
{
	public override void RegisterCallbacks() {
	}
}

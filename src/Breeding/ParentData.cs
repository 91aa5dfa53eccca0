/*
 * Records one breeding parent by uid, with an optional stored name, spec id, pattern and hue, plus
 * the uids of its own two parents, and fills in missing details from the live model. Lineage is
 * walked through the breeding manager, which maps each parent uid back to another ParentData.
 */
using Newtonsoft.Json;
namespace Breeding
{
	public class ParentData
	{
		public int uid;    // The parent that we actually bred with
		public string name;
		public string specId;
		public int parentA;
		public int parentB;
		public int pattern;
		public int hue;
		private Model model;

		// For Json deserialization
		public ParentData() { }

		public ParentData(ObjectData o)
		{
			this.model = o.model;
			this.uid = o.uid;
		}

		[JsonIgnore]
		public string autoName { get { return name != null ? name : model.GetObjectByUID(uid).name; } }
		[JsonIgnore]
		public string autoSpec { get { return specId != null ? specId : model.GetObjectByUID(uid) is var o && o != null ? o.GetCountsAsSpec().GetModifiedId() : null; } }
		[JsonIgnore]
		public ObjectData autoObject { get { return model.GetObjectByUID(uid); } }

		/// <summary>
		/// Must be called after JSON deserialization, because the parameterless constructor leaves
		/// model null and every auto property and parent lookup reads it.
		/// </summary>
		internal void Init(Model m)
		{
			model = m;
		}

		internal void CopyParentsFrom(ParentData fromPD)
		{
			this.parentA = fromPD.parentA;
			this.parentB = fromPD.parentB;
		}

		internal ParentData GetParentA()
		{
			// A parent uid of 0 means no parent is recorded.
			return parentA == 0 ? null : GetParent(parentA);
		}

		internal ParentData GetParentB()
		{
			return parentB == 0 ? null : GetParent(parentB);
		}

		internal string GetParentNameA()
		{
			return parentA == 0 ? null : GetParent(parentA).autoName;
		}

		internal string GetParentNameB()
		{
			return parentB == 0 ? null : GetParent(parentB).autoName;
		}

		private ParentData GetParent(int uid)
		{
			var pd = model.playerData.autoBreedingManager.GetParentData(uid);
			if (pd != null)
			{
				return pd;
			}
			return null;
		}
	}
}

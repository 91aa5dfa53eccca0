/*
 * Lays out a grid of toggles that let a staff member be allowed or blocked from items or from role
 * skill levels. SetupForStaff builds a sorted list of pooled Data entries, either items from
 * unlocked dispensers or skill levels for a role. If the staff is unchanged and the list matches
 * the previous one, it discards the new list. Otherwise it returns the old entries to their pools
 * and, on the render thread, replaces the toggles with pooled ones. Unused toggles are parked
 * under a hidden canvas child shared by every grid.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;


public class TaskFilterGrid : GridLayoutWrapper
{
	/// <summary>
	/// Pooled description of one toggle. Equality compares spec, icon, allowed state and role but
	/// not order; the hash leaves out role.
	/// </summary>
	public class Data : System.IEquatable<object>
	{
		public ObjectSpec itemSpec;
		public string difficultyIcon;
		public int order;
		public bool allowed;
		public string role;

		public static Data Get(ObjectSpec spec, bool allowed)
		{
			Data data = GenericPool<Data>.GetInstance();
			data.itemSpec = spec;
			// Sort key is itemValue times 10, truncated, plus 2000 for tools and 10000 for
			// refills, so items group by kind and then by value. E.g. a tool worth 3.5 gets 35 +
			// 2000 = 2035.
			data.order = (int)(spec.item.itemValue * 10);
			if (data.itemSpec.HasTag("tool")) data.order += 2000;
			if (data.itemSpec.HasTag("refill")) data.order += 10000;
			data.allowed = allowed;
			data.difficultyIcon = null;
			data.role = null;
			return data;
		}

		public static Data Get(string difficultyIcon, int order, bool allowed, string role)
		{
			Data data = GenericPool<Data>.GetInstance();
			data.difficultyIcon = difficultyIcon;
			// Offset by 20000 so skill entries sort after every item; "skill_0", with order 0,
			// sorts first among them.
			data.order = 20000 + order;
			data.allowed = allowed;
			data.role = role;
			data.itemSpec = null;
			return data;
		}

		internal void Return()
		{
			// Fields are cleared before pooling so a pooled entry holds no spec or strings from
			// its last use.
			itemSpec = null;
			difficultyIcon = null;
			order = 0; 
			allowed = false;
			role = null;
			GenericPool<Data>.Return(this);
		}

		public override bool Equals(object other)
		{
			Data data = other as Data;
			if (data == null) return false;
			return itemSpec == data.itemSpec && difficultyIcon == data.difficultyIcon && allowed == data.allowed && role == data.role;
		}

		public override int GetHashCode()
		{
			return (itemSpec == null ? 0 : itemSpec.id.GetHashCode()) + (difficultyIcon == null ? 0 : difficultyIcon.GetHashCode()*3739) + (allowed ? 1 : 0);
		}

		public static bool operator ==(Data one, Data two) {
            // The casts to object stop the null checks from calling this operator again.
            if ((object)one == null || (object)two == null) {
                return object.Equals(one, two);
            }

            return one.Equals(two);
        }

        public static bool operator !=(Data one, Data two) {
            return !(one == two);
        }
	}

	/// <summary>
	/// Static, so every grid shares one toggle pool and one parking parent.
	/// </summary>
	static ObjectPool<TaskFilterToggle> objectPool;
	static RectTransform objectPoolParent;

	ObjectData lastStaffData;
	List<Data> cachedData;


	public override void CreateUI()
	{
		base.CreateUI();
		SetupGlobalObjectButtonPool();
		Spacing(0, 0).Anchor(UIAnchor.TopLeft, false);
	}

	public override void Style()
	{
		OpenStyle(StyleSheet.ObjectGridBackground);
		base.Style();
		CloseStyle();
	}

	static void SetupGlobalObjectButtonPool()
	{
		if (objectPool == null)
		{
			objectPool = new ObjectPool<TaskFilterToggle>(CreateObject);
		}

		if (objectPoolParent == null)
		{
			// The parent sits under the UI canvas and is inactive, so toggles parked there are
			// hidden.
			GameObject poolParentGameObject = new GameObject();
			objectPoolParent = poolParentGameObject.AddComponent<RectTransform>();

			objectPoolParent.SetParent(UIKit.uiCanvas.transform);
			objectPoolParent.localScale = Vector3.one;
			objectPoolParent.localPosition = Vector3.zero;
			poolParentGameObject.layer = LayerMask.NameToLayer("UI");
			poolParentGameObject.SetActive(false);
			poolParentGameObject.name = "UnusedTaskFilterToggles";
		}

	}

	static TaskFilterToggle CreateObject()
	{
		// The style scopes wrap creation so pooled toggles get the grid-button styling; both are
		// closed afterwards.
		UIKit.OpenStyle(StyleSheet.GameUI);
		UIKit.OpenStyle(StyleSheet.ContentsGridButtons);

		TaskFilterToggle tft = UIKit.CreateUI<TaskFilterToggle>(objectPoolParent);

		tft.Finish();

		UIKit.CloseStyle();
		UIKit.CloseStyle();

		return tft;
	}

	List<TaskFilterToggle> toggles = new List<TaskFilterToggle>();

	public TaskFilterGrid SetupForStaff(ObjectData staffObject, string role = null)
	{
		List<Data> filterList = role == null ? GenerateFilterList(staffObject) : GenerateFilterListSkills(staffObject, role);

		// With the same staff and an element-by-element equal list (via Data.Equals), the new
		// entries go back to their pools and the existing toggles stay untouched.
		if (lastStaffData == staffObject && cachedData != null)
		{
			if (cachedData.SequenceEqual(filterList))
			{
				foreach (Data data in filterList)
				{
					data.Return();
				}
				filterList.ReturnToListPool();
				return this;
			}
		}
		

		lastStaffData = staffObject;

		// cachedData owns the entries currently shown, so they are returned before the new list
		// takes their place.
		if (cachedData != null)
		{
			foreach (Data data in cachedData)
			{
				data.Return();
			}
			cachedData.ReturnToListPool();
		}
		cachedData = filterList;

		// Toggle swapping happens on the render thread, so AtLeastOne reflects the new list only
		// after this runs.
		RenderThread.Do(()=>
		{
			ReturnTogglesToPool();

			
			foreach (Data data in filterList)
			{
				TaskFilterToggle toggle = objectPool.GetInstance();
				toggle.Setup(data, staffObject);
				toggle.rectTransform.SetParent(rectTransform);
				toggle.rectTransform.localPosition = Vector3.zero;
				toggles.Add(toggle);
			}
			
		});

		return this;
	}

	private List<Data> GenerateFilterList(ObjectData staffObject)
	{
		// The hash set removes item IDs that several unlocked dispensers share.
		HashSet<string> itemHash = HashSetPool<string>.GetHashSet();
		IEnumerable<ObjectSpec> dispensers = SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("taskItemDispenser");
		foreach (ObjectSpec spec in dispensers)
		{
			if (ModelThread.model.playerData.unlockableManager.IsUnlocked(spec))
			{
				if (spec.itemBox.items != null)
				{
					foreach (string itemID in spec.itemBox.items)
					{
						itemHash.Add(itemID);
					}
				}
			}
		}

		List<Data> returnList = ListPool<Data>.GetList();

		foreach (string itemID in itemHash)
		{
			returnList.Add(Data.Get(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[itemID], staffObject.staff.IsItemAllowed(itemID)));
		}
		
		itemHash.ReturnToHashSetPool();

		returnList.Sort((d0, d1) =>
			{
				return d0.order.CompareTo(d1.order);
			});

		return returnList;
	}

	private List<Data> GenerateFilterListSkills(ObjectData staffObject, string role)
	{
		List<Data> returnList = ListPool<Data>.GetList();

		AddSkillIcon(staffObject, returnList, "skill_1", 1, role);
		AddSkillIcon(staffObject, returnList, "skill_2", 2, role);
		AddSkillIcon(staffObject, returnList, "skill_3", 3, role);

		// "skill_0" is added only when at least one of skill_1 to skill_3 was found for the role.
		if (returnList.Count > 0)
		{
			returnList.Add(Data.Get("skill_0", 0, staffObject.staff.IsAllowedToDoSkillNumber(role, 0), role));	
		}
		
		returnList.Sort((d0, d1) =>
			{
				return d0.order.CompareTo(d1.order);
			});

		return returnList;
	}

	static void AddSkillIcon(ObjectData staffObject, List<Data> list, string iconName, int order, string role)
	{
		// The tag combines the role and the icon name through the "{0}_{1}" pattern.
		string roleSkill = "{0}_{1}".Insert(role, iconName);
		// Scans model objects for the first one tagged with the role skill or answering true to
		// HasRoleSkillLevel; without such an object no icon is added.
		ObjectData check  = ModelThread.model.CycleObjects().Where(o => o.GetSpec().HasTag(roleSkill) || o.Get<string, bool>(Events.HasRoleSkillLevel, roleSkill)).FirstOrDefault();
		if (check != null)
		{
			list.Add(Data.Get(iconName, order, staffObject.staff.IsAllowedToDoSkillNumber(roleSkill), role));
		}
	}

	void ReturnTogglesToPool()
	{
		foreach (TaskFilterToggle toggle in toggles)
		{
			objectPool.ReturnToPool(toggle);
			// Passing false keeps the toggle's local layout values rather than its world position
			// when it is reparented.
			toggle.GetRectTransform().SetParent(objectPoolParent.transform, false);
		}

		toggles.Clear();
	}

	public bool AtLeastOne()
	{
		return toggles.Count > 0;
	}
}

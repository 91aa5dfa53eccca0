/*
 * Fills a grid with one toggle per accessory the player has unlocked through dispenser objects,
 * and marks those the given staff member has assigned. SetupForStaff builds a sorted list of Data
 * entries with no duplicates. If that list matches the previous call for the same staff object, it
 * stops there; otherwise it hands the shown toggles back to a pool and draws a fresh set. Toggles
 * come from a static pool shared by every grid and sit under a hidden static parent while unused.
 * CreateUI must run before SetupForStaff, because it creates the toggle group and the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AccessoryGrid : GridLayoutWrapper
{    
    /// <summary>
    /// Toggles currently parented under this grid; ReturnTogglesToPool empties it before each
    /// rebuild.
    /// </summary>
    private readonly List<AccessoryToggle> toggles = new List<AccessoryToggle>();

    /// <summary>
    /// Static, so all grids share one pool and one hidden parent; SetupGlobalObjectButtonPool
    /// creates each on first use only.
    /// </summary>
    private static ObjectPool<AccessoryToggle> objectPool;
    private static RectTransform objectPoolParent;

    private ToggleGroup toggleGroup;

    public override void CreateUI()
    {
        base.CreateUI();
        
        toggleGroup = gameObject.AddComponent<ToggleGroup>();
        // Allowing switch-off lets every toggle be off at once, which is what a staff member with
        // no assigned accessory shows.
        toggleGroup.allowSwitchOff = true;

        SetupGlobalObjectButtonPool();
        
        Spacing(0,0).Anchor(UIAnchor.FullStretch);
    }
    
    public override void Style()
    {
        OpenStyle(StyleSheet.ObjectGridBackground);
        base.Style();
        CloseStyle();
    }
    
    private static void SetupGlobalObjectButtonPool()
    {
        if (objectPool == null)
        {
            objectPool = new ObjectPool<AccessoryToggle>(CreateObject);
        }

        if (objectPoolParent == null)
        {
            GameObject poolParent = new GameObject();
            objectPoolParent = poolParent.AddComponent<RectTransform>();
            objectPoolParent.SetParent(UIKit.uiCanvas.transform);
            objectPoolParent.localScale = Vector3.one;
            objectPoolParent.localPosition = Vector3.zero;
            poolParent.layer = LayerMask.NameToLayer("UI");
            // The parent is inactive, so pooled toggles parented here stay hidden.
            poolParent.SetActive(false);
            poolParent.name = "UnusedAccessoryToggles";
        }
    }
    
    private static AccessoryToggle CreateObject()
    {
        UIKit.OpenStyle(StyleSheet.GameUI);
        UIKit.OpenStyle(StyleSheet.ContentsGridButtons);
        AccessoryToggle g = UIKit.CreateUI<AccessoryToggle>(objectPoolParent);
        g.Finish();
        UIKit.CloseStyle();
        UIKit.CloseStyle();
        return g;
    } 

    public AccessoryGrid SetupForStaff(ObjectData staffObject)
    {
        List<Data> filterList = GenerateAccessoryList(staffObject);

        // Returns early when the staff object is the same and the new list equals the cached one
        // item by item. Data.Equals compares item spec and assigned flag, and both lists are in
        // sorted order.
        if (lastStaffData == staffObject 
            && cachedData != null 
            && cachedData.SequenceEqual(filterList))
        {
            return this;
        }
        
        lastStaffData = staffObject;
        cachedData = filterList;

        RenderThread.Do(() =>
        {
            // Old toggles go back to the pool before new ones are drawn, so the same toggles can
            // be reused in this rebuild.
            ReturnTogglesToPool();
           
            foreach (Data d in filterList)
            {
                AccessoryToggle toggle = objectPool.GetInstance();
                toggle.Setup(d, staffObject);
                toggle.SetToggleGroup(toggleGroup);
                toggle.rectTransform.SetParent(rectTransform);
                
                toggle.rectTransform.localPosition = Vector3.zero;

                toggles.Add(toggle);
            }
        });
        

        return this;
    }

    private ObjectData lastStaffData;
    private List<Data> cachedData;

    private List<Data> GenerateAccessoryList(ObjectData staffObject)
    {
        var items = SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("accessoryDispenser");

        // A set, so an item listed by several unlocked dispensers gives one entry, since Data
        // equality is by item spec and assigned flag.
        HashSet<Data> filterList = new HashSet<Data>();

        foreach (ObjectSpec i in items)
        {
            if (ModelThread.model.playerData.unlockableManager.IsUnlocked(i))
            {
                if (i.itemBox.items == null)
                {
                    continue;
                }
                foreach (string j in i.itemBox.items)
                {
                    filterList.Add(new Data(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[j],
                        staffObject.staff.IsAssignedAccessory(j)));
                }
            }
        }

        // Sorted ascending by order; entries with equal order keep the set's enumeration order
        // because OrderBy is stable.
        return filterList.OrderBy(d => d.order).ToList();
    }
    
    public class Data : IEquatable<object>
    {
        public ObjectSpec itemSpec;
        public int order;
        public bool assigned;

        public Data(ObjectSpec spec, bool assigned)
        {
            itemSpec = spec;
            // Scales the item value by ten and truncates: itemValue 2.57 gives 25, so values that
            // differ only past the first decimal share an order.
            order = (int)(spec.item.itemValue * 10f);
            this.assigned = assigned;
        }

        public override bool Equals(object other)
        {
            if (!(other is Data other2))
            {
                return false;
            }

            return itemSpec == other2.itemSpec && assigned == other2.assigned;
        }

        public override int GetHashCode()
        {
            return (itemSpec == null ? 0 : itemSpec.id.GetHashCode()) + (assigned ? 1 : 0);
        }

        public static bool operator !=(Data one, Data two)
        {
            return !(one == two);
        }

        public static bool operator ==(Data one, Data two)
        {
            // Casts to object so the null test does not re-enter this operator; the static
            // object.Equals then returns true only when both are null.
            if ((object)one == null || (object)two == null)
            {
                return Equals(one, two);
            }

            return one.Equals(two);
        }
    }

    private void ReturnTogglesToPool()
    {
        foreach (AccessoryToggle toggle in toggles)
        {
            objectPool.ReturnToPool(toggle);
            // Reparented with worldPositionStays false, so the toggle keeps its local layout
            // values under the hidden parent.
            toggle.GetRectTransform().SetParent(objectPoolParent.transform, false);
        }
        
        toggles.Clear();
    }
}

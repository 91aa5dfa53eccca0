/*
 * Keeps the pool of staff candidates the player can hire, in one of two modes chosen by
 * randomisedStaff. In the legacy mode, Init creates the first candidates once. Update then
 * releases one staff id from staffOrder whenever prestige or elapsed ticks pass thresholds, and
 * UpdateNextStaffAtPrestigeAndTick raises those thresholds after each release. In randomised mode,
 * SetRandomisedStaff seeds the pool, and Update adds candidates and drops the oldest when the
 * day's tick number is 100. availableStaffUIDs and availableStaff are changed together at the same
 * position, and additions refresh the hire window when a game UI exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System.Linq;

public partial class AvailableStaffManager
{
    /// <summary>
    /// Holds the candidates as object UIDs; availableStaff is rebuilt from it in Init, and each add
    /// or remove updates both lists at the same position.
    /// </summary>
    public List<int> availableStaffUIDs = new List<int>();
    [JsonIgnore]
    public List<ObjectData> availableStaff = new List<ObjectData>();
    public bool doneFirstTimeSetup = false;
    public int generateStaff = 0;
    public string[] generateSpecificStaff;
    /// <summary>
    /// Staff ids of the form "staff" followed by an integer index, released front first in the
    /// legacy mode.
    /// </summary>
    public Queue<string> staffOrder;
    public int startingStaff;

    public bool randomisedStaff = false;
    /// <summary>
    /// Shuffled indices of existing guestName strings, rebuilt by RefillNameListIfEmpty once it is
    /// empty.
    /// </summary>
    public Queue<int> randomisedStaffNameNumbers;
    public int randomStaffSetNumber;
    public int designedStaffCounter;
    /// <summary>
    /// Shuffled designed staff ids, built once while null; ids of dropped candidates go back on its
    /// end.
    /// </summary>
    public Queue<string> designedStaffOrder;

    private Model model;
    private int nextStaffAtPrestige;
    /// <summary>
    /// Thresholds for the next legacy release, recomputed from the current staff count in Init and
    /// after each release.
    /// </summary>
    private int nextStaffAtTickNumber;

    /// <summary>
    /// Skills passed, in list order, to the first nine candidates SetRandomisedStaff creates; later
    /// candidates get no forced skill.
    /// </summary>
    private static List<string> ForcedSkills = new List<string>() { "feeding", "fixing", "cleaning", "feeding", "giftShop", "fixing", "feeding", "cleaning", "talking" };

    public void SetModel(Model model)
    {
        this.model = model;
    }

    public void Init(Model model)
    {
        this.model = model;
        // Contains skips a UID that is already resolved, so calling Init again does not duplicate
        // candidates.
        foreach(int uid in availableStaffUIDs)
        {
            var o = model.GetObjectByUID(uid);
            if (!availableStaff.Contains(o))
            {
                availableStaff.Add(o);
            }
        }

        if (randomisedStaff)
        {
            GenerateDesignedStaffOrder();
        }
        else
        {
            // Runs once per save, because the flag is set right after the initial candidates are
            // made.
            if (!doneFirstTimeSetup)
            {
                GenerateStaff(generateStaff, generateSpecificStaff);
                doneFirstTimeSetup = true;
            }

            SetupForLegacySandbox();
        }

        
    }



    public void Update()
    {
        if (randomisedStaff)
        {
            RandomisedStaffUpdate();
        }
        else
        {
            LegacySandboxUpdate();
        }
    }

    /// <summary>
    /// Specific ids are created first, then n plain candidates with no id.
    /// </summary>
    private void GenerateStaff(int n, string[] generateSpecificStaff)
    {
        if (generateSpecificStaff != null)
        {
            GenerateSpecificStaffs(generateSpecificStaff);
        }

        for (int i = 0; i < n; i++)
        {
            ObjectData staff = model.CreateObjectDataOnly("aquarist");
            staff.staff.ManualCreate(null);
            availableStaffUIDs.Add(staff.uid);
            availableStaff.Add(staff);
        }
    }

    public List<ObjectData> GetAvailableStaff()
    {
        return availableStaff;
    }

    /// <summary>
    /// The candidate leaves both lists before the staff manager takes it, so it stops being offered
    /// for hire once it is added as staff.
    /// </summary>
    public void HireStaff(ObjectData o)
    {
        SetStaffUnavailable(o);
        model.playerData.staffManager.AddStaff(o);
    }

    private void SetStaffUnavailable(ObjectData o)
    {
        availableStaff.Remove(o);
        availableStaffUIDs.Remove(o.uid);
    }

    internal void GenerateSpecificStaff(string newStaff)
    {
        ObjectData staff = model.CreateObjectDataOnly("aquarist");
        staff.staff.ManualCreate(newStaff);
        availableStaffUIDs.Add(staff.uid);
        availableStaff.Add(staff);
    }

    internal void GenerateSpecificStaffs(string[] newStaff)
    {
        for(int i =0; i < newStaff.Length; i++)
        {
            GenerateSpecificStaff(newStaff[i]);
        }

        if (SingletonPrefab<Backbone>.instance.gameUI != null) SingletonPrefab<Backbone>.instance.gameUI.windowManager.staffWindow.hire.RefreshFromModel();
    }

    /// <summary>
    /// Appends without a duplicate check, so the candidate goes to the end and counts as the newest
    /// for RemovedOldestStaff.
    /// </summary>
    internal void MakeStaffAvailableAgain(ObjectData o)
    {
        availableStaffUIDs.Add(o.uid);
        availableStaff.Add(o);
    }

    void SetupForLegacySandbox()
    {
        if(staffOrder != null && staffOrder.Count > 0)
        {
            UpdateNextStaffAtPrestigeAndTick();
        }

        if (model.playerData.scenario.campaign == "sandbox")
        {
            TopUpStaffForSandbox();
        }
    }

    internal void TopUpStaffForSandbox()
    {
        try
        {
            List<ObjectData> currStaff = model.GetObjectsByHasSpec("staff");
            // Tops up only when current staff plus queued ids fall below StaffDesign.MaxStaff.
            // Staff ids must be "staff" plus an integer, and a parse failure is caught and logged
            // below.
            if(currStaff.Count + (staffOrder == null ? 0 : staffOrder.Count) < StaffDesign.MaxStaff)
            {
                List<int> needSet = new List<int>();
                // Example: with MaxStaff 5, staff0 and staff2 hired and staff3 queued, the loops
                // below leave {1, 4}, which are queued as staff1 and staff4 in random order.
                for(int i = 0; i < StaffDesign.MaxStaff; i++)
                {
                    needSet.Add(i);
                }

                foreach(var o in currStaff)
                {
                    needSet.Remove(int.Parse(o.staff.staffId.Substring("staff".Length)));
                }

                // currStaff goes back to the list pool here and must not be read after this line.
                currStaff.ReturnToListPool();

                if(staffOrder != null)
                {
                    foreach (string staffId in staffOrder)
                    {
                        needSet.Remove(int.Parse(staffId.Substring("staff".Length)));
                    }
                }                
                

                while(needSet.Count > 0)
                {
                    int ran = model.RandomRange(0, needSet.Count);
                    model.staffManager.staffOrder.Enqueue("staff" + needSet[ran]);
                    needSet.RemoveAt(ran);
                }

                
            }
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception("Error: trying to top up staff order for sandbox since adding more staff.", e));
        }

    }

    private void AddStaffFromStaffOrder()
    {
        if(staffOrder != null && staffOrder.Count > 0)
        {
            GenerateSpecificStaff(staffOrder.Dequeue());
            // Thresholds are recomputed only while ids remain to be released.
            if (staffOrder != null && staffOrder.Count > 0)
            {
                UpdateNextStaffAtPrestigeAndTick();
            }

            if (SingletonPrefab<Backbone>.instance.gameUI != null) SingletonPrefab<Backbone>.instance.gameUI.windowManager.staffWindow.hire.RefreshFromModel();
        }
    }

    private void LegacySandboxUpdate()
    {
        if(staffOrder != null && staffOrder.Count > 0)
        {
            // Either condition is enough. At most one id is released per call, so a backlog drains
            // over several updates.
            if(model.playerData.resources.GetCurrentPrestigeRating() >= nextStaffAtPrestige || model.dateAndTimeData.dayTick.ToTicks() >= nextStaffAtTickNumber)
            {
                AddStaffFromStaffOrder();
            }
        }
    }

    private void UpdateNextStaffAtPrestigeAndTick()
    {
        int currStaff = model.CountObjectsBySpecId("aquarist");
        // With no room to grow, the queue is emptied and the thresholds are left as they were;
        // this also keeps the divisor below from being zero.
        if(startingStaff == StaffDesign.MaxStaff)
        {
            staffOrder.Clear();
            return;
        }

        // Maps the staff gained since the start onto 0..MaxStaff. For example, startingStaff 2,
        // MaxStaff 10 and 6 aquarists give (4/8)*10 = 5, so the thresholds become round(36*3) =
        // 108 prestige and round(36*800) = 28800 ticks. At the starting count they are 3 and 800.
        float tempDecimalStaff = ((currStaff - (float)startingStaff) / (StaffDesign.MaxStaff - (float) startingStaff)) * StaffDesign.MaxStaff;

        // I use tempDecimalStaff to make a curve that growths gets faster the more staff we have.

        nextStaffAtPrestige = Mathf.RoundToInt(Mathf.Pow(1 + tempDecimalStaff, 2)*3);
        nextStaffAtTickNumber = Mathf.RoundToInt(Mathf.Pow(1 + tempDecimalStaff, 2) * 800);
    }

    internal void SetRandomisedStaff()
    {
        randomisedStaff = true;
        RefillNameListIfEmpty();
        GenerateDesignedStaffOrder();

        // RefillNameListIfEmpty runs first, so any +100 it applies is overwritten here by a
        // multiple of 100.
        randomStaffSetNumber = model.RandomRange(0, 1000) * 100;

        
        
        // Example: rank 0 and a frequency of 3 give 6, and minAvailableStaff is used instead if it
        // is larger.
        int num = Mathf.Max(Parameters.values.minAvailableStaff, (model.playerData.resources.rankNumber + 1) * Parameters.values.staffGenerationFrequency * 2);

        for (int i = 0; i < num ; i++)
        {
            if (i < ForcedSkills.Count)
                AddRandomisedStaff(ForcedSkills[i]);
            else
                AddRandomisedStaff();
        }
            
    }

    private void RandomisedStaffUpdate()
    {
        if(model.dateAndTimeData.dayTick.timeTickNumber == 100)
        {
            // Fills the pool up to four and then adds one more, so at least five candidates remain
            // after this step; for example, 2 become 5 and 7 become 8.
            while(availableStaffUIDs.Count < 4)
            {
                AddRandomisedStaff();
            }

            AddRandomisedStaff();

            // remove old staff
            if(model.dateAndTimeData.dayTick.dayNumber >= 5 && availableStaffUIDs.Count > Parameters.values.roughMaxAvailableStaff)
            {
                // Three independent coin flips, so each time zero to three of the oldest
                // candidates go, and only from day 5 while the pool exceeds
                // roughMaxAvailableStaff.
                for(int i = 0; i < 3;i++)
                { 
                    if(model.RandomRange(0,2) == 1)
                    {
                        RemovedOldestStaff();
                    }
                }
            }

            if (SingletonPrefab<Backbone>.instance.gameUI != null) SingletonPrefab<Backbone>.instance.gameUI.windowManager.staffWindow.hire.RefreshFromModel();

        }
    }

    private void RemovedOldestStaff()
    {
        // Index 0 is the oldest because candidates are appended. The designed id returns to
        // designedStaffOrder so it can come up again, and the object is removed from the model.
        // This needs a non-empty list.
        ObjectData staff = availableStaff[0];
        if (staff.staff.staffId != null)
        {
            designedStaffOrder.Enqueue(staff.staff.staffId);
        }
        
        model.RemoveObject(availableStaff[0]);
        availableStaffUIDs.RemoveAt(0);
        availableStaff.RemoveAt(0);
    }

    private void RefillNameListIfEmpty()
    {
        if (randomisedStaffNameNumbers == null || randomisedStaffNameNumbers.Count == 0)
        {
            // Each refill moves randomStaffSetNumber up by 100.
            randomStaffSetNumber += 100;
            List<int> list = new List<int>();
            int i = 0;
            // Counts guestName strings from index 0 up to the first missing one, so a gap ends the
            // list.
            while(SS.Exists("guestName" + i))
            {
                list.Add(i);
                i++;
            }

            Utility.KnuthShuffle(list, model.RandomRange);

            randomisedStaffNameNumbers = new Queue<int>(list);
        }        
    }

    private void GenerateDesignedStaffOrder()
    {
        // Built only while null; an existing queue is kept, and after that it grows only through
        // RemovedOldestStaff.
        if (designedStaffOrder == null)
        {
            var list = new List<string>();

            foreach(var o in SingletonPrefab<Backbone>.instance.store.staffList)
            {
                list.Add(o.id);
            }


            Utility.KnuthShuffle(list, model.RandomRange);

            designedStaffOrder = new Queue<string>(list);
        }
    }
}

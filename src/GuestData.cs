/*
 * Holds one guest's appearance, needs and memory, and drives its behaviour from game events. On
 * each update while the guest is in the world and not hosted, Update drains the needs (moodlets)
 * in MoodletList order. The first need to reach zero becomes currentMoodlet, and once it passes
 * its issue threshold it triggers HeadToExit. Attractions reach the guest through IsAttractable,
 * CalledToAttraction and ViewedPointGenerator, whose net prestige feeds UpdateFun. Thoughts from
 * litter, prices, equipment, paint and tidiness all pass through AddThought, which records them in
 * the player's prestige list and also shifts fun.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text;
using UnityEngine;

public class GuestData : ObjectDataChild {

    /// <summary>
    /// Maps each moodlet from None to bladder to its name, and moodletByName below is the reverse
    /// map. NONE has no entry in either.
    /// </summary>
    public static Dictionary<GuestData.Moodlet, string> nameByMoodlet = new Dictionary<GuestData.Moodlet, string>(default(GuestData.MoodletComparer))
    {
        {
            GuestData.Moodlet.None,
            "None"
        },
        {
            GuestData.Moodlet.fun,
            "fun"
        },
        {
            GuestData.Moodlet.energy,
            "energy"
        },
        {
            GuestData.Moodlet.thirst,
            "thirst"
        },
        {
            GuestData.Moodlet.hunger,
            "hunger"
        },
        {
            GuestData.Moodlet.bladder,
            "bladder"
        }
    };


    public static Dictionary<string, GuestData.Moodlet> moodletByName = new Dictionary<string, GuestData.Moodlet>()
    {
        {
            "None",
            GuestData.Moodlet.None
        },
        {
            "fun",
            GuestData.Moodlet.fun
        },
        {
            "energy",
            GuestData.Moodlet.energy
        },
        {
            "thirst",
            GuestData.Moodlet.thirst
        },
        {
            "hunger",
            GuestData.Moodlet.hunger
        },
        {
            "bladder",
            GuestData.Moodlet.bladder
        }
    };


    /// <summary>
    /// Value at or below which Update sends a free guest whose current need is this one toward the
    /// exit. Fun triggers as soon as it reaches 0; the other needs trigger only 1500 below zero.
    /// None has no entry.
    /// </summary>
    public static Dictionary<GuestData.Moodlet, int> MoodletIssueThreshold = new Dictionary<GuestData.Moodlet, int>(default(GuestData.MoodletComparer))
    {
        {
            GuestData.Moodlet.fun,
            0
        },
        {
            GuestData.Moodlet.energy,
            -1500
        },
        {
            GuestData.Moodlet.thirst,
            -1500
        },
        {
            GuestData.Moodlet.bladder,
            -1500
        },
        {
            GuestData.Moodlet.hunger,
            -1500
        }
    };


    /// <summary>
    /// Refill amounts for ResetMoodlet, scaled and rounded. Energy with multiplier 0.5 becomes
    /// Mathf.RoundToInt(4000) = 4000.
    /// </summary>
    public static Dictionary<GuestData.Moodlet, int> MoodletResetValue = new Dictionary<GuestData.Moodlet, int>(default(GuestData.MoodletComparer))
    {
        {
            GuestData.Moodlet.fun,
            3000
        },
        {
            GuestData.Moodlet.energy,
            8000
        },
        {
            GuestData.Moodlet.thirst,
            12000
        },
        {
            GuestData.Moodlet.bladder,
            16000
        },
        {
            GuestData.Moodlet.hunger,
            14000
        }
    };


    /// <summary>
    /// Order in which Update drains the needs. Only the current need, or any need while none is
    /// current, may drain. So an earlier entry that hits zero stops later ones in that same pass.
    /// </summary>
    private static GuestData.Moodlet[] MoodletList = new GuestData.Moodlet[5]
    {
        GuestData.Moodlet.fun,
        GuestData.Moodlet.energy,
        GuestData.Moodlet.thirst,
        GuestData.Moodlet.bladder,
        GuestData.Moodlet.hunger
    };


    public static int LowerFunThreshold = -1000;

    /// <summary>
    /// Upper bound on how many thoughts GetRecentThoughts returns.
    /// </summary>
    private static int MaxThoughts = 5;

    /// <summary>
    /// Remainder by 2 of the last-name number for the spec's first tag. It is set both on scenario
    /// creation and in Create.
    /// </summary>
    public int gender;

    /// <summary>
    /// Appearance picks are rolled once in Create and handed to the mesh selector by
    /// EditVisualObject. The Tex fields choose textures for the matching mesh slots.
    /// </summary>
    public int skin;

    public int hair;

    public int head;

    public int upper;

    public int lower;

    public int glasses;

    public int hat;

    public int hairTex;

    public int upperTex;

    public int lowerTex;

    public int glassesTex;

    public int hatTex;

    /// <summary>
    /// Grows by game speed each update. Reaching the tidy-thought count earns a +1 thought and
    /// resets it, while each litter encounter takes 4000 off.
    /// </summary>
    public int tidyCounter = 0;

    /// <summary>
    /// Set when a voluntary exit path is found. While it is true the guest stays attractable and
    /// idle-only needs keep draining. It is cleared by taking an attraction path, by a forced exit,
    /// or by leaving the game world.
    /// </summary>
    public bool goingToExit = false;

    /// <summary>
    /// Game-speed units left during which Update leaves every need untouched; set by SetViewing.
    /// </summary>
    public int moodDelay = 0;

    /// <summary>
    /// Throttle for HeadToExit. It starts at 0 so the first call acts, then is reset to 840 and
    /// must be worn down by game speed before the next call acts.
    /// </summary>
    public int headToExitCounter = 0;

    /// <summary>
    /// Created in Create. It collects the running prestige total and the keys of paint thoughts
    /// already given.
    /// </summary>
    public SeenHistory seen;

    /// <summary>
    /// UIDs of attractions and equipment already seen. CalledToAttraction refuses single-visit
    /// attractions listed here.
    /// </summary>
    public HashSet<int> attractionsVisitedUID = new HashSet<int>();

    /// <summary>
    /// UIDs of rubbish already met, so each piece gets at most one litter-thought roll.
    /// </summary>
    public HashSet<int> litterEncountered = new HashSet<int>();

    /// <summary>
    /// Spec ids refused on price. WantsItem rejects them from then on.
    /// </summary>
    public HashSet<string> wontBuy = new HashSet<string>();

    public AutoPrimitiveDictionary<string, int> paintCounts = new AutoPrimitiveDictionary<string, int>();

    /// <summary>
    /// Current level of each need, filled in Create for the five MoodletList entries. Levels can go
    /// negative.
    /// </summary>
    public Dictionary<GuestData.Moodlet, int> moodlets = new Dictionary<GuestData.Moodlet, int>(default(GuestData.MoodletComparer));

    /// <summary>
    /// The need at or below zero that blocks the others from draining, or None.
    /// </summary>
    public GuestData.Moodlet currentMoodlet = GuestData.Moodlet.None;

    /// <summary>
    /// Update is bound to OnUpdate and the object joins the model's update list. EnteredCoord is
    /// attached only when the object has free movement.
    /// </summary>
    public override void RegisterCallbacks()
    {
        this.o.RegisterDo(this, Events.Init, new Action(this.Init));
        this.o.RegisterDo(this, Events.Create, new Action(this.Create));
        this.o.OnUpdate += this.Update;
        this.o.model.AddUpdateObject(this.o);
        this.o.RegisterDo<ObjectData>(this, Events.CalledToAttraction, new Action<ObjectData>(this.CalledToAttraction));
        this.o.RegisterDo<ObjectData, PointValueSet>(this, Events.ViewedPointGenerator, new Action<ObjectData, PointValueSet>(this.ViewedPointGenerator));
        this.o.RegisterDo<VisualObject>(this, Events.EditVisualObject, new Action<VisualObject>(this.EditVisualObject));
        this.o.RegisterDo(this, Events.PreDaySummary, new Action(this.PreDaySummary));
        this.o.RegisterGet<int, bool>(this, Events.IsAttractable, new Func<int, bool>(this.IsAttractable));
        this.o.RegisterDo<ObjectData>(this, Events.ObjectAttachedToMeDirectly, new Action<ObjectData>(this.ObjectAttachedToMeDirectly));
        this.o.RegisterDo(this, Events.RemovedFromGameWorld, new Action(this.RemovedFromGameWorld));
        this.o.RegisterDo(this, Events.Remove, new Action(this.Remove));
        this.o.RegisterDo(this, Events.OnScenarioCreate, new Action(this.OnScenarioCreate));
        this.o.RegisterGet<ObjectSpec, bool>(this, Events.WantsItem, new Func<ObjectSpec, bool>(this.WantsItem));
        this.o.RegisterGet<bool>(this, Events.CanBeDeleted, new Func<bool>(this.CanBeDeleted));
        if (this.o.free != null && this.o.free.move != null)
        {
            this.o.free.move.EnteredCoord += this.EnteredCoord;
        }
    }

    private void Init()
    {
    }

    private void OnScenarioCreate()
    {
        // Recomputes gender exactly as Create does, for guests placed when a scenario is built.
        this.gender = this.o.model.playerData.GetLastNameNumber(this.o.GetSpec().tags[0]) % 2;
    }

    private void Create()
    {
        this.seen = new SeenHistory();
        this.gender = this.o.model.playerData.GetLastNameNumber(this.o.GetSpec().tags[0]) % 2;
        this.skin = this.o.model.RandomRange(0, 3);
        this.hair = this.o.model.RandomRange(0, 100);
        this.head = this.o.model.RandomRange(0, 100);
        this.upper = this.o.model.RandomRange(0, 100);
        this.lower = this.o.model.RandomRange(0, 100);
        this.glasses = this.o.model.RandomRange(0, 100);
        this.hat = this.o.model.RandomRange(0, 100);
        this.hairTex = this.o.model.RandomRange(0, 100);
        this.upperTex = this.o.model.RandomRange(0, 100);
        this.lowerTex = this.o.model.RandomRange(0, 100);
        this.glassesTex = this.o.model.RandomRange(0, 100);
        this.hatTex = this.o.model.RandomRange(0, 100);
        // Fun starts at the game's fun reset value. The other needs start at random levels, so
        // they differ between guests.
        this.moodlets[GuestData.Moodlet.fun] = this.o.model.gameParameters.GetFunReset();
        this.moodlets[GuestData.Moodlet.energy] = this.o.model.RandomRange(4000, 10000);
        this.moodlets[GuestData.Moodlet.thirst] = this.o.model.RandomRange(5000, 16000);
        this.moodlets[GuestData.Moodlet.bladder] = this.o.model.RandomRange(5000, 16000);
        this.moodlets[GuestData.Moodlet.hunger] = this.o.model.RandomRange(5000, 16000);
    }

    private void EditVisualObject(VisualObject vo)
    {
        // Features, mesh picks and texture picks go to the selector as index-aligned lists. The
        // texture list holds a fixed 0 in the head slot, matching the second mesh entry.
        List<int> list = ListPool<int>.GetList();
        list.Add(this.gender);
        list.Add(this.skin);
        List<int> list2 = ListPool<int>.GetList();
        list2.Add(this.hair);
        list2.Add(this.head);
        list2.Add(this.upper);
        list2.Add(this.lower);
        list2.Add(this.glasses);
        list2.Add(this.hat);
        List<int> list3 = ListPool<int>.GetList();
        list3.Add(this.hairTex);
        list3.Add(0);
        list3.Add(this.upperTex);
        list3.Add(this.lowerTex);
        list3.Add(this.glassesTex);
        list3.Add(this.hatTex);
        FBXSpec.SelectMesh selectMesh = this.o.GetSpec().fbx.selectMesh;
        VisualObject vo2 = vo;
        List<int> features = list;
        List<int> mesh = list2;
        List<int> tex = new List<int>
        {
            this.hairTex,
            0,
            this.upperTex,
            this.lowerTex,
            this.glassesTex,
            this.hatTex
        };
        selectMesh.SelectMeshes(vo2, features, mesh, tex, this.o);
    }

    private void Update()
    {
        // Nothing happens until the guest is in the world.
        if (!this.o.inGameWorld)
        {
            return;
        }
        // Needs drain only while the guest is not hosted by another object.
        if (this.o.hosting.hostObject == null)
        {
            if (this.moodDelay > 0)
            {
                this.moodDelay -= ModelThread.GetGameSpeed();
            }
            else
            {
                for (int i = 0; i < GuestData.MoodletList.Length; i++)
                {
                    GuestData.Moodlet moodlet = GuestData.MoodletList[i];
                    // A need joins in once the player's rank number plus one reaches the rank set
                    // for it.
                    if (this.o.model.playerData.resources.rankNumber + 1 >= this.o.model.gameParameters.GetAppearsAtRank(moodlet))
                    {
                        // Only the current need drains, or every need while none is current.
                        if (this.currentMoodlet == moodlet || this.currentMoodlet == GuestData.Moodlet.None)
                        {
                            // Non-fun needs drain while positive, even mid-walk. Fun, and any need
                            // already at or below zero, drains only when the guest has no path or
                            // is heading out. Example: thirst 3 at game speed 5 becomes -2 and
                            // turns current.
                            if ((moodlet != GuestData.Moodlet.fun && this.moodlets[moodlet] > 0) || this.o.free.move.currentPathfind == null || this.goingToExit)
                            {
                                int num = this.moodlets[moodlet] - ModelThread.GetGameSpeed();
                                this.moodlets[moodlet] = num;
                                if (num <= 0)
                                {
                                    if (this.currentMoodlet != moodlet)
                                    {
                                        this.currentMoodlet = moodlet;
                                    }
                                    // The exit is tried only past the threshold and when the guest
                                    // is idle or already leaving. HeadToExit throttles repeated
                                    // calls itself.
                                    if (num <= GuestData.MoodletIssueThreshold[moodlet] && (this.o.free.move.currentPathfind == null || this.goingToExit))
                                    {
                                        this.HeadToExit(moodlet, false);
                                    }
                                }
                                else if (this.currentMoodlet == moodlet)
                                {
                                    // A need back above zero stops being current.
                                    this.currentMoodlet = GuestData.Moodlet.None;
                                }
                            }
                        }
                    }
                }
            }
        }
        // Items are used on every update, even while needs are paused by moodDelay.
        this.UseItem();
        this.tidyCounter += ModelThread.GetGameSpeed();
        // Example: with a tidy count of 10000 at speed 1, 10000 litter-free updates earn the +1
        // tidy thought.
        if (this.tidyCounter >= this.o.model.gameParameters.GetGuestTidyThoughtCount())
        {
            this.AddThought(1, SS.Get("tidyAquarium"), "Misc", this.o.GetCountsAsSpec().GetModifiedId());
            this.tidyCounter = 0;
        }
    }

    internal bool IsMoodletIssue(GuestData.Moodlet m)
    {
        // True only for the current need, whatever its level.
        return this.currentMoodlet == m;
    }

    internal bool IsNoOtherMoodletIssue(GuestData.Moodlet m)
    {
        // The first test depends on ContainsFlag over m combined with None. When that test fails,
        // the current need is not an issue while it stays above its threshold. The dictionary
        // lookups run only in that case.
        return this.currentMoodlet.ContainsFlag(m | GuestData.Moodlet.None) || this.moodlets[this.currentMoodlet] > GuestData.MoodletIssueThreshold[this.currentMoodlet];
    }

    internal void ResetMoodlet(GuestData.Moodlet moodlet, float multiplier = 1f)
    {
        // Also clears currentMoodlet, even when a different need was current.
        this.moodlets[moodlet] = Mathf.RoundToInt(GuestData.MoodletResetValue[moodlet] * multiplier);
        this.currentMoodlet = GuestData.Moodlet.None;
    }

    public void HeadToExit(GuestData.Moodlet m, bool forced = false)
    {
        // Every call, including a throttled one, wears the counter down.
        this.headToExitCounter -= ModelThread.GetGameSpeed();
        if (this.headToExitCounter <= 0 || forced)
        {
            // No exit thought is added for fun or None.
            if (m != GuestData.Moodlet.fun && m != GuestData.Moodlet.None)
            {
                this.AddThought(-1, SS.Get("goingToExit." + m.ToString().ToLowerInvariant()), "Facility", m.ToString());
            }
            // A path is sought only when not already heading out, unless forced.
            if (!this.goingToExit || forced)
            {
                ObjectData objectByTag = this.o.model.GetObjectByTag("entrance");
                // The first try avoids staff areas. On success a voluntary exit sets goingToExit,
                // while a forced exit leaves it false.
                if (this.o.free.move.PathfindTo(new MoveData.Pathfind(objectByTag.entrance.GetRandomLeaveCoordAngle(), objectByTag, Events.ObjectLeavingAquarium, 0, PathFinding.Parameters.AvoidStaffAreas, 0, 0)))
                {
                    this.goingToExit = !forced;
                }
                else if (forced && this.o.free.move.PathfindTo(new MoveData.Pathfind(objectByTag.entrance.GetRandomLeaveCoordAngle(), objectByTag, Events.ObjectLeavingAquarium, 0, PathFinding.Parameters.None, 0, 0)))
                {
                    // A forced exit falls back to an unrestricted path when the first try fails.
                    this.goingToExit = false;
                }
                else
                {
                    // Reached when no path is found, including a failed voluntary try, giving a -2
                    // thought.
                    this.AddThought(-2, SS.Get("cantFindExitThought"), "Misc", this.o.GetCountsAsSpec().GetModifiedId());
                }
            }
            // Any call that acts resets the throttle. Unforced calls from Update therefore act at
            // most once per 840 units of game speed.
            this.headToExitCounter = 840;
        }
    }

    private bool IsAttractable(int strengthOfNewAttraction)
    {
        // A guest heading out always counts as attractable, so an attraction can turn it back.
        return this.o.free.move.currentPathfind == null || this.o.free.move.currentPathfind.IsWeakerThan(strengthOfNewAttraction) || this.goingToExit;
    }

    private void CalledToAttraction(ObjectData attractionObject)
    {
        // Single-visit attractions already seen are ignored.
        if (attractionObject.GetSpec().attraction.limit1Visit && this.attractionsVisitedUID.Contains(attractionObject.uid))
        {
            return;
        }
        // Manually reserved attractions supply coordinates for this guest; others give randomised
        // ones. Either way the attraction's strength goes into the path, where IsAttractable later
        // compares it.
        if (attractionObject.GetSpec().attraction.manualReservation)
        {
            if (this.o.free.move.PathfindTo(new MoveData.Pathfind(attractionObject.Get<ObjectData, ICollection<CoordAccess>>(Events.GetAttractionCoordAngles, this.o), attractionObject, Events.AttractionViewedBy, 0, (PathFinding.Parameters)9, attractionObject.Get<int>(Events.GetAddToFaceAngle), attractionObject.attraction.GetAttractionStrength())))
            {
                // A path to an attraction cancels a voluntary exit.
                this.goingToExit = false;
                return;
            }
        }
        else if (this.o.free.move.PathfindTo(new MoveData.Pathfind(attractionObject.map.GetRandomisedAttractionCoords(), attractionObject, Events.AttractionViewedBy, 0, (PathFinding.Parameters)11, attractionObject.Get<int>(Events.GetAddToFaceAngle), attractionObject.attraction.GetAttractionStrength())))
        {
            this.goingToExit = false;
        }
    }

    public void SetViewing(int numberOfTicks)
    {
        // A static animation, a movement pause and a matching mood delay keep the needs still
        // while the guest looks.
        this.o.Do<AnimationData>(Events.SetAnimation, AnimationData.Create("static"));
        this.o.free.move.SetPause(numberOfTicks);
        this.moodDelay = numberOfTicks;
    }

    private void ViewedPointGenerator(ObjectData attractionObject, PointValueSet points)
    {
        // Single-visit attractions are recorded when viewed.
        if (attractionObject.GetSpec().attraction.limit1Visit)
        {
            this.attractionsVisitedUID.Add(attractionObject.uid);
        }
        int num = 0;
        int num2 = 0;
        // Positive values sum into num, while zero and negative ones add their size to num2.
        // Example: +3, -2, +1 give num 4, num2 2 and net 2.
        foreach (PrestigeData prestigeData in PrestigeCalculator.GetPrestigeData(attractionObject, this.o))
        {
            if (prestigeData.value > 0)
            {
                num += prestigeData.value;
            }
            else
            {
                num2 -= prestigeData.value;
            }
            // Thoughts reach the prestige list only when prestige generation is on, but fun
            // changes either way.
            if (!this.o.model.gameParameters.noPrestigeGeneration)
            {
                this.o.model.playerData.prestigeList.AddThought(prestigeData, false);
            }
        }
        if (!this.o.model.gameParameters.noPrestigeGeneration)
        {
            this.seen.prestigeTotal += num - num2;
            // NegPrestige is set only when some value was negative.
            points[PointType.Prestige] = num;
            if (num2 > 0)
            {
                points[PointType.NegPrestige] = num2;
            }
        }
        this.UpdateFun(num - num2);
        // Fun lifted above zero ends a fun issue at once, without waiting for Update.
        if (this.moodlets[GuestData.Moodlet.fun] > 0 && this.currentMoodlet == GuestData.Moodlet.fun)
        {
            this.currentMoodlet = GuestData.Moodlet.None;
        }
    }

    private void UpdateFun(int netPrestige)
    {
        // Negative fun is raised to 0 before a positive net is added. A zero or negative net keeps
        // the current value, so bad views push it lower.
        int num = (this.moodlets[GuestData.Moodlet.fun] >= 0 || netPrestige < 1) ? this.moodlets[GuestData.Moodlet.fun] : 0;
        // Adds the per-prestige boost, plus a minimum boost when net is not negative. The result
        // is capped at the fun reset value, with no lower bound. Example: fun -500, net 2, boost
        // 100, minimum 50 gives 0 + 200 + 50 = 250.
        this.moodlets[GuestData.Moodlet.fun] = Mathf.Min(num + netPrestige * Parameters.values.guestBoredBoostPerPrestige + ((netPrestige >= 0) ? Parameters.values.guestBoredMinBoostPerView : 0), this.o.model.gameParameters.GetFunReset());
    }

    private void PreDaySummary()
    {
    }

    private void UseItem()
    {
        // A hosted guest uses no items.
        if (this.o.hosting.hostObject != null)
        {
            return;
        }
        // Items are run from a pooled copy of the hosted set, so the loop does not walk the
        // hosting collection while items act. The copy is returned to the pool afterwards.
        HashSet<ObjectData> hashSet = HashSetPool<ObjectData>.GetHashSet();
        foreach (ObjectData item in this.o.hosting.GetObjectsHostedOnMe())
        {
            hashSet.Add(item);
        }
        foreach (ObjectData objectData in hashSet)
        {
            if (objectData.item != null)
            {
                objectData.item.UseItem();
            }
        }
        hashSet.ReturnToHashSetPool<ObjectData>();
    }

    private void RemovedFromGameWorld()
    {
        // Leaving the world cancels any voluntary exit state.
        this.goingToExit = false;
    }

    private void Remove()
    {
        // Logs the guest with the view-rate manager on removal.
        this.o.model.playerData.viewRateManager.AddView(this.o);
    }

    internal string GetMoodletDebugString()
    {
        // Builds one line per need, then the mood delay, the current need and the exit flag.
        string text = string.Empty;
        foreach (GuestData.Moodlet key in this.moodlets.Keys)
        {
            text = text + key.ToString() + " = " + this.moodlets[key].ToString() + "\n";
        }
        text += "Mood delay: {0}\n".Insert(new object[]
        {
            this.moodDelay
        });
        text += "Current moodlet: {0}\n".Insert(new object[]
        {
            this.currentMoodlet
        });
        text += "Going to exit: {0}".Insert(new object[]
        {
            this.goingToExit
        });
        return text;
    }

    public void AddThought(int prestigeValue, string thought, string category, string spec)
    {
        // With prestige generation off the thought is not recorded, but fun still shifts by its
        // value.
        if (!this.o.model.gameParameters.noPrestigeGeneration)
        {
            this.o.model.playerData.prestigeList.AddThought(new PrestigeData(prestigeValue, thought, null, this.o, category, spec), true);
        }
        this.UpdateFun(prestigeValue);
    }

    internal string GetRecentThoughts()
    {
        StringBuilder stringBuilder = new StringBuilder();
        int currentTickBucket = this.o.model.dateAndTimeData.GetTickBucket();
        // Age is the tick-bucket difference, wrapping around the bucket count. Example: with 100
        // buckets and the current bucket at 5, a thought at 98 has age 7 and one at 90 has age 15.
        // The newest come first.
        foreach (PrestigeData prestigeData in (from pd in this.o.model.playerData.prestigeList.GetThoughtsAssociatedWithGuest(this.o)
        orderby (currentTickBucket < pd.tickBucket) ? (currentTickBucket + DateAndTimeData.GetTotalTickBuckets() - pd.tickBucket) : (currentTickBucket - pd.tickBucket)
        select pd).Take(GuestData.MaxThoughts))
        {
            stringBuilder.Append(prestigeData.ToString() + "\n");
        }
        return stringBuilder.ToString();
    }

    internal void EncounteredLitter(ObjectData rubbishObject)
    {
        // Add returns false for a rubbish UID already seen, so only a new piece gets the chance
        // roll.
        if (this.litterEncountered.Add(rubbishObject.uid) && this.o.model.RandomRange(0f, 1f) < this.o.model.gameParameters.GetGuestLitterThoughtChance())
        {
            this.AddThought(-1, SS.Get("messyAquarium"), "Misc", this.o.GetCountsAsSpec().GetModifiedId());
        }
        // Every encounter, repeat or not, sets the tidy counter back by 4000, never below 0.
        this.tidyCounter = Mathf.Max(0, this.tidyCounter - 4000);
    }

    internal void ExpensiveOrCheap(float margin, string item)
    {
        // Below the recommended margin, the chance of a thought grows as the margin falls. Its
        // value is the cheap multiplier times the shortfall, capped at the gap to the minimum
        // margin. Example: RRP 1.0, minimum 0.25, margin 0.5, multiplier 10 gives Ceil(10 ×
        // Min(0.75, 0.5)) = 5.
        if (margin < Parameters.values.giftShopRRPMargin)
        {
            if (this.o.model.RandomRange(0f, Parameters.values.giftShopRRPMargin) > margin)
            {
                this.AddThought(Mathf.CeilToInt(Parameters.values.giftShopCheapThoughtMultiplier * Mathf.Min(Parameters.values.giftShopRRPMargin - Parameters.values.giftShopMinMargin, Parameters.values.giftShopRRPMargin - margin)), SS.Get("cheapItem", new object[]
                {
                    item
                }), "Facility", item);
                return;
            }
        }
        else if (this.o.model.RandomRange(Parameters.values.giftShopRRPMargin, Parameters.values.giftShopMaxMargin) < margin)
        {
            // At or above the recommended margin, a thought comes when a roll between it and the
            // maximum margin lands under the margin. Example: RRP 1, margin 1.5, multiplier 4
            // gives Ceil(4 × -0.5) = -2.
            this.AddThought(Mathf.CeilToInt(Parameters.values.giftShopExpensiveThoughtMultiplier * (Parameters.values.giftShopRRPMargin - margin)), SS.Get("expensiveItem", new object[]
            {
                item
            }), "Facility", item);
        }
    }

    internal void NotPayingThatMuchFor(string specId)
    {
        // Besides the -1 thought, the spec is refused by WantsItem from now on.
        this.AddThought(-1, SS.Get("notPayingThatMuch", new object[]
        {
            SS.Get(specId)
        }), "Facility", specId);
        this.wontBuy.Add(specId);
    }

    internal void ViewedEquipment(ObjectData equipmentObject)
    {
        // Equipment is marked as seen whether or not the roll gives a -1 thought.
        this.attractionsVisitedUID.Add(equipmentObject.uid);
        if (this.o.model.RandomRange(0, 100) < this.o.model.gameParameters.GetDontLikeSeeingEquipmentChance())
        {
            this.AddThought(-1, SS.Get("dontLikeSeeingEquipment", new object[]
            {
                equipmentObject.name,
                equipmentObject.uid
            }), "Misc", equipmentObject.GetCountsAsSpec().GetModifiedId());
        }
    }

    private bool WantsItem(ObjectSpec itemSpec)
    {
        // Rejects an item whose class or id the guest already carries, or one refused on price.
        if (ItemData.DoesHostHaveItemOfClass(this.o, itemSpec.item.itemClass) || ItemData.DoesHostHaveItem(this.o, itemSpec.id) || this.wontBuy.Contains(itemSpec.id))
        {
            return false;
        }
        // Need-boosting items are wanted only while their need is current, and the remaining rules
        // are skipped.
        if (itemSpec.item.boostMoodlet != GuestData.Moodlet.None)
        {
            return this.IsMoodletIssue(itemSpec.item.boostMoodlet);
        }
        // Otherwise, gift-shop items with a value and refill-tagged items are wanted.
        if (itemSpec.item.giftShopValue > 0)
        {
            return true;
        }
        if (itemSpec.HasTag("refill"))
        {
            return true;
        }
        return false;
    }

    private void ObjectAttachedToMeDirectly(ObjectData child)
    {
        // Attaching a new object drops every other in-world item already hosted, leaving child as
        // the only such item.
        foreach (ObjectData objectData in this.o.hosting.GetObjectsHostedOnMe())
        {
            if (objectData != child && objectData.item != null && objectData.inGameWorld)
            {
                objectData.RemoveFromGameWorld(false);
            }
        }
    }

    private bool CanBeDeleted()
    {
        return false;
    }

    private void EnteredCoord(CoordHeight ch)
    {
        // An immobile object on the coordinate gets an override paint view with value 1, and the
        // floor is skipped. Otherwise the floor object there, if any, gets a normal paint view.
        ObjectData immobileObjectAtCoord = this.o.model.GetImmobileObjectAtCoord(ch.coord, 0);
        if (immobileObjectAtCoord != null)
        {
            immobileObjectAtCoord.Do(Events.PaintViewedByOverrideValue, this.o, 1);
            return;
        }
        ObjectData objectData;
        if (this.o.model.floorObjectByCoord.TryGetValue(ch.coord, out objectData) && objectData != null)
        {
            objectData.Do(Events.PaintViewedBy, this.o);
        }
    }

    public void AddPaintCount(string paint, int value)
    {
        // A null paint is ignored.
        if (paint == null)
        {
            return;
        }
        // A paint that has already earned its thought counts no further.
        if (this.seen.unique.ContainsKey("paint_" + paint))
        {
            return;
        }
        this.paintCounts[paint] += value;
        // Example: with a required count of 3, three calls of value 1 reach it. That marks
        // "paint_" plus the paint in seen.unique and adds the paint thought.
        if (this.paintCounts[paint] >= Parameters.values.paintCountRequiredForThought)
        {
            this.seen.unique["paint_" + paint] = 1;
            this.AddThought(Parameters.values.prestigePerPaintThought, SS.Get("paintThought", new object[]
            {
                SS.Get(paint)
            }), "Decoration", paint);
        }
    }

    /// <summary>
    /// Each value is a separate bit, so values combine as in IsNoOtherMoodletIssue. NONE is 0, None
    /// is 1, and fun takes 2 implicitly.
    /// </summary>
    public enum Moodlet
    {
        NONE = 0, // not set
        None = 1,
        fun,
        energy = 4,
        thirst = 8,
        hunger = 16,
        bladder = 32
    }

    /// <summary>
    /// Hashes a moodlet by its integer value and compares with ==. The moodlet-keyed dictionaries
    /// use it through default(MoodletComparer).
    /// </summary>
    public struct MoodletComparer : IEqualityComparer<GuestData.Moodlet>
    {
        public bool Equals(GuestData.Moodlet x, GuestData.Moodlet y)
        {
            return x == y;
        }

        public int GetHashCode(GuestData.Moodlet obj)
        {
            return (int)obj;
        }
    }
}

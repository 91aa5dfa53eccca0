using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

//! Initialising, assigning and updating the Model and its objects.
public partial class Model {
    /// <summary>
    /// Not saved. Init creates an unseeded one only when none exists, so a seed set beforehand, as
    /// the sandbox does, is kept.
    /// </summary>
    [JsonIgnore] public System.Random random;
	[JsonIgnore] private bool floorGridUpdated;

	/// <summary>
	/// Set by Init to the coord of the object tagged "entrance".
	/// </summary>
	[JsonIgnore] public Coord minX;

	/// <summary>
	/// Ticks since objects last updated. It resets when it reaches the game speed.
	/// </summary>
	[JsonIgnore] private int updateCounter;

	[JsonIgnore] bool tempSavePause;

	/// <summary>
	/// Invoked by AssignToGameUI before objects are assigned to the UI.
	/// </summary>
	[JsonIgnore] public System.Action OnAssignToGameUI;

    private bool justCreated;

    /// <summary>
    /// Map ids whose pre-2.3.2 saves get "oneway" excluded during load upgrades.
    /// </summary>
    static HashSet<string> ExcludeOneways = new HashSet<string>{
        "campaign-2-north_woods",
        "campaign-3-elmshorn",
        "campaign-4-valberg",
        "campaign-5-napalos",
        "campaign-6-hartcliff",
        "campaign-7-myra",
        "campaign-8-le_dufont",
        "campaign-9-carbon_city",

        "ff-1",
        "ff-2",
    };

    //! Creates one object and adds it to the model's objects, without adding it to the game world.
    private ObjectData CreateObject(string specId) {
		ObjectData o = new ObjectData(specId, GetNextUID());

		// PreInit runs before Create so the object already has its model and uid registration.
		PreInit (o);

		o.Create();
		objects.Add(o);
		return o;
	}

	/// <summary>
	/// Phase order matters: parameters, dynamic specs and cost data come before any object init.
	/// Each object phase runs over all objects before the next begins. An exception in one object
	/// is logged and skipped so the rest still load.
	/// </summary>
	public void Init()
	{
		pathfinding = new PathFinding(this, 0, 1);
		interaction = new Interaction();
		tasking     = new Tasking(this);

		if (random == null) {
			random = new System.Random();
		}

		//Init game parameters. This should be the first init, as objectData inits might rely on it.
		gameParameters.Init(this);

		//Load the dynamic specs. This should be before datas init.
		foreach (var spec in dynamicSpecs.Values) {
			// Dynamic specs must be loaded before costData and object inits read them.
			spec.Load();
		}

        costData.Init(dynamicSpecs.Values);


        playerData.PreInit(this);
        


        // Iterates a copy in case PreInit adds to objects.
        foreach (var o in new List<ObjectData>(objects)) {
			try {
				PreInit (o);
			} catch (System.Exception e) {
				Debug.LogException(new System.Exception("Error during PreInit({0})".Insert(o == null ? "null" : o.name), e));
			}
		}
        
		if (justCreated) {
			Debug.Log("Running new scenario code for each object");
			// Resets name counters so generated names restart for a new scenario.
			playerData.nameNumbers.Clear();
            foreach (var o in objects) {
                o.OnScenarioCreate();
            }
        }

        //Sort by init priority, ascending.
        var orderedObjects = new List<ObjectData>(objects);
        // Ascending initPriority. List.Sort is unstable, so objects with equal priority have no
        // fixed order.
        orderedObjects.Sort((a,b)=>{
            return a.GetSpec().initPriority.CompareTo(b.GetSpec().initPriority);
        });

        playerData.Init(this);



		foreach (var o in orderedObjects) {
			try {
				o.Init();
			} catch (System.Exception e) {
				Debug.LogException(new System.Exception("Error during {0}.Init()".Insert(o == null ? "null" : o.name), e));					
			}
		}


		foreach (var o in orderedObjects) {
			try {
				o.PreLoad();
			} catch (System.Exception e) {
				Debug.LogException(new System.Exception("Error during {0}.PreLoad()".Insert(o == null ? "null" : o.name), e));
			}
		}

		foreach (var o in orderedObjects) {
			try {
				o.Load();
			} catch (System.Exception e) {
				Debug.LogException(new System.Exception("Error during {0}.Load()".Insert(o == null ? "null" : o.name), e));
			}
		}

        //Initialise the systems.
		systemManager.Init(this);
        // Both system managers finish Init before either runs Init2.
        systemManagerAir.Init(this);

        systemManager.Init2(this);
        systemManagerAir.Init2(this);

        //Initialise the staff.
		staffManager.Init(this);
        
        //Initialise date/time:
        dateAndTimeData.Init(this);


        //Make sure pathfinding is up to date from init changes before the other init functions.
        pathfinding.UpdateSectorMapImmediately();

        foreach (var o in orderedObjects) {
            try {
                o.PostLoad();
            } catch (System.Exception e) {
                Debug.LogException(new System.Exception("Error during {0}.PostLoad()".Insert(o == null ? "null" : o.name), e));
            }
        }

        foreach (var o in orderedObjects) {
            try {
                o.PostInit();
            } catch (System.Exception e) {
                Debug.LogException(new System.Exception("Error during {0}.PostInit()".Insert(o == null ? "null" : o.name), e));
            }
        }

        foreach (var o in orderedObjects) {
            try {
                o.PostInit2();
            } catch (System.Exception e) {
                Debug.LogException(new System.Exception("Error during {0}.PostInit2()".Insert(o == null ? "null" : o.name), e));
            }
        }

		// Requires an object tagged "entrance". Without one, GetObjectByTag returns null and this
		// line throws.
		minX = GetObjectByTag("entrance").Get<Coord>(Events.GetPositionCoord);
        
        if(scenarioSetup != null && scenarioSetup.unlimitedMoney == 1) {
            // Unlimited-money scenarios are topped back up to 10,000,000 on every Init.
            if(playerData.resources.money != (int)1E7) {
                playerData.resources.money = (int)1E7;
                RenderThread.Do(()=> {
                    SingletonPrefab<Backbone>.instance.gameUI.gameBar.UpdateMoney(playerData.resources.money);
                });
            }
        }

        UpdateUnlockedAtRankByAquascaping();
    }

    //! For each aquascaping data set, works out whether its best item is unlocked (1), will become available later in the scenario (-1),
    //! at which rank it becomes available, or that it can't be unlocked at all (0).
    public void UpdateUnlockedAtRankByAquascaping() {
        foreach(var set in InfoBubbleComponents.Type.aquascapingDataSets) {
            var highest = SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values
                    .Where(s=>s.aquascaping != null 
                        && set.GetHowMany(s.GetStats(), null, true) > 0 //Is what we're looking for
                        && ModelThread.model.playerData.unlockableManager.IsNotExcluded(s) //The purchasable version isn't excluded
                    )
                    .OrderBy(s=>set.GetHowMany(s.GetStats(), null, true))//Sort ascending
                    .FirstOrDefault();

            //The item is already unlocked.
            if(highest != null && playerData.unlockableManager.IsUnlocked(highest)) {
                unlockedAtRankByAquascaping[set.type] = 1;
                continue;
            }

            //The scenario makes it available later.
            if(playerData.scenario != null && playerData.scenario.IsAquascapingAvailableLater(set.type)) {
                unlockedAtRankByAquascaping[set.type] = -1;
                continue;
            }
            
            //It becomes available at a reachable rank.
            if(highest != null && highest.unlockable.GetAvailableLevel(this) <= gameParameters.maxRank) {
                unlockedAtRankByAquascaping[set.type] = highest.unlockable.GetAvailableLevel(this);
                continue;
            }
            

            //Otherwise, its impossible to unlock this at all in this save.
            unlockedAtRankByAquascaping[set.type] = 0;

        }
    }

	public void AssignToScene() {
		assignedToScene = true;

		//First wave assigns all objData to the scene. Do not do complex init logic here.
		foreach (ObjectData o in new HashSet<ObjectData>(objects)) {
			if (o.inGameWorld) {
				try {
					o.AssignToGameScene(null);
				} catch (System.Exception e) {
					Debug.LogException(new System.Exception("Error during {0}.AssignToGameScene()".Insert(o == null ? "null" : o.name), e));
				}					
			}
		}

		//Only at this point is it safe to do init logic.
		foreach (ObjectData o in new HashSet<ObjectData>(objects)) {
			if (o.inGameWorld) {
				try {
					o.PostAssignToGameScene();
				} catch (System.Exception e) {
					Debug.LogException(new System.Exception("Error during {0}.PostAssignToGameScene()".Insert(o == null ? "null" : o.name), e));
				}					
			}
		}

        foreach (ObjectData o in new HashSet<ObjectData>(objects)) {
            if (o.inGameWorld) {
                try {
                    o.PostAssignToGameScene2();
                } catch (System.Exception e) {
                    Debug.LogException(new System.Exception("Error during {0}.PostAssignToGameScene2()".Insert(o == null ? "null" : o.name), e));
                }					
            }
        }


        tasking.AssignToGameScene();
        // The camera is a scene object, so it is set on the render thread.
        RenderThread.Do(()=>{
            SingletonPrefab<Backbone>.instance.worldCamera.SetCameraData(cameraData);
        });
	}

	public void UnassignFromScene() {
		assignedToScene = false;
		foreach (ObjectData o in objects) {
			if (o.assignedToScene) {
				o.UnassignFromGameScene();
			}
		}
		tasking.UnassignToGameScene();
	}
	
	public void AssignToGameUI() {
		// The model must be assigned to the scene first. Otherwise nothing is done.
		if (!assignedToScene) {
			Debug.LogError("Error: Cannot assign game UI until model has been assign to scene.");
			return;
		}
		assignedToGameUI = true;
		
		OnAssignToGameUI?.Invoke();
		
		foreach (var o in objects) {
			if (o.assignedToScene) {
				o.AssignToGameUI();
			}
		}
	}

	public void UnassignFromGameUI() {
		assignedToGameUI = false;
		foreach (var o in objects) {
			if (o.assignedToGameUI) {
				o.UnassignFromGameUI();
			}
		}
	}

	public void UpdateWhilePaused() {
		// Iterates a copy so objects may join or leave the update set during the call.
		foreach (var o in new HashSet<ObjectData>(updateObjects)) {
			o.UpdateWhilePaused();
		}

		playerData.UpdateWhilePaused();

		pathfinding.LateUpdate();

        tasking.Update();

        systemManager.Update();
        systemManagerAir.Update();

		// Every object gets PreFloorGridUpdated before any gets FloorGridUpdated. The flag is
		// cleared only afterwards.
		if (floorGridUpdated) {
			foreach (var o in objects) {
				o.Do(Events.PreFloorGridUpdated);
			}
			foreach (var o in objects) {
				o.Do(Events.FloorGridUpdated);
			}
			floorGridUpdated = false;
		}
	}


	public void Update() {
		//Tick update:
		tickNumber++;
		updateCounter++;
		// Objects update once every GetGameSpeed ticks, while the managers below run every tick.
		// For example, speed 3 updates objects on every third call.
		if (updateCounter >= ModelThread.GetGameSpeed()) {
			tempUpdateObjects.Clear();
			foreach (var o in updateObjects) { //Cache the hashset here, so Update() can add things while running.
				tempUpdateObjects.Add(o);
			}
			foreach (var o in tempUpdateObjects) {
				try {
					o.Update();
				} catch (System.Exception e) {
					if (o != null) {
						Debug.LogException(new System.Exception("Error during " + o.name + ".DoTick", e));
					} else {
						Debug.LogException(new System.Exception("Error during null.DoTick", e));
					}
				}
			}
			updateCounter = 0;

		}		

        dateAndTimeData.UpdateDateAndTime();
		systemManager.Update();
        systemManagerAir.Update();
		playerData.Update();
		pathfinding.LateUpdate();
        tasking.Update();
		staffManager.Update();

		if (floorGridUpdated) {
			foreach (var o in objects) {
				o.Do(Events.PreFloorGridUpdated);
			}
			foreach (var o in objects) {
				o.Do(Events.FloorGridUpdated);
			}
			floorGridUpdated = false;
		}
	}

    //! Returns the next free UID.
    public int GetNextUID() {
		// Incremented before it is returned, so the first uid handed out is 1 and 0 is never used.
		nextUID++;
        return nextUID;
    }
}

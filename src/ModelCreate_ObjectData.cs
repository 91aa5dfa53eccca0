using System.Collections.Generic;
using UnityEngine;

//! Creating objects, building floors and walls, and checking and performing placement.
public partial class Model {

    //! Creates an object without placing it or adding it to the game world.
    public ObjectData CreateObjectDataOnly(string specId) {
        // No coord and not added to the game world, so the object exists only in objects and the
        // registries.
        return CreateObjectInternal(specId, null, 0, false, true, null);
    }

    //! Create an object without hosting it onto anything. Done primarily by the test code.
    public ObjectData CreateFree(string specId, Coord c, int angle) {
        return CreateObjectInternal(specId, c, angle, true, true, null);
    }

    //! This adds it to the data model. This sets the visuals and assigns it to the scene.
    public ObjectData CreateObjectInternal(string specId, Coord c, int angle, bool addToGameWorld, bool createVO = true, VisualObject vo = null, ObjectData hostObject = null) {
        ObjectData o = CreateObject(specId);

        if(hostObject != null)
            o.Do(Events.AttachToHost, hostObject);
            
        if(c != null)
            o.Do(Events.PlaceAtCoordWithAngle, c, angle);

        o.Init();
        o.PostInit();
        o.PostInit2();

        if(addToGameWorld) {//Sometimes we don't want to show it at all since we're doing incremental builds.
            o.AddToGameWorld(createVO, vo);            
        }else if(o.hosting != null) {
            // Marks a hosted object that was built off-world so the hosting logic can tell it
            // apart.
            o.hosting.originallyNotInGameWorld = true;
        }

        return o;
    }
    

    private void PreInit(ObjectData o) {
		o.model = this;
		// Sets the model every time, but registers the uid and callbacks only once and only if
		// CheckObject passes. A duplicate uid keeps the first object.
		if (!objectByUID.ContainsKey(o.uid) && o.CheckObject()) {
			objectByUID[o.uid] = o;
			o.RegisterCallbacks();
		}
	}


	//! Carve tool response to complex floor creation logic. Has to happen in the model instead because its touching the model.
	public void CreateTilesAtCoords(ICollection<Coord> allTiles, bool animating) {
		List<Coord> newTiles = new List<Coord>();
		List<Coord> newWalls = new List<Coord>();
		List<Coord> addRemoveWalls = new List<Coord>();
		List<Coord> removeWalls = new List<Coord>();
		List<VisualObject> removeWallsVOs = null;

		if (animating) 
			removeWallsVOs = new List<VisualObject>();
		
		foreach (Coord c in allTiles) {
			if (!IsFloor(c)) {
				newTiles.Add(c);
				addRemoveWalls.Add(c);
			} else {
				var o = GetImmobileObjectAtCoord(c);
				if (o != null && o.wall != null) {
					removeWalls.Add(c);
					if (animating) {
						removeWallsVOs.Add(o.GetVisualObject());
					}
				}
			}
		}

		// Even with nothing to build, the carve tool is told it has finished so it stops waiting.
		if (newTiles.Count + removeWalls.Count == 0) {
			RenderThread.Do(()=>{
				CarveTool.instance.FinishedPlace();
			});
			return;
		}

		// Charged before the wall ring is added, so ring walls are free. For example, 5 new tiles
		// plus 2 removed walls at tile cost 10 costs 70.
		var cost = costData.GetCost("tile") * (newTiles.Count + removeWalls.Count);
		if (!playerData.resources.HasMoney(cost)) {
			RenderThread.Do(()=>{
				SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("notEnoughMoney"));
				CarveTool.instance.FinishedPlace();
			});
			return;
		}

		var pos = Coord.GetCenter(allTiles).ToVector();
		ModelThread.model.playerData.resources.ChangeMoneyAt(-cost, pos, ResourceData.MoneyType.Building);

		// Iterates a copy because wall coords are appended to newTiles. Every wall coord therefore
		// also gets a tile.
		foreach (var c in new List<Coord>(newTiles)) { //Iterate a copy, as new wall coords are added to newTiles.
			AddNewWallCoordsAroundTile(newWalls, newTiles, c);
		}
		// A removed wall's coord becomes open floor, so its non-floor neighbours need walls too.
		foreach (var c in removeWalls) {
			AddNewWallCoordsAroundTile(newWalls, newTiles, c);
		}
		
		// When animating, the objects are created later through
		// CreateNewTilesAndWallsAssignVisuals once the render thread has built the visuals.
		if (animating) {
			RenderThread.Do(()=>{
				SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("tile_place"));
				SingletonPrefab<Backbone>.instance.gameScene.AnimateInTiles(newTiles, newWalls, addRemoveWalls, removeWalls, removeWallsVOs);
			});
		} else {
			CreateNewTilesAndWalls(newTiles, newWalls, removeWalls);
		}
	}
	//! After visuals has been created on the render thread, assign their visual objects to their floors and walls here, on the model thread.
	public void CreateNewTilesAndWallsAssignVisuals(List<Coord> newTiles, List<Coord> newWalls, List<Coord> removeWalls,
		List<VisualObject> newTilesVO, List<VisualObject> newWallsVO, List<VisualObject> newSkirtsVO) {
			
		// The visual object lists are index-aligned with their coord lists and must have the same
		// counts.
		for (int i = 0; i < newTiles.Count; i++) {
			CreateObjectInternal("tile", newTiles [i], 0, true, false, newTilesVO [i], null);
		}
		for (int i = 0; i < newWalls.Count; i++) {
			CreateObjectInternal("wall", newWalls [i], 0, true, false, newWallsVO [i], null);
			CreateObjectInternal("skirt", newWalls [i], 0, true, false, newSkirtsVO [i], null);
		}
		foreach (var c in removeWalls) {
			RemoveObject(GetImmobileObjectAtCoord(c));
			// The object on layer -1 under a wall is removed only if present.
			var t = GetImmobileObjectAtCoord(c, -1);
			if (t != null) {
				RemoveObject(t);
			}
		}
	}
	public void CreateNewTilesAndWalls(ICollection<Coord> newTiles, ICollection<Coord> newWalls, ICollection<Coord> removeWalls) {
		foreach (var c in newTiles) {
			CreateObjectInternal("tile", c, 0, true, true, null);
		}
		foreach (var c in newWalls) {
			CreateObjectInternal("wall", c, 0, true, true, null);
			CreateObjectInternal("skirt", c, 0, true, true, null);
		}
		foreach (var c in removeWalls) {
			RemoveObject(GetImmobileObjectAtCoord(c));
			RemoveObject(GetImmobileObjectAtCoord(c, -1));
		}
	}
	/// <summary>
	/// Queues each neighbour that is neither floor nor already queued as both a tile and a wall.
	/// The newTiles check stops overlapping rings from adding a coord twice.
	/// </summary>
	private void AddNewWallCoordsAroundTile(ICollection<Coord> newWalls, ICollection<Coord> newTiles, Coord c) {
		foreach (var c3 in c.Adjacents()) {
			if (!IsFloor(c3) && !newTiles.Contains(c3)) {
				newTiles.Add(c3);
				newWalls.Add(c3);
			}
		}
	}

	//! Wall tool response to complex wall add/remove logic.
	public void CreateWallsAtCoords(ICollection<Coord> allTiles, bool isUsingTool) {
		HashSet<CoordVisualObject> addWalls = new HashSet<CoordVisualObject>();
		HashSet<Coord> addRemoveWalls = new HashSet<Coord>(); 
		HashSet<Coord> removeTiles = new HashSet<Coord>(); //Accumulates places where the wall and the tile at this coord are removed.
		HashSet<Coord> removeWalls = new HashSet<Coord>(); //Accumulates perimeter walls that may also be removed.

		bool encircled = true;
		foreach (var c in allTiles) {

			if (IsFloor(c)) {

				var o = GetImmobileObjectAtCoord(c);
				if (o == null) { //No wall object here already.
					if (IsRemoveWall(c, allTiles, removeWalls)) {
						addRemoveWalls.Add(c);
					} else {
						addWalls.Add(new CoordVisualObject(c, null));
					}
				} else if (o.wall != null && IsRemoveWall(c, allTiles, removeWalls)) {
					//If there is a wall here and it is encircled, remove it:
					removeTiles.Add(c);
				}
			}
		}

		if (!encircled) {
			if (isUsingTool)
				WallTool.instance.FinishedPlace();
			return;
		}
		if (addWalls.Count + addRemoveWalls.Count == 0) {
			RenderThread.Do(()=>{
				WallTool.instance.FinishedPlace();
			});
			return;
		}

		// Charges for each wall added and each floor removed. Removing existing walls is free.
		var totalcost = (addWalls.Count + addRemoveWalls.Count) * ModelThread.model.costData.GetCost("wall");
		if (!ModelThread.model.playerData.resources.HasMoney(totalcost)) {
			RenderThread.Do(()=>{
				SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("notEnoughMoney"));
				WallTool.instance.FinishedPlace();
			});
			return;
		}
		ModelThread.model.playerData.resources.ChangeMoneyAt(-totalcost, Coord.GetCenter(allTiles).ToVector(), ResourceData.MoneyType.Building);

        //Perimeter walls that are now encircled are removed too: 
		foreach (var c in removeWalls) {
			// Perimeter walls are rechecked with a null perimeter, so this pass cannot grow the
			// set again.
			if (IsRemoveWall(c, allTiles, null)) {
				removeTiles.Add(c);
			}
		}

		foreach (var c in addWalls) {				
			// The tool path creates no visuals here. They are assigned later through
			// AssignVisualObjectsToWalls after the animation.
			if (isUsingTool) {
				CreateObjectInternal("wall", c.c, 0, true, false, null);
				CreateObjectInternal("skirt", c.c, 0, true, false, null);
			} else {
				CreateObjectInternal("wall", c.c, 0, true, true, null);
				CreateObjectInternal("skirt", c.c, 0, true, true, null);
			}
		}

	    HashSet<VisualObject> vosToAnimateAway = null;
        if(isUsingTool) {
            vosToAnimateAway = new HashSet<VisualObject>();
        }

		// Removes the base object, then any layer -1 object under it, then the floor itself.
		foreach (var c in removeTiles) {			
            if(isUsingTool) {
                vosToAnimateAway.Add(RemoveObjectPreserveVO(GetImmobileObjectAtCoord(c)));
                var below = GetImmobileObjectAtCoord(c, -1);
                if (below != null) {
                    vosToAnimateAway.Add(RemoveObjectPreserveVO(below));
                }
                vosToAnimateAway.Add(RemoveFloorPreserveVO(c));
			} else {
                RemoveObject(GetImmobileObjectAtCoord(c));
                var below = GetImmobileObjectAtCoord(c, -1);
                if (below != null) {
                    RemoveObject(below);
                }
                RemoveFloor(c);
			}
		}

		foreach (var c in addRemoveWalls) {
			if (isUsingTool) {
				vosToAnimateAway.Add(RemoveFloorPreserveVO(c));
            } else {
				RemoveFloor(c);
			}
		}

        //Animate in walls and animate away the removed floor on the render thread:
        if(isUsingTool) {
            RenderThread.Do(()=>{
                SingletonPrefab<Backbone>.instance.gameScene.AnimateInWalls(addWalls, addRemoveWalls, vosToAnimateAway);
            });
        }
	}
	/// <summary>
	/// True when every floor neighbour is either a wall or in the given selection. Non-floor
	/// neighbours are ignored. Existing wall neighbours outside the selection are added to
	/// perimeter when it is non-null.
	/// </summary>
	private bool IsRemoveWall(Coord c, ICollection<Coord> newWalls, ICollection<Coord> perimeter) {
		bool clean = true;
		foreach (var c2 in c.Adjacents()) { //If encircled by wall objects or tiles that are due to be added during this action, then remove this wall object. If facing open floor, don't.
			ObjectData o;
			// A null value here is an open floor tile.
			if (floorGrid.TryGetValue(c2, out o)) {//nulls are open floor tiles.
				if (o == null) {
					if (!newWalls.Contains(c2))
						clean = false;
				} else if (o.wall == null) {
					clean = false;
				} else if (!newWalls.Contains(c2) && perimeter != null) {
					perimeter.Add(c2);
				}
			}
		}
		return clean;
	}

    //! Once tiles have been animated in and the walls are complete, we need to assign their visual objects here:
    internal void AssignVisualObjectsToWalls(HashSet<CoordVisualObject> newWalls, HashSet<CoordVisualObject> newSkirts) {
        foreach(var cvo in newWalls) {
            var o = GetImmobileObjectAtCoord(cvo.c);
            if(o != null && o.wall != null) {
                o.AssignToGameScene(cvo.vo);
                o.PostAssignToGameScene();
                o.PostAssignToGameScene2();
            }else{
                Debug.LogWarning("Warning: Trying to assign visual object to wall at coord but existing object is not a wall.");
            }
        }
        foreach(var cvo in newSkirts) {
            var o = GetImmobileObjectAtCoord(cvo.c, -1);
            if(o != null && o.specId == "skirt") {
                o.AssignToGameScene(cvo.vo);
                o.PostAssignToGameScene();
                o.PostAssignToGameScene2();
            }else{
                Debug.LogWarning("Warning: Trying to assign visual object to skirt at coord but existing object is not a skirt.");
            }
        }
    }
    //! Creates a new placeable on a host object.
    internal void CreatePlaceableOnHost(ObjectData hostObject, ObjectSpec spec) {
		CreatePlaceable(IsHostedPlaceValid(hostObject, spec), spec);
	}
    //! Creates a new placeable at a coord.
    internal void CreatePlaceableAtCoord(Coord coord, ObjectSpec spec, int angle = 0, bool ignoreCost = false) {
		CreatePlaceable(IsPlaceValid(coord, spec, angle), spec, ignoreCost);
	}

    //! Used to conjur an ObjectData up without placing it. Use PlaceFromHand afterwards to place once successfully created.
	public ObjectData CreatePlaceableOnHostDirect(ObjectData hostObject, ObjectSpec spec, bool addToGameWorld) {
		// Skips validity checks, cost and the place sound, and returns the object so it can be
		// held in hand.
		return CreatePlaceable(IsHostedPlaceValid(hostObject, spec, null, true), spec, true, addToGameWorld, true);
	}

	/// <summary>
	/// Returns the created object only for the instant path and the single-object animated path. It
	/// returns null when the placement is invalid, the player lacks money, or the spec is split
	/// into 1x1s.
	/// </summary>
	private ObjectData CreatePlaceable(PlaceInfo placeInfo, ObjectSpec spec, bool ignoreCost = false, bool addToGameWorld = true, bool dontPlaceSound = false) {
		int totalCost = ignoreCost ? 0 : ModelThread.model.costData.GetCost(spec, placeInfo.hostObject);
		var costType = ModelThread.model.costData.GetMoneyType(spec);
		if (!placeInfo.valid) {
			RenderThread.Do(()=>{
				SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(placeInfo.whyInvalid);
			});
		} else {
			// Specs tagged "item" skip both the money check and the charge.
			if (totalCost > 0 && !spec.HasSpec("item") && !playerData.resources.HasMoney(totalCost)) {
				RenderThread.Do(()=>{
					SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(SS.Get("notEnoughMoney"));
				});
			} else {
				if (!spec.HasSpec("item")) {
					if (placeInfo.coord == null) {
						// With no coord the money popup appears over the host: its position, plus
						// its rotated center, plus 2 up. The coord path uses 3 up.
						playerData.resources.ChangeMoneyAt(-totalCost, placeInfo.hostObject.Get<UnityEngine.Vector3>(Events.GetPosition) + placeInfo.hostObject.Get<UnityEngine.Vector3>(EventsSpec.GetCenter).Rotate(placeInfo.angle) + new Vector3(0, 2, 0), costType);
					} else {
						playerData.resources.ChangeMoneyAt(-totalCost, placeInfo.coord.ToVector() + spec.Get<Vector3>(EventsSpec.GetCenter).Rotate(placeInfo.angle) + new Vector3(0, 3, 0), costType);
					}
				}

				// The host is deleted before placing, and hostObject is cleared so the new object
				// is not attached to it.
				if (spec.hosting.buildOver != null && placeInfo.hostObject != null && Utility.ContainsOneOf(spec.hosting.buildOver, placeInfo.hostObject.GetSpec().hosting.hostTags)) {
					DeleteTool.instance.ManualDeleteModelThread(placeInfo.hostObject); //If the host can destroyed by this object, delete it before placing this.
					placeInfo.hostObject = null;
				}

				// Instant objects get their visual immediately. Other objects are created without
				// one and animated in on the render thread.
				if (placeInfo.instant) {
					var dataObject = CreateObjectInternal(spec.id, placeInfo.coord, placeInfo.angle, addToGameWorld, true, null, placeInfo.hostObject);
					RenderThread.Do(()=>{
						if (dataObject.sound != null && !dontPlaceSound) {
							dataObject.sound.PlayPlaceSound(dataObject.GetVisualObject());
						}
					});
					return dataObject; //Important so that CreatePlaceableOnHostDirect can place holding the object in hand.
				} else {
					ObjectSpec itemSpec;
					// Creates one 1x1 object per 'x' cell of the map instead of the whole spec, so
					// no single object is returned.
					if (spec.multisize != null && spec.multisize.divideInto1x1s && spec.map != null && SingletonPrefab<Backbone>.instance.store.allObjectSpecs.TryGetValue(MultisizeSpec.ReplaceId(spec.id, 1, 1), out itemSpec)) {
						var coords = spec.map.GetCoords(placeInfo.angle, new[] { 'x' });
						foreach (var c in coords) {
							// Captured by the render-thread closure.
							var workingCoord = c;
							var dataObject = CreateObjectInternal(itemSpec.id, placeInfo.coord + workingCoord, placeInfo.angle, true, false, null, placeInfo.hostObject);
							RenderThread.Do(()=>{
								SingletonPrefab<Backbone>.instance.gameScene.AnimateInPlaceable(placeInfo.coord + workingCoord, dataObject, placeInfo.angle, placeInfo);
							});
						}
						coords.ReturnToHashSetPool();
						return null;
					}else{
						var dataObject = CreateObjectInternal(spec.id, placeInfo.coord, placeInfo.angle, true, false, null, placeInfo.hostObject);
						RenderThread.Do(()=>{
							SingletonPrefab<Backbone>.instance.gameScene.AnimateInPlaceable(placeInfo.coord, dataObject, placeInfo.angle, placeInfo);
						});
						return dataObject;
					}
				}
			}
		}
		return null;
	}

    //! Place an object from the hand onto a host object.
	internal void PlaceFromHandOnHost(ObjectData hostObject, ObjectData o) {
		PlaceFromHand(IsHostedPlaceValid(hostObject, o.GetSpec(), o), o);
	}

    //! Place an object from the hand at a coord.
	internal void PlaceFromHand(Coord coord, ObjectData o, int inputAngle) {
		// Validates the parent first. Each immobile child is then checked at its offset rotated by
		// the new angle and added to the coord. For example, a child at (1,0) placed at 90 degrees
		// checks the rotated offset.
		var placeInfo = ModelThread.model.IsPlaceValid(coord, o.GetSpec(), inputAngle, false, false, o);
        
        //Check to make sure children will not be superimposed onto whatever else is on this tile from their point of view:
        if(placeInfo.valid && o.hosting != null) {
            var children = o.hosting.GetObjectsHostedOnMe();
            foreach(var child in children) {
                if(child.immobile != null) {
                    // Children count as already hosted, and as hosted internally unless an outside
                    // object hosts them.
                    if(!ModelThread.model.IsPlaceValid(child.immobile.coord.Rotate(inputAngle)+coord, child.GetSpec(), child.immobile.angle+inputAngle, true, !child.hosting.IsExternallyHosted(), child).valid) {
                        placeInfo.valid = false;
                        break;
                    }
                }
            }
        }

        //Finish off:
		PlaceFromHand(placeInfo, o);
	}

	//! Place an object from the hand using an already worked out PlaceInfo.
	public void PlaceFromHand(PlaceInfo placeInfo, ObjectData o) {
		if (!placeInfo.valid) {
			RenderThread.Do(()=>{
				SingletonPrefab<Backbone>.instance.gameUI.notificationBox.SetNotification(placeInfo.whyInvalid);
			});
			return;
		}

		// Assumes playerData.scenario is set.
		playerData.scenario.didMove = true;

		if (o.GetSpec().hosting.buildOver != null && placeInfo.hostObject != null && Utility.ContainsOneOf(o.GetSpec().hosting.buildOver, placeInfo.hostObject.GetSpec().hosting.hostTags)) {
			DeleteTool.instance.ManualDeleteModelThread(placeInfo.hostObject);
			placeInfo.hostObject = null;
		}

		if (placeInfo.hostObject != null) {
			o.Do(Events.AttachToHost, placeInfo.hostObject);
		}
		// A null coord means a hosted placement, so the object only needs adding to the world.
		if(placeInfo.coord == null) {
            o.AddToGameWorld();            
        }else{
            // Converts height levels to world units. For example, 2 levels becomes 0.7.
            if(placeInfo.height != -99 && o.free != null) {
                o.free.position.y = placeInfo.height * HeightStage;
            }
            PlaceObjectAtCoordWithAngle(o, placeInfo.coord, placeInfo.angle);
        }

		if (o.sound != null) {
			RenderThread.Do(()=>{
				o.sound.PlayPlaceSound(o.GetVisualObject());
			});
		}
		playerData.handData.ItemPlacedFromHand();
	}

    //! Use this function when placing a object that has been moved to a new location.
    public void PlaceObjectAtCoordWithAngle(ObjectData o, Coord coord, int angle) {
        o.Do(Events.PlaceAtCoordWithAngle, coord, angle);
        o.AddToGameWorld();
    }


	/// <summary>
	/// Hosted placement is always instant and has no coord. The one-per-species rule applies only
	/// to new objects when checks are not ignored.
	/// </summary>
	private PlaceInfo IsHostedPlaceValid(ObjectData hostObject, ObjectSpec spec, ObjectData existingObject = null, bool ignoreChecks = false) {
		var placeInfo = new PlaceInfo();

		if (!ignoreChecks && existingObject == null && gameParameters.limit1PerSpecies) {
			if (spec.animal != null && GetObjectBySpecId(spec.id) != null) {
				placeInfo.valid = false;
				placeInfo.whyInvalid = SS.Get("limit1PerSpecies");
				return placeInfo;
			}
		}

		placeInfo.spec = spec;
		placeInfo.valid = ignoreChecks ? true : spec.hosting.CanBeHostedOn(hostObject, existingObject, null, ref placeInfo.whyInvalid);
	    placeInfo.hostObject = hostObject;
	    placeInfo.o = existingObject;
	    placeInfo.instant = true;

		return placeInfo;
	}

	//!Given the coord the placeable is to be placed at, and the spec for the placeable,
	//!returns a PlaceInfo that has placement validity and a reason why if not.
	internal PlaceInfo IsPlaceValid(Coord coord, ObjectSpec spec, int angle = 0, bool alreadyHosted = false, bool hostedInternally = false, ObjectData existingObject = null) {
		var placeInfo = new PlaceInfo { coord = coord, spec = spec, o = existingObject };
		if (existingObject == null && gameParameters.limit1PerSpecies) {
			if (spec.animal != null && GetObjectBySpecId(spec.id) != null) {
				placeInfo.valid = false;
				placeInfo.whyInvalid = SS.Get("limit1PerSpecies");
				return placeInfo;
			}
		}

		if (spec.hosting == null) {
			Debug.LogError("Error: " + spec.id + " cannot be placed. It doesn't have a 'hosting' spec.");
			// valid is still false here, so the caller sees an invalid placement with the generic
			// reason.
			return placeInfo;
		}

		//Create the initial coords, both floor and edge.
	
		var edgeCoordAngles = HashSetPool<CoordMulticode>.GetHashSet();
		HashSet<Coord> floorCoords;
		if (spec.map != null) {
			floorCoords = spec.map.GetCoords(angle, new[] { 'x', '.' });
			edgeCoordAngles.UnionWith(spec.map.CycleCoordsWithMultiCode(angle, new[] { 'x', '.' }));
		} else {
			floorCoords = HashSetPool<Coord>.GetHashSet();
			floorCoords.Add(new Coord(0, 0));
			edgeCoordAngles.Add(new CoordMulticode(new Coord(0, 0), null));
		}
		
		placeInfo.valid = true;
		placeInfo.angle = angle;
		bool hasFloor = false;
		ObjectData existingStructure = null;

		bool doOnce = true; //Set to false once the first floor height has been taken.
		// Every footprint cell must be floor.
		foreach (var coordOffset in floorCoords) {
			var worldCoord = coordOffset + coord;
			if (!ModelThread.model.IsFloor(worldCoord)) {
				placeInfo.valid = false;
				break;
			}
		}

		//Main loop to test where the placable wants to put things:
        foreach(var pair in edgeCoordAngles) {
            var coordOffset = pair.coord;
			var worldCoord = coordOffset + coord;

            //Find a host here that converts the layers its children occupy.
            Dictionary<int, int> layerConverter = null;
            // Uses the first accepting host on any layer that remaps its children's layers. The
            // remap then applies to every layer checked for this cell.
            foreach(var layer in gridByLayer.Keys) {
                var hostingTest = ModelThread.model.GetImmobileObjectAtCoord(worldCoord, layer);
                if (hostingTest != null && spec.hosting.CanBeHostedOnAtAll(hostingTest)) {
                    if(hostingTest.GetSpec().hosting != null && hostingTest.GetSpec().hosting.childLayerConverter != null) {
                        layerConverter = hostingTest.GetSpec().hosting.childLayerConverter;
                        break;
                    }
                }
            }

            foreach(var layer in pair.CycleAllOccupancyLayers(spec)) {
                var workingLayer = layer;
                if(layerConverter != null && layerConverter.ContainsKey(workingLayer)) {
                    workingLayer = layerConverter[workingLayer];
                }

                ObjectData tileObject;
                // An edge-only object is invalid if one object spans both tiles of the edge or
                // either tile is a wall. The second tile is +(1,0) for angle 90 and +(0,1)
                // otherwise.
                if (spec.immobile != null && spec.immobile.occupiesEdgeOnly) {
				    //Occupy ONLY the edge of a tile:
				    var ca = CoordAngle.GetEdgeGridCoordAngle(worldCoord, angle);
				    tileObject = ModelThread.model.GetImmobileObjectAtEdge(ca, workingLayer);

                    //Make sure this isn't blocked by one object occupying the tiles on both sides, or by a wall:
                    var row = ModelThread.model.GetImmobileObjectAtCoord(ca.coord, workingLayer);
                    var col = ModelThread.model.GetImmobileObjectAtCoord(ca.coord + (ca.angle == 90 ? new Coord(1,0) : new Coord(0,1)), workingLayer);
                    if(row != null && row == col) {
                        placeInfo.valid = false;
                        break;
                    }else{
                        if((row != null && row.wall != null) || (col != null && col.wall != null)) {
                            placeInfo.valid = false;
                            break;
                        }
                    }
                }
                else {
				    //Occupy the entire tile:
                    tileObject = ModelThread.model.GetImmobileObjectAtCoord(worldCoord, workingLayer);
                    
                    ObjectData topEdge = ModelThread.model.GetImmobileObjectAtEdge(new CoordAngle(worldCoord, 90), workingLayer);
                    ObjectData leftEdge = ModelThread.model.GetImmobileObjectAtEdge(new CoordAngle(worldCoord, 0), workingLayer);

                    // An edge object sits on this cell's 90 edge. If the footprint also covers the
                    // next cell across it on this layer, the placeable would straddle the edge.
                    if(topEdge != null) {//If there is an edge object here we need to check...
                        var adjacent90 = pair.coord + new Coord(1,0);
                        foreach(var otherCMC in edgeCoordAngles) {//To see if it blocks something being placed across it
                            if(otherCMC.coord == adjacent90) {
                                if(!otherCMC.IsOccupiesLayer(spec, workingLayer)) {//Only if that part occupies this layer, though
                                    break;
                                }else{
                                    placeInfo.valid = false;
                                    break;
                                }
                            }
                        }
                    }
                    if(leftEdge != null) {//ditto
                        var adjacent0 = pair.coord + new Coord(0,1);
                        foreach(var otherCMC in edgeCoordAngles) {
                            if(otherCMC.coord == adjacent0) {
                                if(!otherCMC.IsOccupiesLayer(spec, workingLayer)) {
                                    break;
                                }else{
                                    placeInfo.valid = false;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (tileObject == null) {
                    //Nothing's placed on this tile.
                    if (!alreadyHosted) {
                        if(existingStructure != null || !spec.hosting.CanBeHostedOnFloor()) {
                            placeInfo.valid = false;
                            break;
                        }
                    }
                    hasFloor = true;
                } else {
                    if (spec.hosting.hostedOnTop) {//If this is placed on top of the host.
                        // Uses integer halving. For example, access height 5 with water adjustment
                        // 1 gives (2 + 1) * 0.7 = 2.1.
                        placeInfo.heightOffset = (tileObject.Get<int>(Events.GetAccessHeight)/2 + (spec.hosting.hostedOnWater ? tileObject.Get<int>(Events.GetWaterHeightAdjustment) : 0)) * 0.7f;
                        //The offset from the host's position, rotated back by the host's angle.
                        placeInfo.floorHeight = tileObject.Get<Coord, float>(Events.GetSceneryHeight, (worldCoord - tileObject.Get<Coord>(Events.GetPositionCoord)).Rotate(-tileObject.Get<int>(Events.GetAngle)));
                    } else if(doOnce) {
                        placeInfo.floorHeight = tileObject.Get<Coord, float>(Events.GetSceneryHeight, (worldCoord - tileObject.Get<Coord>(Events.GetPositionCoord)).Rotate(-tileObject.Get<int>(Events.GetAngle)));
                        placeInfo.heightOffset = placeInfo.floorHeight;
                        doOnce = false;
                    }else if(placeInfo.floorHeight != tileObject.Get<Coord, float>(Events.GetSceneryHeight, (worldCoord - tileObject.Get<Coord>(Events.GetPositionCoord)).Rotate(-tileObject.Get<int>(Events.GetAngle)))) {
                        //Don't allow things to be placed across different heights
                        placeInfo.valid = false;
                        break;
                    }
                    if (!alreadyHosted || !hostedInternally) {
                        //If part of this is already on the floor, or it spans a different structure, or it can't be hosted on this one:
                        if (hasFloor || (existingStructure != null && tileObject != existingStructure || !spec.hosting.CanBeHostedOn(tileObject, existingObject, worldCoord, ref placeInfo.whyInvalid))) {
                            placeInfo.valid = false;
                            if (spec.hosting.CanBeHostedOnAtAll(tileObject)) {
                                break;
                            }else{
                                // Heights reset to 0 when this host can never accept the spec.
                                placeInfo.floorHeight = 0;
                                placeInfo.heightOffset = 0;
                                break;
                            }
                        }
                    }
                    existingStructure = tileObject;
                }
            }
        }


		// Adjacent hosting starts invalid and becomes valid once a neighbour accepts.
		if (!alreadyHosted && placeInfo.valid) {//Don't do checks if we're just building the object off site
			if (spec.hosting.hostedAdjacent != null) {
				placeInfo.valid = false;
				if (spec.hosting.hostedAdjacent.Contains("pump") && spec.hosting.hostedAdjacent.Contains("tank")) {
					placeInfo.whyInvalid = SS.Get("hostedAdjacentToPumpTank");
				} else if (spec.hosting.hostedAdjacent.Contains("tank")) {
					placeInfo.whyInvalid = SS.Get("hostedAdjacentToTank");
				}
                var hostAngles = new Dictionary<int, ObjectData>();
                
                // Uses the spec's first occupancy layer, or 0 if it defines none.
                var layer = spec.GetWithDefault(EventsSpec.GetOccupancyLayers, MainLayer)[0];

				if (spec.map.Count('d') == 0) {
					// Without 'd' cells, non-diagonal neighbours outside the footprint are
					// searched. Touching two different accepting hosts leaves valid true but
					// hostObject null.
					foreach (var coordOffset in floorCoords) {
						var worldCoord = coordOffset + coord;
						foreach (var adjacent in worldCoord.NonDiagonalAdjacents()) {
							if (!floorCoords.Contains(adjacent - coord)) {
                                var adjacentHost = GetImmobileObjectAtCoord(adjacent, layer);
								if (adjacentHost != null && spec.hosting.CanBeHostedAdjacent(adjacentHost, existingObject, worldCoord, ref placeInfo.whyInvalid)) {
									if (placeInfo.valid && placeInfo.hostObject != adjacentHost) {
										placeInfo.hostObject = null;
									} else {
										placeInfo.valid = true;
										placeInfo.hostObject = adjacentHost;
									}
								}
							}
						}
					}
				} else {
                    //Find the host on each side using the 'd' coords of the map at each angle.
                    for(var i = 0; i <= 270; i += 90) {
                        // The 'd' cells are checked at each of the four angles, and the side's
                        // single host is recorded per angle.
                        foreach(var offset in spec.map.CycleCoords(i, 'd', null)) {
                            var adjacentHost = GetImmobileObjectAtCoord(coord + offset, layer);
                            if(adjacentHost != null && spec.hosting.CanBeHostedAdjacent(adjacentHost, existingObject, coord, ref placeInfo.whyInvalid)) {
                                if(!hostAngles.ContainsKey(i)) {
                                    hostAngles[i] = adjacentHost;
                                    placeInfo.valid = true;
                                }else if(hostAngles[i] != adjacentHost) {
                                    //Different objects on the same side. Invalid!
                                    placeInfo.valid = false;
                                    break;
                                }
                            }
                        }
                    }
                    // The input angle picks one host side: angle / 90 modulo the number of sides.
                    // For example, sides 0 and 180 with angle 270 gives index 1, which is 180.
                    // With three sides, angle 0 is treated as 90.
                    if(placeInfo.valid && hostAngles.Count > 0) {
                        if(hostAngles.Count == 3 && angle == 0) {
                            angle = 90;
                        }
                        var keys = new List<int>(hostAngles.Keys);
                        var working = angle / 90 % keys.Count;
                        placeInfo.angle = keys[working];
                        placeInfo.hostObject = hostAngles[placeInfo.angle];
                        if(spec.hosting.hostedOnTop) {
                            placeInfo.heightOffset = (placeInfo.hostObject.Get<int>(Events.GetAccessHeight)/2 + (spec.hosting.hostedOnWater ? placeInfo.hostObject.Get<int>(Events.GetWaterHeightAdjustment) : 0)) * 0.7f;
                            placeInfo.floorHeight = placeInfo.hostObject.Get<Coord,float>(Events.GetSceneryHeight, placeInfo.hostObject.Get<Coord>(Events.GetPositionCoord).Rotate(-placeInfo.hostObject.Get<int>(Events.GetAngle)));
                        }
                    }else{
                        placeInfo.valid = false;
                    }
				}

			} else {
				// With no adjacency rule, the host is the last structure met, or null on plain
				// floor.
				placeInfo.hostObject = existingStructure;
			}
		}

        if(spec.immobile != null && spec.immobile.manualEdgesOccupy) {
            CheckEdges(placeInfo, spec);
        }


		if (!alreadyHosted && placeInfo.valid && spec.hosting.limitPerHost != 0) {
			var internalCount = 0;
			// Counts objects of the same spec already on the structure. For example, a limit of 2
			// with 2 present makes it invalid.
			foreach (var internalObject in existingStructure.hosting.GetObjectsHostedOnMe()) {
				if (internalObject.GetSpec() == spec) {
					internalCount++;
				}
			}
			if (internalCount >= spec.hosting.limitPerHost) {
				placeInfo.valid = false;
				placeInfo.whyInvalid = SS.Get("limitXPer", spec.hosting.limitPerHost);
			}
		}

		if (spec.map != null) {
			// Access ('c') and view ('v') cells are checked only when nothing hosts the placeable.
			if (placeInfo.hostObject == null) {
				CheckSpecialCoords(placeInfo, 'c', coord, "noAccess", spec);
				if (spec.attraction != null && spec.uglyEquipment == null && !spec.attraction.canBePlacedWhenUnviewable) {
					CheckSpecialCoords(placeInfo, 'v', coord, "noView", spec);
				}

			}
		}
		if (spec.animal != null) {
			placeInfo.instant = true; //Do not allow fish to loiter in the inventory, ever.
		}

		// Both pooled sets go back to their pools, and placeInfo holds no reference to them.
		edgeCoordAngles.ReturnToHashSetPool();
		floorCoords.ReturnToHashSetPool();

		return placeInfo;
	}

    //! Checks the edges that the spec's edge codes occupy.
    private void CheckEdges(PlaceInfo placeInfo, ObjectSpec spec) {
        foreach(var c in ImmobileData.EdgeCodes) {
            foreach(var coordOffset in spec.map.CycleCoords(placeInfo.angle, c, placeInfo.coord)) {
                Coord offset;
                int angle;
                //Look up the offset and angle of the edge this code occupies at the placed angle.
                ImmobileData.GetOffsetAndXOrZAngleForEdges((spec.GetModifiedId()), c, placeInfo.angle, out offset, out angle);

                var ca = new CoordAngle(coordOffset + offset, angle);
                //Something already occupies this edge, so don't place here.
                var edgeObj = GetImmobileObjectAtEdge(ca);
                if(edgeObj != null) {
                    placeInfo.valid = false;
                    return;
                }

                Coord dummy;
                int ourAngle = ImmobileData.GetEquivalentAngleByEdgeChar(c) + placeInfo.angle;
                // Wraps the summed angle. For example, 180 + 270 = 450 gives 90.
                if(!ImmobileData.NextCoordByCodeAngle.TryGetValue(ourAngle % 360, out dummy)) {
                    Debug.LogError("Error trying to work out next coord after adjusting for code and angle. code: {2}, angle: {0}, spec: {1}".Insert(placeInfo.angle, spec.GetModifiedId(), c));
                    return;
                }
                var workingCoord = coordOffset + offset;
                
                //Obtain the two tiles the edge is sandwiched between and check if they're the same host.
                var tileA = ModelThread.model.GetImmobileObjectAtCoord(workingCoord);
                var tileB = ModelThread.model.GetImmobileObjectAtCoord(workingCoord + dummy);

                if(tileA != null && tileA == tileB) {
                    placeInfo.valid = false;
                    return;
                }
            }
        }
    }

    //! Checks for access and guest views.
	private void CheckSpecialCoords(PlaceInfo placeInfo, char code, Coord coord, string notificationCode, ObjectSpec spec) {
		if (placeInfo.valid) {
			if (spec.map.HasAtLeastOne(code)) {
				if (spec.map.IsAccessibleCoord(this, code, placeInfo.angle, coord, false, 0)) {
					placeInfo.valid = true;
				} else {
					placeInfo.valid = false;
					placeInfo.whyInvalid = SS.Get(notificationCode);
				}
			}
		}
	}
}

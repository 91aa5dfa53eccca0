/*
 * Places objects into the park from the mouse. While hovering or dragging it shows a ghost
 * preview. It checks the spot on the model thread, then on the render thread draws footprints,
 * access arrows, attraction and range squares, and the cost text. A left click queues creation of
 * the object in the model. Hosted mobiles (no immobile part, needs a host) float under the cursor
 * and go onto the object beneath it. Multisize specs record a start coord on pointer down and pick
 * angle and size while dragging. SetCurrentSpec must run before use, and OnDeselectTool tears
 * everything down.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Profiling;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

/// <summary>
/// Singleton mouse tool whose spec, angle and ghost persist between frames, so each hover or drag
/// redraws the preview from them.
/// </summary>
public class PlaceTool : MouseTool
{
    private static PlaceTool _instance;
    /// <summary>
    /// Preview object reused across updates; UpdateGhostSpec replaces it only when the spec's VO id
    /// changes, and it is null after ClearGhostAndAttractionTiles.
    /// </summary>
    private VisualObject ghost;
    /// <summary>
    /// Visual objects currently highlighted as connectable within pump range, plus the ghost itself
    /// whenever at least one was found.
    /// </summary>
    HashSet<VisualObject> currentlyHighlighting = new HashSet<VisualObject>();
    /// <summary>
    /// True while the ghost shows desaturated materials and the enlarged scale for an invalid spot,
    /// so materials are switched only when validity changes.
    /// </summary>
    private bool currentlyDesaturated;
    public ObjectSpec currentSpec;
    /// <summary>
    /// Rotation in degrees, changed in steps of 90 and wrapped by the spec's wrap angle, which is
    /// capped at 360.
    /// </summary>
    int angle;
    private int currentPlaces;
    static string PLACE_TOOL = "PLACE_TOOL";
    /// <summary>
    /// Scale for an invalid ghost, one percent larger than normal on each axis.
    /// </summary>
    static Vector3 InvalidGhostShrink = new Vector3(1.01f, 1.01f, 1.01f);
    /// <summary>
    /// Floor tile VOs hidden under a tile-hiding ghost; tilesToShow is refilled from this set on
    /// each draw and ends up holding only those no longer covered.
    /// </summary>
    HashSet<VisualObject> hiddenTileVOs = new HashSet<VisualObject>();
    HashSet<VisualObject> tilesToShow = new HashSet<VisualObject>();
    /// <summary>
    /// Same hidden and to-show pair, for host objects hidden because the spec builds over them.
    /// </summary>
    HashSet<VisualObject> hiddenBuildOverVOs = new HashSet<VisualObject>();
    HashSet<VisualObject> buildOverVOsToShow = new HashSet<VisualObject>();
    /// <summary>
    /// Multisize drag state: downCoord is set on pointer down and finalCoord by the size chosen
    /// while dragging; both are null when no sizing is in progress.
    /// </summary>
    Coord downCoord;
    Coord finalCoord;
    /// <summary>
    /// Creates the single instance lazily on first access; the constructor is private, so this is
    /// the only way to get one.
    /// </summary>
    public static PlaceTool instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new PlaceTool();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Holds the footprint, arrow and square markers placed for the ghost on each draw.
    /// </summary>
    VOManager voManager = new VOManager(false);

    private PlaceTool()
    {
    }

    /// <summary>
    /// Reads the rotation keys first so the ghost drawn this frame already uses the new angle, then
    /// takes the hosted-mobile path for specs with no immobile part that need a host.
    /// </summary>
    public override void WhileHovering(Vector2 mousePos)
    {
        DoRotation();

        if (currentSpec.immobile == null && currentSpec.hosting != null && currentSpec.hosting.hostedOn != null)
        {
            UpdateGhostForHostedMobile(mousePos);
        }
        else
        {
            UpdateGhostForEverythingElse(GetCoordForMousePos(mousePos, currentSpec), angle, currentSpec);
        }
    }

    /// <summary>
    /// Left drag either sizes a multisize object from downCoord to the mouse, or keeps the ghost
    /// following the mouse as in hovering; middle drag only moves the floating ghost of a hosted
    /// mobile.
    /// </summary>
    public override void WhileDragging(PointerEventData eventData)
    {
        base.WhileDragging(eventData);

        if (eventData == null)
            return;

        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (currentSpec.multisize != null && downCoord != null)
            {
                // The mouse is projected onto the plane at the spec's center height, so the drag
                // is measured at the height the object sits at.
                Vector3 center = currentSpec.Get<Vector3>(EventsSpec.GetCenter);
                Coord mouseC = new Coord(Backbone.instance.control.CalculateWorldPosition(eventData.position, center.y));
                // The angle is chosen from the drag direction before the size, and GetClosestSize
                // uses it. The returned spec replaces currentSpec until placement or a right-click
                // restores originalMultiSpec.
                angle = currentSpec.multisize.ChooseAngle(downCoord, angle, mouseC);
                Tuple<ObjectSpec, Coord> chosenValues = currentSpec.multisize.GetClosestSize(downCoord, angle, mouseC);
                currentSpec = chosenValues.obj1;
                finalCoord = chosenValues.obj2;
                UpdateGhostForEverythingElse(finalCoord, angle, currentSpec);
            }
            else
            {
                DoRotation();
                if (currentSpec.immobile == null && currentSpec.hosting != null && currentSpec.hosting.hostedOn != null)
                {
                    UpdateGhostForHostedMobile(eventData.position);
                }
                else
                {
                    UpdateGhostForEverythingElse(GetCoordForMousePos(eventData.position, currentSpec), angle, currentSpec);
                }
            }
        }
        else if (eventData.button == PointerEventData.InputButton.Middle)
        {
            if (currentSpec.immobile == null && currentSpec.hosting != null && currentSpec.hosting.hostedOn != null)
            {
                UpdateGhostForHostedMobile(eventData.position);
            }
        }
    }

    /// <summary>
    /// Only multisize specs record where the press started; that coord anchors the size chosen in
    /// WhileDragging.
    /// </summary>
    public override void OnPointerDown(PointerEventData eventData)
    {
        if(currentSpec.multisize != null)
        {
            downCoord = GetCoordForMousePos(eventData.position, currentSpec);
        }
    }

    public override void OnClick(PointerEventData eventData)
    {
        // While the tool is locked every click is ignored, including the right-click that would
        // otherwise deselect it.
        if (Backbone.instance.control.IsToolLocked())
        {
            return;
        }

        if (eventData.button == PointerEventData.InputButton.Right)
        {
            // During a left drag of a multisize object, right-click cancels the sizing and
            // restores the original spec instead of leaving the tool.
            if (currentSpec.multisize != null && leftDrag)
            {
                downCoord = null;
                finalCoord = null;
                currentSpec = currentSpec.multisize.originalMultiSpec;

                UpdateGhostForEverythingElse(GetCoordForMousePos(eventData.position, currentSpec), angle, currentSpec);
            }
            else
            {
                Backbone.instance.PlaySound(SoundData.Create("deselect_tool"));
                Backbone.instance.control.currentTool = NoTool.instance;
            }
            return;
        }
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // A click without a drag has no finalCoord, so the object goes at the press coord;
            // with neither coord set nothing is placed.
            if (currentSpec.multisize != null)
            {
                if (finalCoord != null)
                {
                    PlaceEverythingElse(finalCoord);
                }
                else if (downCoord != null)
                {
                    PlaceEverythingElse(downCoord);
                }
            }
            else if (currentSpec.immobile == null && currentSpec.hosting != null && currentSpec.hosting.hostedOn != null)
            {
                PlaceHostedMobile(eventData.position);
            }
            else
            {
                PlaceEverythingElse(GetCoordForMousePos(eventData.position, currentSpec));
            }
        }
    }

    /// <summary>
    /// Keeps the floating ghost near the cursor, then asks the model whether the object under the
    /// mouse can host the spec. If it can, it highlights that object and shows the cost; otherwise
    /// it clears the hover highlight.
    /// </summary>
    void UpdateGhostForHostedMobile(Vector2 mousePos)
    {
        UpdateGhostSpec(currentSpec);
        ghost.DisableAllShadows();
        // The ghost sits 25 units back from the mouse's world point toward the camera, and its yaw
        // grows by 0.2 degrees each update so it turns slowly.
        ghost.SetPositionAndAngles(Backbone.instance.worldCamera.mouseWorldPos + GetVectorBetweenCameraAndMouse() * -25f, ghost.transform.eulerAngles + new Vector3(0, 0.2f, 0), false);
        ghost.DoAnimation(AnimationData.Create(currentSpec.fbx.GetAnimation("move")).IgnorePause());
        //Note that the following determines what is under the mouse. We want it calcualted in this world position, not what is under our ghost, hence this is not refactored.
        VisualObject selectVO = Backbone.instance.control.RayCastForVisualObject(mousePos);
        if (selectVO != null)
        {
            // Object data is read on the model thread; the highlight and UI text are changed only
            // inside the RenderThread callback.
            ModelThread.Do(PLACE_TOOL, delegate
            {
                ObjectData o = selectVO.GetAssignedObjectData();
                RenderThread.Do(PLACE_TOOL, delegate
                {
                    if (o != null && currentSpec.hosting.CanBeHostedOn(o, null))
                    {
                        ShowHostedMobileHover(o, selectVO);
                        int cost = ModelThread.model.costData.GetCost(currentSpec, o);
                        if (cost > 0)
                        {
                            StringBuilder contexts = new StringBuilder();
                            currentSpec.Do(EventsSpec.AddContext, contexts);
                            // Context text is the money string, then the upper-cased label for the
                            // spec's modified id, then any text the spec appends through
                            // AddContext.
                            Backbone.instance.gameUI.gameBar.Context(Utility.GetMoneyString(cost) + " - " + SS.Get(currentSpec.GetModifiedId()).ToUpper() + contexts.ToString());
                        }
                        else
                        {
                            Backbone.instance.gameUI.gameBar.Context(string.Empty);
                        }
                    }
                    else
                    {
                        HideHostedMobileHover();
                    }
                });
            });
        }
        else
        {
            HideHostedMobileHover();
        }
    }

    /// <summary>
    /// In orthographic mode all view rays are parallel, so the camera's forward direction is used.
    /// Otherwise this is the unit vector from the camera to the mouse's world point. The setting
    /// defaults to perspective.
    /// </summary>
    public static Vector3 GetVectorBetweenCameraAndMouse()
    {
        string cameraPreference = GlobalSave.instance.GetGenericSetting<string>("cameraMode", "perspective");
        if(cameraPreference == "orthographic")
        {
            return Backbone.instance.worldCamera.cameraInstance.transform.rotation * Vector3.forward;
        }
        else
        {
            return (Backbone.instance.worldCamera.mouseWorldPos - Backbone.instance.worldCamera.cameraInstance.transform.position).normalized;
        }
    }

    /// <summary>
    /// Host object currently highlighted under a hosted-mobile ghost, or null.
    /// </summary>
    private VisualObject currentlyHovering;
    public void ShowHostedMobileHover(ObjectData o, VisualObject selectVO)
    {
        // The callback can arrive after another tool was chosen, so the highlight is cleared
        // rather than shown.
        if(Backbone.instance.control.currentTool != instance)
        {
            HideHostedMobileHover();
            return;
        }
        // Same object as the last update: keeps the existing highlight instead of removing and
        // re-adding it.
        if(currentlyHovering == selectVO)
        {
            return;
        }
        HideHostedMobileHover();
        currentlyHovering = selectVO;
        Backbone.instance.gameUI.highlightManager.AddHighlight(currentlyHovering, true, 0);
    }
    void HideHostedMobileHover()
    {
        if(currentlyHovering != null)
        {
            Backbone.instance.gameUI.highlightManager.RemoveHighlight(currentlyHovering, true);
            currentlyHovering = null;
        }
    }


    /// <summary>
    /// A rotatable spec keeps the current angle, wrapped to its own wrap angle; e.g. angle 270 with
    /// wrap angle 180 becomes 90. A non-rotatable spec resets the angle to 0.
    /// </summary>
    internal void SetCurrentSpec(ObjectSpec objectSpec)
    {
        currentSpec = objectSpec;
        if (!currentSpec.Get<bool>(EventsSpec.IsRotatable))
        {
            angle = 0;
        }
        else
        {
            int wrapAngle = Mathf.Min(currentSpec.Get<int>(EventsSpec.GetWrapAngle), 360); //For itempen large, carousel etc we don't want to wrap at 180. But it needs to wrap at 360 or stairs won't work.
            angle = Utility.Mod(angle, wrapAngle);
        }
    }

    private void PlaceHostedMobile(Vector2 mousePos)
    {
        currentPlaces += 1;
        //Note that the following determines what is under the mouse. We want it calcualted in this world position, not what is under our ghost, hence this is not refactored.
        VisualObject selectVO = Backbone.instance.control.RayCastForVisualObject(mousePos);
        if (selectVO == null)
            return;
        // Host data is read and the object created on the model thread; the saved counter is
        // bumped afterwards on the render thread, and only when the host had object data.
        ModelThread.Do(delegate
        {
            ObjectData o = selectVO.GetAssignedObjectData();
            if (o != null)
            {
                ModelThread.model.CreatePlaceableOnHost(o, currentSpec);
                RenderThread.Do(delegate
                {
                    GlobalSave.instance.AddValue("animals_purchased", false);
                });
            }
        });
    }

    private void PlaceEverythingElse(Coord placeCoord)
    {
        // Spec and angle are copied into locals so the queued model work uses the values at click
        // time, not whatever currentSpec and angle hold when it runs.
        ObjectSpec spec = currentSpec;
        int angleToUse = angle;
        ModelThread.Do(() => ModelThread.model.CreatePlaceableAtCoord(placeCoord, spec, angleToUse, false));

        // After a multisize placement the tool returns to the original spec and forgets the chosen
        // size, so the next drag starts fresh.
        if(spec.multisize != null)
        {
            currentSpec = currentSpec.multisize.originalMultiSpec;
            finalCoord = null;
        }
    }

    /// <summary>
    /// Recycles the ghost and clears the markers. Hidden tiles, build-over hosts and highlights are
    /// restored separately in OnDeselectTool.
    /// </summary>
    public void ClearGhostAndAttractionTiles()
    {
        if (ghost != null)
        {
            ghost.Recycle();
            ghost = null;
            currentlyDesaturated = false;
        }

        voManager.Clear();
        
    }

    /// <summary>
    /// Validity and attraction coords are computed on the model thread, then drawing is queued on
    /// the render thread with those results. Attraction coords are fetched only when the spot has
    /// no host object.
    /// </summary>
    public void UpdateGhostForEverythingElse(Coord coord, int a, ObjectSpec spec)
    {
        ModelThread.Do(PLACE_TOOL, delegate
        {
            //This needs to be moved inside the threaded block, otherwise the model is set to each place coord, which is not what we want (to query the UI)
            Model.PlaceInfo placeInfo = ModelThread.model.IsPlaceValid(coord, spec, a);
            IEnumerable<CoordHeight> attractionCoords = null;
            if (placeInfo.hostObject == null)
            {
                attractionCoords = spec.Get<Coord, int, Model, IEnumerable<CoordHeight>>(Events.GetHighlightCoords, coord, angle, ModelThread.model);
            }
            RenderThread.Do(PLACE_TOOL, delegate
            {
                DrawPlaceableGhostAtCoord(spec, coord, placeInfo, attractionCoords);
            });
        });
    }

    /// <summary>
    /// Applies one validity result to the ghost and its markers. Before drawing, every hidden tile
    /// and build-over VO goes into the to-show sets. Each one still covered during this draw is
    /// taken out again, so only the ones left are shown at the end.
    /// </summary>
    public void DrawPlaceableGhostAtCoord(ObjectSpec spec, Coord c, Model.PlaceInfo placeInfo, IEnumerable<CoordHeight> attractionCoords)
    {
        // Results can arrive after another tool was chosen, so nothing is drawn then.
        if(Backbone.instance.control.currentTool != instance)
        {
            return;
        }

        tilesToShow.UnionWithNoAlloc(hiddenTileVOs);
        buildOverVOsToShow.UnionWithNoAlloc(hiddenBuildOverVOs);
        UpdateGhostSpec(spec);
        // A valid spot restores normal materials and scale, but only if the ghost was desaturated.
        if (placeInfo.valid)
        {
            if (currentlyDesaturated)
            {
                ghost.SwitchToDefaultMaterials(false);
                ghost.SetScale(Vector3.one, false);
                currentlyDesaturated = false;
            }

            if(spec.hosting.buildOver != null) //We don't want to hide the VO if we are not placing on a host.
            {
                // The host is hidden only when the spec's build-over tags share at least one tag
                // with the host's host tags.
                if (placeInfo.hostObject != null && spec.hosting.buildOver.ContainsOneOf(placeInfo.hostObject.GetSpec().hosting.hostTags))
                {
                    VisualObject v = placeInfo.hostObject.GetVisualObject();
                    if (v != null)
                    {
                        // Already hidden: removing it from the to-show set keeps it hidden after
                        // this draw.
                        if (!hiddenBuildOverVOs.Contains(v))
                        {
                            v.Hide();
                            hiddenBuildOverVOs.Add(v);
                        }
                        else
                        {
                            buildOverVOsToShow.Remove(v);
                        }
                    }
                }
            }
        }
        else if(!currentlyDesaturated)
        {
            ghost.SwitchToDesaturatedMaterials();
            ghost.SetScale(InvalidGhostShrink, false);
            currentlyDesaturated = true;
        }

        // Height offset and yaw come from placeInfo, which can differ from the requested coord and
        // angle.
        ghost.SetPositionAndAngles(c.ToVector() + new Vector3(0, placeInfo.heightOffset, 0), new Vector3(0, placeInfo.angle, 0), false);
        if (spec.immobile != null)
        {
            ObjectSpec accessArrow = Backbone.instance.store.allObjectSpecs["accessArrow"];
            // An access arrow goes on each map cell coded 'c', turned with the placement angle.
            foreach (CoordAngle ca in spec.map.CycleCoordsWithAngle(placeInfo.angle, new char[] { 'c' }, null))
            {
                voManager.PlaceVO(accessArrow, c + ca.coord, ca.angle);
            }
            if (!spec.immobile.occupiesEdgeOnly)
            {
                // Cells coded 'x' or 's' at the placement angle get footprint squares at
                // floorHeight, in the valid or invalid style.
                HashSet<Coord> occupiedCoords = spec.map.GetCoords(placeInfo.angle, new char[] { 'x', 's' });
                if (occupiedCoords != null && occupiedCoords.Count > 0)
                {
                    ObjectSpec footPrint;
                    if (placeInfo.valid)
                    {
                        footPrint = Backbone.instance.store.allObjectSpecs["footprintSquareValid"];
                    }
                    else
                    {
                        footPrint = Backbone.instance.store.allObjectSpecs["footprintSquareInvalid"];
                    }

                    foreach (Coord occupiedC in occupiedCoords)
                    {
                        voManager.PlaceVO(footPrint, (c + occupiedC).ToVector() + new Vector3(0, placeInfo.floorHeight, 0));
                    }


                    // Tile-hiding specs hide the floor tile under each occupied cell, using the
                    // same keep-or-show pattern as build-over hosts.
                    if (spec.Get<bool>(EventsSpec.IsTileHider))
                    {
                        foreach (Coord occupiedC in occupiedCoords)
                        {
                            if (ModelThread.model.floorObjectByCoord.TryGetValue(c + occupiedC, out ObjectData tile))
                            {
                                VisualObject occupiedVO = tile.GetVisualObject();
                                if (!hiddenTileVOs.Contains(occupiedVO))
                                {
                                    occupiedVO.Hide();
                                    hiddenTileVOs.Add(occupiedVO);
                                }
                                else
                                {
                                    tilesToShow.Remove(occupiedVO);
                                }
                            }
                        }
                    }
                }
                occupiedCoords.ReturnToHashSetPool();
            }

            // Tiles and hosts no longer covered are shown again and dropped from the hidden sets,
            // then the to-show sets are emptied for the next draw.
            foreach (VisualObject visualObject in tilesToShow)
            {
                ShowSunkenTile(visualObject);
                hiddenTileVOs.Remove(visualObject);
            }
            tilesToShow.Clear();

            foreach (VisualObject visualObject in buildOverVOsToShow)
            {
                visualObject.Show();
                hiddenBuildOverVOs.Remove(visualObject);
            }
            buildOverVOsToShow.Clear();
        }

        if (attractionCoords != null)
        {
            ObjectSpec attractionSquareSpec = Backbone.instance.store.allObjectSpecs["attractionSquare"];

            foreach (CoordHeight coord in attractionCoords)
            {
                voManager.PlaceVO(attractionSquareSpec, coord);
            }
        }
        // A nonzero pump range draws range squares around the spec's 'x' cells and highlights
        // connectable objects inside it; a zero range removes those highlights.
        int range = spec.Get<int>(EventsSpec.GetPumpRange);
        if(range != 0)
        {
            ObjectSpec rangeSquareSpec = Backbone.instance.store.allObjectSpecs["rangeSquare"];
            HashSet<Coord> foorCoordsMaybeRotated = spec.map.GetCoords(placeInfo.angle, 'x');

            HashSet<Coord> rangeCoords = Coord.GetCoordsWithinRange(foorCoordsMaybeRotated, c, range);

            // The rotated footprint goes back to the pool once the range set has been built from
            // it.
            foorCoordsMaybeRotated.ReturnToHashSetPool();
            // Range squares must be placed before HighlightTanksAndPumps, because that method
            // returns rangeCoords to the pool after its model-thread pass.
            foreach (Coord coord in rangeCoords)
            {
                voManager.PlaceVO(rangeSquareSpec, coord);
            }
            HighlightTanksAndPumps(rangeCoords);
        }
        else
        {
            RemoveTankAndPumpHighlights();
        }
        
        // Ends the marker pass for this draw, after every PlaceVO call above.
        voManager.Finish();
        // Cost depends on the host object, so the same spec can show different prices; a cost of
        // zero or less clears the context text.
        int cost = ModelThread.model.costData.GetCost(spec, placeInfo.hostObject);
        if (cost > 0)
        {
            StringBuilder pumpContexts = new StringBuilder();
            currentSpec.Do(EventsSpec.AddContext, pumpContexts);
            Backbone.instance.gameUI.gameBar.Context(Utility.GetMoneyString(cost) + " - " + SS.Get(spec.GetModifiedId()).ToUpper() + pumpContexts.ToString());
        }
        else
        {
            Backbone.instance.gameUI.gameBar.Context(string.Empty);
        }
    }

    
    /// <summary>
    /// Shows every hidden tile and build-over VO and empties both sets; runs when the tool is
    /// deselected.
    /// </summary>
    private void ShowSunkenTilesAndBuildOvers()
    {
        foreach (VisualObject vo in hiddenTileVOs)
        {
            ShowSunkenTile(vo);
        }
        hiddenTileVOs.Clear();
        foreach (VisualObject vo in hiddenBuildOverVOs)
        {
            vo.Show();
        }
        hiddenBuildOverVOs.Clear();
    }

    /// <summary>
    /// A tile stays hidden if the immobile object now at its coord is a tile hider with an 'x' or
    /// 's' cell there. Tiles with no object data or no coord are left as they are.
    /// </summary>
    private void ShowSunkenTile(VisualObject vo)
    {
        if (vo.GetAssignedObjectData() == null)
        {
            return;
        }
        Coord c = vo.GetAssignedObjectData().Get<Coord>(Events.GetPositionCoord);
        if (c != null)
        {
            ObjectData o = ModelThread.model.GetImmobileObjectAtCoord(c);
            if (o == null || !o.GetSpec().Get<bool>(EventsSpec.IsTileHider) || !o.map.IsCoordAnyOfTheseCodes(c, 'x', 's'))
            {
                vo.Show();
            }
        }
    }

    /// <summary>
    /// On the model thread, gathers the visible objects in range that the current spec can connect
    /// to, adding the ghost when at least one is found. The render thread then swaps highlights
    /// only if this set differs from the current one, so an unchanged range is not re-highlighted
    /// on every draw.
    /// </summary>
    private void HighlightTanksAndPumps(HashSet<Coord> rangeCoords)
    {
        ModelThread.Do(delegate
        {
            HashSet<VisualObject> nextCurrentlyHighlighting = new HashSet<VisualObject>();
            foreach(Coord coord in rangeCoords)
            {
                ObjectData o = ModelThread.model.GetImmobileObjectAtCoord(coord);
                if (o != null)
                {
                    if(currentSpec.Get<ObjectData, bool>(EventsSpec.CanConnectTo, o))
                    {
                        VisualObject v = o.GetVisualObject();
                        if (v != null)
                        {
                            nextCurrentlyHighlighting.Add(v);
                        }
                    }
                }
            }
            // rangeCoords is returned to the pool here, so the caller must have finished with it
            // before this work runs.
            rangeCoords.ReturnToHashSetPool();
            if(nextCurrentlyHighlighting.Count > 0)
            {
                nextCurrentlyHighlighting.Add(ghost);
            }
            RenderThread.Do(delegate
            {
                // Skips the update if another tool took over while the model work was queued.
                if (Backbone.instance.control.currentTool != this)
                {
                    return;
                }

                if (!nextCurrentlyHighlighting.SetEquals(currentlyHighlighting))
                {
                    foreach (VisualObject visualObject in currentlyHighlighting)
                    {
                        Backbone.instance.gameUI.highlightManager.RemoveHighlight(visualObject, false);
                    }

                    currentlyHighlighting = nextCurrentlyHighlighting;

                    foreach (VisualObject visualObject in currentlyHighlighting)
                    {
                        Backbone.instance.gameUI.highlightManager.AddHighlight(visualObject, false, 1);
                    }
                }
            });
        });
    }

    

    /// <summary>
    /// Builds a new ghost only when there is none or the spec's VO id differs. A replacement ghost
    /// starts with normal materials, so the desaturated flag is reset along with it.
    /// </summary>
    void UpdateGhostSpec(ObjectSpec spec)
    {
        if (ghost == null || ghost.voId != spec.Get<string>(EventsSpec.GetVOID))
        {
            if (ghost != null)
            {
                ghost.Recycle();
                currentlyDesaturated = false;
            }
            ghost = VisualObject.CreateVO(spec);
            ghost.SetIsGhost();
            // Physics raycasts ignore a disabled collider, so the ghost does not block picking
            // what lies beneath it.
            ghost.boxCollider.enabled = false;
        }
    }


    /// <summary>
    /// Projects the mouse onto the plane at the spec's center height. If the object under the
    /// cursor can host the spec and reports a scenery height there, it re-projects at that height.
    /// It keeps that result only when some grid layer, searched from the top, has that host at the
    /// new coord. The rotated horizontal center offset is then subtracted, giving the origin coord.
    /// </summary>
    Coord GetCoordForMousePos(Vector3 mousePos, ObjectSpec spec)
    {
        Vector3 center = spec.Get<Vector3>(EventsSpec.GetCenter);

        Vector3 placePosition = Backbone.instance.control.CalculateWorldPosition(mousePos, center.y);
        Coord placeCoord = new Coord(placePosition);

        ObjectData mouseOverHost = null;
        VisualObject hostVO = Backbone.instance.control.RayCastForVisualObject(mousePos);
        if(hostVO != null)
        {
            mouseOverHost = hostVO.GetAssignedObjectData();
            if (mouseOverHost != null)
            {
                if (!spec.hosting.CanBeHostedOnAtAll(mouseOverHost))
                {
                    mouseOverHost = null;
                }
            }
            
        }

        if (mouseOverHost != null)
        {
            // The place coord is made relative to the host's position and rotated by minus the
            // host's angle, so the height lookup uses the host's own unrotated layout.
            float height = mouseOverHost.Get<Coord, float>(Events.GetSceneryHeight, (placeCoord - mouseOverHost.Get<Coord>(Events.GetPositionCoord)).Rotate(-1 * mouseOverHost.Get<int>(Events.GetAngle)));

            if (height != 0)
            {
                Vector3 placePositionAlternate = Backbone.instance.control.CalculateWorldPosition(mousePos, height);
                placeCoord = new Coord(placePositionAlternate);

                foreach (int layer in ModelThread.model.gridByLayer.Keys.OrderByDescending(i => i))
                {
                //Only return if we are over the mouse-over-host. Hitting a top layer Visual Object and returning that would break the tools.
                    if (ModelThread.model.GetImmobileObjectAtCoord(placeCoord, layer) == mouseOverHost)
                    {
                        placePosition = placePositionAlternate;
                        break;
                    }
                }
            }
        }
        // E.g. a center of (1, y, 0) at angle 90 rotates to (0, 0, -1), so a position of (5, 0, 5)
        // becomes (5, 0, 6) before it is turned into a coord.
        return new Coord(placePosition - (Quaternion.Euler(0, angle, 0) * center.SetY(0)));
    }

    /// <summary>
    /// Undoes everything the tool left in the scene and UI: ghost and markers, host hover, pump
    /// highlights, hidden tiles and build-over hosts, and the context text. It also turns bubble
    /// interaction back on, which OnSelectTool had turned off.
    /// </summary>
    public override void OnDeselectTool()
    {
        ClearGhostAndAttractionTiles();
        HideHostedMobileHover();
        RemoveTankAndPumpHighlights();
        downCoord = null;
        Backbone.instance.gameUI.gameBar.Context(string.Empty);
        ShowSunkenTilesAndBuildOvers();
        Backbone.instance.worldUI.SetBubblesInteractable(true);
    }

    private void RemoveTankAndPumpHighlights()
    {
        foreach (VisualObject visualObject in currentlyHighlighting)
        {
            Backbone.instance.gameUI.highlightManager.RemoveHighlight(visualObject, false);
        }

        currentlyHighlighting.Clear();
    }

    /// <summary>
    /// Bubbles are made non-interactive while placing; OnDeselectTool turns them back on.
    /// </summary>
    public override void OnSelectTool()
    {
        Backbone.instance.worldUI.SetBubblesInteractable(false);
    }

    /// <summary>
    /// For rotatable specs, scroll turns the angle by 90 degrees in the direction of the scroll and
    /// is not passed on to the base handler. With no event data or a non-rotatable spec, the base
    /// handler gets the event.
    /// </summary>
    public override void OnScroll(PointerEventData eventData)
    {
        if (eventData == null)
        {
            base.OnScroll(eventData);
            return;
        }
        if (!currentSpec.Get<bool>(EventsSpec.IsRotatable))
        {
            angle = 0;
            base.OnScroll(eventData);
            return;
        }

        int wrapAngle = Mathf.Min(currentSpec.Get<int>(EventsSpec.GetWrapAngle), 360); //For itempen large, carousel etc we don't want to wrap at 180. But it needs to wrap at 360 or stairs won't work.

        if (eventData.scrollDelta.y < 0)
        {
            angle = Utility.Mod(angle - 90, wrapAngle);
            PlayRotateSound();
        }
        else if (eventData.scrollDelta.y > 0)
        {
            // E.g. with wrap angle 180, angle 90 plus 90 gives Mod(180, 180) = 0.
            angle = Utility.Mod(angle + 90, wrapAngle);
            PlayRotateSound();
        }
    }

    /// <summary>
    /// Runs on each hover and left drag; it turns the angle by 90 degrees when IsKeyDown reports a
    /// rotate key, and forces 0 for non-rotatable specs.
    /// </summary>
    void DoRotation()
    {
        if (!currentSpec.Get<bool>(EventsSpec.IsRotatable))
        {
            angle = 0;
            return;
        }
        //Clockwise and anticlockwise are switched around because our camera starts facing backwards looking at the park.
        int wrapAngle = Mathf.Min(currentSpec.Get<int>(EventsSpec.GetWrapAngle), 360); //For itempen large, carousel etc we don't want to wrap at 180. But it needs to wrap at 360 or stairs won't work.
        if (Backbone.instance.control.IsKeyDown(Control.Key.ROTATE_ANTICLOCKWISE))
        {
            PlayRotateSound();
            angle = Utility.Mod(angle - 90, wrapAngle);
        }
        else if (Backbone.instance.control.IsKeyDown(Control.Key.ROTATE_CLOCKWISE))
        {
            PlayRotateSound();
            angle = Utility.Mod(angle + 90, wrapAngle);
        }
    }

    public void PlayRotateSound()
    {
        Backbone.instance.PlaySound("rotate_tool");
    }

    /// <summary>
    /// False when no spec has been set yet.
    /// </summary>
    internal bool CurrentSpecHasSpec(string tag)
    {
        return currentSpec != null && currentSpec.HasSpec(tag);
    }
}

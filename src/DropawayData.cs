/*
 * Shrinks or hides an object when the camera looks across it, judged from which of its eight
 * neighbouring grid cells count as floor. A floor change arrives in two phases:
 * PreFloorGridUpdated marks every cached neighbour result stale, then FloorGridUpdated recomputes
 * them through UpdateFloorCheck. It then asks the render thread for the camera's quarter flags,
 * which come back to the model thread through CameraUpdated. CameraUpdated drops the object if any
 * floor neighbour lies in a flagged direction and returns it otherwise. When the spec or
 * first-person mode makes the object manual, the camera path is skipped and only SetDropped
 * changes the state.
 */
using System.Collections.Generic;
using UnityEngine;

public class DropawayData: ObjectDataChild {

    bool debug;

    DropawaySpec spec;

    /// <summary>
    /// Model-side drop state, flipped before the render-thread work runs so repeated Dropaway or
    /// Return calls do nothing; the render thread puts it back if no visual object exists yet.
    /// </summary>
    bool currentlyDropped;

    /// <summary>
    /// Keyed by neighbour offset: true once isFloor holds a current answer for it, set back to
    /// false by PreFloorGridUpdated.
    /// </summary>
    Dictionary<Coord, bool> hasCalculated = new Dictionary<Coord, bool>();
    /// <summary>
    /// Keyed by neighbour offset, not by world cell: whether that neighbour counts as floor.
    /// </summary>
    Dictionary<Coord, bool> isFloor = new Dictionary<Coord, bool>();

    /// <summary>
    /// True while first-person mode is on; like spec.manual it blocks the camera path and lets
    /// SetDropped act.
    /// </summary>
    bool manual;

    static Coord PositiveX = new Coord(1,0);
    static Coord PositiveXZ = new Coord(1,1);
    static Coord PositiveZ = new Coord(0,1);
    static Coord PositiveZNegativeX = new Coord(-1,1);
    static Coord NegativeX = new Coord(-1,0);
    static Coord NegativeXZ = new Coord(-1,-1);
    static Coord NegativeZ = new Coord(0,-1);
    static Coord NegativeZPositiveX = new Coord(1,-1);
    /// <summary>
    /// Goes round counter-clockwise from +X, reading the second component as Z; CameraUpdated pairs
    /// each straight neighbour with one quarter and each diagonal with the two quarters beside it.
    /// </summary>
    static List<Coord> CheckCoords = new List<Coord>{PositiveX, PositiveXZ, PositiveZ, PositiveZNegativeX, NegativeX, NegativeXZ, NegativeZ, NegativeZPositiveX};

    FadeManager.FadeSet fs;

    public override void RegisterCallbacks(){
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo<bool[]>(this, Events.CameraUpdated, CameraUpdated);
        o.RegisterDo(this, Events.FloorGridUpdated, FloorGridUpdated);
        o.RegisterDo(this, Events.PreFloorGridUpdated, PreFloorGridUpdated);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);

        spec = o.GetSpec().dropaway;
    }

    void PostAssignToGameScene(){
        RenderThread.Do(()=>{
            // This local shadows the field and only carries the dropdown value to SetDropped,
            // which ignores it unless the object is manual.
            bool currentlyDropped = SingletonPrefab<Backbone>.instance.gameUI.topRightBar.currentDropdownValue;
            ModelThread.Do(()=>{
                SetDropped(currentlyDropped);
            });

            GetLatestQuartersAndUpdate();
        });
    }

    /// <summary>
    /// Marking every entry stale first means that, during the following recalculation, a
    /// neighbouring dropaway object's GetIsFloor recomputes instead of returning an answer based on
    /// the old grid.
    /// </summary>
    void PreFloorGridUpdated(){
        if (spec.manual){
            return;
        }
        foreach(Coord check in CheckCoords){
            hasCalculated[check] = false;
        }
    }

    void FloorGridUpdated(){
        if (spec.manual){
            return;
        }
        UpdateFloorChecks();
    }

    void UpdateFloorChecks(){
        foreach(Coord check in CheckCoords){
            UpdateFloorCheck(check);
        }
        RenderThread.Do(()=>{
            GetLatestQuartersAndUpdate();
        });
    }

    void GetLatestQuartersAndUpdate(){
        bool[] quarters = SingletonPrefab<Backbone>.instance.worldCamera.GetOldQuarters();
        if (quarters != null){
            ModelThread.Do(()=>{
                CameraUpdated(quarters);
            });
        }
    }

    /// <summary>
    /// A cell that is not floor gives false, a bare floor tile true, an entrance false, another
    /// dropaway object its own answer for the same offset, and any other immobile true; the result
    /// stays cached until the next PreFloorGridUpdated.
    /// </summary>
    void UpdateFloorCheck(Coord check){
        bool calc;
        if (hasCalculated.TryGetValue(check, out calc) && calc){
            return;
        }
        Coord position = o.Get<Coord>(Events.GetPositionCoord);
        // Example: at position (4,7), NegativeXZ checks cell (3,6).
        Coord adjustedCheck = check + position;
        if (!o.model.IsFloor(adjustedCheck)){
            isFloor[check] = false;
            o.VisualObjectDebugString("HardFalseNothing", check == PositiveZ);
        } else {
            ObjectData immo = o.model.GetImmobileObjectAtCoord(adjustedCheck, 0);
            if (immo == null){
                isFloor[check] = true;
                o.VisualObjectDebugString("HardTrueTile", check == PositiveZ);
            } else if (immo.entrance != null){
                isFloor[check] = false;
                o.VisualObjectDebugString("HardFalseEntrance", check == PositiveZ);
            } else if (immo.dropaway != null){
                // Asks the neighbour about the same direction, so a row of dropaway objects
                // chains: from A at (0,0), +X reaches B at (1,0), which then classifies (2,0).
                isFloor[check] = immo.dropaway.GetIsFloor(check);
                o.VisualObjectDebugString("Soft"+isFloor[check]+"Wall", check == PositiveZ);
            } else {
                isFloor[check] = true;
                o.VisualObjectDebugString("HardTrueSomething", check == PositiveZ);
            }
        }
        hasCalculated[check] = true;
    }

    public void FirstPersonMode(bool value){
        //value is true if firstPersonMode
        if (value){
            // manual is set before SetDropped(false) because SetDropped only acts while manual is
            // true.
            manual = true;
            SetDropped(false);
        } else {
            // manual is cleared first, so the dropdown value reaches only spec-manual objects, and
            // camera-driven ones are re-evaluated from the latest quarters.
            manual = false;
            SetDropped(SingletonPrefab<Backbone>.instance.gameUI.topRightBar.currentDropdownValue);
            RenderThread.Do(()=>{
                GetLatestQuartersAndUpdate();
            });
        }
    }

    internal void SetDropped(bool value){
        if (spec.manual || manual){
            if (value){
                Dropaway();
            } else {
                Return();
            }
        }
    }

    /// <summary>
    /// Private, yet called by a neighbouring DropawayData from its UpdateFloorCheck; it recomputes
    /// when the entry is missing or stale.
    /// </summary>
    bool GetIsFloor(Coord check){
        bool calc;
        if (!hasCalculated.TryGetValue(check, out calc) || !calc){
            UpdateFloorCheck(check);
        }
        return isFloor[check];
    }

    void CameraUpdated(bool[] quarters){
        if (spec.manual || manual){
            return;
        }
        // +X is checked as the sign that the entries exist; quarters must hold at least four
        // flags.
        if (isFloor.ContainsKey(PositiveX)){
            // Example: a floor cell at +X+Z drops the object only when quarters[0] and quarters[3]
            // are both true, while a floor cell at +X needs quarters[0] alone.
            if (
                (isFloor[PositiveX] && quarters[0]) ||
                (isFloor[PositiveXZ] && quarters[0] && quarters[3]) ||
                (isFloor[PositiveZ] && quarters[3]) ||
                (isFloor[PositiveZNegativeX] && quarters[3] && quarters[2]) ||
                (isFloor[NegativeX] && quarters[2]) ||
                (isFloor[NegativeXZ] && quarters[2] && quarters[1]) ||
                (isFloor[NegativeZ] && quarters[1]) ||  
                (isFloor[NegativeZPositiveX] && quarters[1] && quarters[0])
            ){
                Dropaway();
            } else {
                Return();
            }
        }
    }

    /// <summary>
    /// The visual change is queued to the render thread; with disappear set it hides the visual,
    /// otherwise it scales it from 1 to spec.scaleTo.
    /// </summary>
    void Dropaway(){
        if (!currentlyDropped){
            currentlyDropped = true;
            RenderThread.Do(()=>{
                VisualObject vo = o.fbx.GetVisualObject();
                if (vo != null){
                    if (spec.disappear){
                        vo.Hide();
                    } else {
                        TransformationManager tm = SingletonPrefab<Backbone>.instance.gameScene.transformationManager;
                        List<VisualObject> vos = new List<VisualObject>();
                        vos.Add(vo);
                        tm.ShrinkFromTo(vos,0.1f,1f,spec.scaleTo, null);
                    }
                } else {
                    // No visual object yet: clearing the flag lets a later Dropaway try again.
                    currentlyDropped = false;
                }
            });
        }
    }

    void Return(){
        if (currentlyDropped){
            currentlyDropped = false;
            RenderThread.Do(()=>{
                VisualObject vo = o.fbx.GetVisualObject();
                if (vo != null){
                    if (spec.disappear){
                        vo.Show();
                    } else {
                        TransformationManager tm = SingletonPrefab<Backbone>.instance.gameScene.transformationManager;
                        List<VisualObject> vos = new List<VisualObject>();
                        vos.Add(vo);
                        tm.ShrinkFromTo(vos,0.1f, spec.scaleTo, 1f, null);
                    }
                } else {
                    currentlyDropped = true;
                }
            });
        }
    }

    /// <summary>
    /// Resets the state and empties both caches without touching the visual, so after re-adding,
    /// every neighbour is recalculated on demand.
    /// </summary>
    void RemovedFromGameWorld(){
        currentlyDropped = false;
        isFloor.Clear();
        hasCalculated.Clear();
    }

}

public class DropawaySpec: AbstractObjectSpec {

    public bool debug;

    /// <summary>
    /// Scale kept while dropped when disappear is false; 1 is full size.
    /// </summary>
    public float scaleTo = 0.4f;

    /// <summary>
    /// When true, only SetDropped changes the drop state, and floor and camera events are ignored.
    /// </summary>
    public bool manual;

    public bool disappear;

    public override void Load(ObjectSpec spec){
        spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
    }

    public override void CreateData(ObjectData o){
        if (o.dropaway == null){
            o.dropaway = new DropawayData();
        }
    }

    List<StickerData> GetStickers(Model m){
        List<StickerData> val = new List<StickerData>();
        val.Add(new StickerData("dropdownwalls", "", SS.Get("dropawaySticker", SS.Get("partitionToggleTooltip")), Utility.ColorFromHex(0x65c0ffffL),200));
        return val;
    }

}

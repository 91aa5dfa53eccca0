/*
 * Sends a contained eel into a cave that shares its host and keeps it there for a while.
 * HostUpdated scans the host's hosted objects for one whose animal stats mark a cave. DoMovement
 * swims the eel to that cave's interaction point, and the SitInCave callback snaps it into place
 * and starts its stay.
 */
using UnityEngine;

public class EelMovementData: ObjectDataChild {

    /// <summary>
    /// Ticks left, reduced by game speed: 1000 while swimming, 5000 once seated; at zero or below a
    /// new swim starts.
    /// </summary>
    public int currentlyInCave;

    EelMovementSpec spec;

    /// <summary>
    /// 0 means no cave; if several hosted objects are caves, the last one found is kept.
    /// </summary>
    int caveUID;

    public override void RegisterCallbacks(){
        // When the spec lacks eel movement, the data removes itself and registers nothing.
        if (CheckForSpec()){
            return;
        }
        o.RegisterDo(this,Events.PostLoad, PostLoad);
        o.RegisterDo(this,Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo<ObjectData>(this,Events.AfterBeingDetached, AfterBeingDetached);
        o.RegisterDo(this,Events.DoMovement, DoMovement);
        o.RegisterDo(this, Events.HostUpdated, HostUpdated);
        o.RegisterDo<int>(this, Events.SitInCave, SitInCave);
        spec = o.GetSpec().contained.eelMovement;
    }

    void AfterBeingDetached(ObjectData oldHostObject){
        currentlyInCave = 0;
        caveUID = 0;
    }

    void PostLoad(){
        CheckForSpec();
    }

    bool CheckForSpec(){
        if (o.GetSpec().contained.eelMovement == null){
            o.contained.eelMovement = null;
            return true;
        }
        return false;
    }

    void PostAssignToGameScene(){
        if (currentlyInCave > 0 && caveUID > 0){
            SetInCaveVisual();
        }
    }

    void HostUpdated(){
        CheckForCave();
    }

    void CheckForCave(){
        caveUID = 0;
        if (o.hosting.hostObject != null){
            foreach(ObjectData child in o.hosting.hostObject.hosting.GetObjectsHostedOnMe()){
                AnimalStats st = child.Get<AnimalStats>(Events.GetAnimalStats);
                if (st != null && st.isCave != null){
                    caveUID = child.uid;
                }
            }
        }
    }

    void DoMovement(){
        if (!IsThereCave()){
            currentlyInCave = 0;
            return;
        }
        if (currentlyInCave > 0){
            // Example: at game speed 2, a 5000 stay lasts 2500 DoMovement calls.
            currentlyInCave -= ModelThread.GetGameSpeed();
            return;
        } else if (currentlyInCave <= 0){
            // Events.SitInCave is passed as the arrival event, so SitInCave later receives an
            // index that it hands to GetData.
            o.contained.advancedSpotMovement.SwimToPosition(GetCavePosition(), Events.SitInCave);
            currentlyInCave = 1000;
        }
    }

    Vector3 GetCavePosition(){
        return o.model.GetObjectByUID(caveUID).aquascaping.GetInteractionPosition() + spec.caveOffset;
    }

    bool IsThereCave(){
        return caveUID > 0;
    }

    void SetInCaveVisual(){
        ObjectData cave = o.model.GetObjectByUID(caveUID);
        if (cave != null){
            o.Do(Events.ViewRotationUpdated, Quaternion.Euler(0, cave.aquascaping.GetInteractionAngle(), 0));
            o.Do(Events.ViewPositionUpdated, GetCavePosition());
            o.Do(Events.SetAnimation, AnimationData.Create("mill").UseBlendedTime());
            o.contained.advancedSpotMovement.SetWobbleAmplitude(0);
        } else {
            Debug.LogException(new System.Exception("Cave object does not exist"));
        }
    }

    void SitInCave(int i){
        SetInCaveVisual();
        currentlyInCave = 5000;
        o.contained.advancedSpotMovement.GetData(i).SetPaused(4400);
    }

}

public class EelMovementSpec: AbstractObjectSpec {

    public SerializableVector3 caveOffset;

    public override void Load(ObjectSpec spec){
        
    }

    public override void CreateData(ObjectData o){
        if (o.contained.eelMovement == null){
            o.contained.eelMovement = new EelMovementData();
        }
    }

}

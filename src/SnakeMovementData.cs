using UnityEngine;

/// <summary>
/// Air-breathing snake: every so often it swims straight up to the top of its swimming area,
/// rests there for one pause and then swims on.
/// </summary>
public class SnakeMovementData : ObjectDataChild {

    /// <summary>
    /// Countdown in ticks to the next trip to the surface; zero or below starts one.
    /// </summary>
    public int untilNextBreath;

    SnakeMovementSpec spec;

    public override void RegisterCallbacks(){
        // As with eel movement, data whose spec no longer has snake movement removes itself.
        if (CheckForSpec()){
            return;
        }
        o.RegisterDo(this, Events.PostLoad, PostLoad);
        o.RegisterDo(this, Events.DoMovement, DoMovement);
        spec = o.GetSpec().contained.snakeMovement;
    }

    void PostLoad(){
        CheckForSpec();
    }

    bool CheckForSpec(){
        if (o.GetSpec().contained.snakeMovement == null){
            o.contained.snakeMovement = null;
            return true;
        }
        return false;
    }

    void DoMovement(){
        if (untilNextBreath > 0){
            untilNextBreath -= ModelThread.GetGameSpeed();
            return;
        }
        Bounds bounds = o.contained.advancedSpotMovement.adjustedBounds;
        // Empty bounds mean the swimming area is not ready yet; the next tick tries again.
        if (bounds.size == Vector3.zero){
            return;
        }
        Vector3 position = o.contained.offset[0];
        // Arriving with no event pauses the snake there, which is its breath.
        o.contained.advancedSpotMovement.SwimToPosition(new Vector3(position.x, bounds.max.y, position.z), null);
        untilNextBreath = spec.breathEvery;
    }
}

public class SnakeMovementSpec: AbstractObjectSpec {

    /// <summary>
    /// Ticks between two trips to the surface.
    /// </summary>
    public int breathEvery = 4000;

    public override void Load(ObjectSpec spec){

    }

    public override void CreateData(ObjectData o){
        if (o.contained.snakeMovement == null){
            o.contained.snakeMovement = new SnakeMovementData();
        }
    }

}

/*
 * Keeps a held object posed on its host. PostAssignToGameScene adds the spec offset to the stored
 * offset and places the view. Each DoMovement then sets the view to the host's position plus that
 * offset rotated by the host's angle, an optional walk-inside offset and an optional bob, and
 * copies the host's angle.
 */
using UnityEngine;

public class HeldData : ObjectDataChild
{
    private HeldSpec spec;

    private float timer = 0f;

    public override void RegisterCallbacks()
    {
        this.o.RegisterDo(this, Events.DoMovement, new System.Action(this.DoMovement));
        this.o.RegisterDo(this, Events.PostAssignToGameScene, new System.Action(this.PostAssignToGameScene));
        this.o.RegisterGet<Bounds, Vector3, Vector3>(this, Events.ContainedGetStarting, new System.Func<Bounds, Vector3, Vector3>(this.ContainedGetStarting));
        this.o.RegisterGet<bool>(this, Events.IsAllowedInNormalContainer, new System.Func<bool>(this.IsAllowedInNormalContainer));
        this.spec = this.o.GetSpec().contained.held;
    }

    private bool IsAllowedInNormalContainer()
    {
        return true;
    }

    private Vector3 ContainedGetStarting(Bounds b, Vector3 p)
    {
        // Ignores both arguments and starts at the centre of the host's container bounds.
        return this.o.hosting.hostObject.GetSpec().container.bounds.center;
    }

    private void PostAssignToGameScene()
    {
        // Adds rather than assigns, so each call shifts the offset again.
        this.o.contained.offset[0] += this.spec.offset;
        Vector3 vector =  (this.o.hosting.hostObject.hosting.hostObject != null && this.o.hosting.hostObject.hosting.hostObject.walkInside != null) ? this.spec.walkInsideOffset : Vector3.zero;
        // Example: host angle 90 rotates offset (1, 0, 0) to (0, 0, -1) before the host position
        // is added.
        this.o.Do<Vector3>(Events.ViewPositionUpdated,  this.o.hosting.hostObject.Get<Vector3>(Events.GetPosition) + Quaternion.Euler(0f, this.o.hosting.hostObject.Get<int>(Events.GetAngle), 0f) * this.o.contained.offset[0] + vector);
        this.o.Do<int>(Events.ViewAngleUpdated, this.o.hosting.hostObject.Get<int>(Events.GetAngle));
    }

    private void DoMovement()
    {
        // No update without a host or when the host is immobile.
        if (this.o.hosting.hostObject == null || this.o.hosting.hostObject.immobile != null)
        {
            return;
        }
        float num = 0f;
        if (this.o.hosting.hostObject.container.GetAddBobToHeld() && this.spec.doBob)
        {
            // The phase rises 0.1 per game-speed unit, so at speed 1 one 0.01-high bob cycle takes
            // about 63 movements.
            this.timer += 0.1f * ModelThread.GetGameSpeed();
            num = Mathf.Sin(this.timer) * 0.01f;
        }
        Vector3 vector =  (this.o.hosting.hostObject.hosting.hostObject != null && this.o.hosting.hostObject.hosting.hostObject.walkInside != null) ? this.spec.walkInsideOffset : Vector3.zero;
        this.o.Do<Vector3>(Events.ViewPositionUpdated,  this.o.hosting.hostObject.Get<Vector3>(Events.GetPosition) + Quaternion.Euler(0f, this.o.hosting.hostObject.Get<int>(Events.GetAngle), 0f) * this.o.contained.offset[0] + new Vector3(0f, num, 0f) + vector);
        this.o.Do<int>(Events.ViewAngleUpdated, this.o.hosting.hostObject.Get<int>(Events.GetAngle));
    }
}

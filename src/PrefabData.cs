/*
 * Ties an object to a pooled VisualObject in the game scene and passes position, angle and sound
 * updates to it. Every scene change is queued on RenderThread. VOLock guards the vo field between
 * the thread that raises the events and the render thread. Position and angle updates that run
 * while no visual is assigned are dropped.
 */
using UnityEngine;

using Newtonsoft.Json;

public class PrefabData : ObjectDataChild
{
    private PrefabSpec spec;

    private VisualObject vo;

    public override void RegisterCallbacks()
    {
	o.RegisterDo( this,  Events.Init,  Init);
	o.RegisterDo( this,  Events.AssignToGameScene,  AssignToGameScene);
	o.RegisterDo<Vector3, int>(this,  Events.ViewPositionAngleUpdated,  ViewPositionAngleUpdated);
	o.RegisterDo<Vector3>(this,  Events.ViewPositionUpdated,  ViewPositionUpdated);
	o.RegisterDo<int>(this,  Events.ViewAngleUpdated,  ViewAngleUpdated);
	o.RegisterDo( this,  Events.UnassignToGameScene,  UnassignToGameScene);
	o.RegisterGet<VisualObject>( this,  Events.GetVisualObject,  GetVisualObject);
	o.RegisterDo<VisualObject>( this,  Events.AssignVisualObject,  AssignVisualObject);
	o.RegisterGet<Vector3>( this,  Events.GetCenter,  GetCenter);
	o.RegisterDo<SoundData>( this,  Events.PlaySoundInternal,  PlaySound);
    }

    /// <summary>
    /// spec is set here, so GetCenter needs Init to have run first.
    /// </summary>
    void Init()
    {
	spec = o.GetSpec().prefab;
    }

    object VOLock = new object();
    private void AssignVisualObject(VisualObject vo)
    {
	lock(VOLock)
	{
	    // The field is set straight away under the lock, but collider and audio setup wait for the
	    // render thread.
	    this.vo = vo; 
	    vo.AssignObjectData(o);
	}
	RenderThread.Do(() =>
	{
	    vo.UpdateColliderBounds();
	    o.Do(Events.SetupAudio, vo);
	});
    }

    void AssignToGameScene()
    {
	RenderThread.Do(() =>
	{
	    lock(VOLock)
	    {
		vo = Backbone.instance.gameScene.GetInstance(o.GetSpec()); 
		vo.AssignObjectData(o);
	    }
	    vo.UpdateColliderBounds();
	    o.Do(Events.SetupAudio, vo);
	});
    }

    void ViewPositionAngleUpdated(Vector3 position, int angle)
    {
	RenderThread.Do(() =>
	{
	    lock(VOLock)
	    {
		if(vo != null)
		{
		    vo.SetPositionAndAngles(position, new Vector3(0, angle, 0));
		}
	    }
	});
    }

    void ViewPositionUpdated(Vector3 position)
    {
	RenderThread.Do(() =>
	{
	    lock(VOLock)
	    {
		if(vo != null)
		{
		    vo.SetPosition(position);
		}
	    }
	});
    }

    void ViewAngleUpdated(int angle)
    {
	RenderThread.Do(() =>
	{
	    lock(VOLock)
	    {
		if(vo != null)
		{
		    vo.SetEulerAngles(new Vector3(0, angle, 0));
		}
	    }
	});
    }

    void UnassignToGameScene()
    {
	RenderThread.Do(() =>
	{
	    lock(VOLock)
	    {
		// Hands the instance back for reuse and clears the field under the lock, so later queued
		// updates find null and do nothing.
		Backbone.instance.gameScene.RecycleMono(vo); 
		vo = null;
	    }
	});
    }

    VisualObject GetVisualObject()
    {
	return vo;
    }

    Vector3 GetCenter()
    {
	int angle = o.Get<int>(Events.GetAngle);
	    // Rotates the spec's center by the object's yaw; a center of (1,0,0) at angle 90 becomes
	    // (0,0,-1).
	    return Quaternion.Euler(0, angle, 0) * spec.GetCenter();
    }

    void PlaySound(SoundData data)
    {
	RenderThread.Do(() =>
	{
	    if(vo != null)
	    {
		vo.PlaySound(data);
	    }
	});
    }
}

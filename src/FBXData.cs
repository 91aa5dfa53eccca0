/*
 * Holds one or more VisualObject instances for the owning object and forwards position, angle,
 * rotation, animation, sound, size, dirtiness, mesh selection and shadow changes to them on the
 * render thread. RegisterCallbacks wires each handler to the owner's event system, and Init must
 * run before the other handlers because they read the spec it caches. The vos array is shared
 * between the calling thread and queued render-thread work and is guarded by VOLock;
 * AssignToGameScene or AssignVisualObject fills it and UnassignToGameScene clears it. Handlers
 * without an index act on instance 0, and each render-thread step looks the instance up again and
 * does nothing when it is missing.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FBXData : ObjectDataChild
{
    // Only instantiate spec when need
    private FBXSpec spec = null;

    /// <summary>
    /// One slot per instance; null while the object is out of the scene, and single slots can be
    /// null when AssignVisualObject filled only slot 0.
    /// </summary>
    VisualObject[] vos;
    /// <summary>
    /// Taken for every read or write of vos, since the array is replaced and read from both the
    /// caller's thread and render-thread jobs.
    /// </summary>
    object VOLock = new object();


    /// <summary>
    /// These static delegates capture nothing; the FBXData, index and value are passed to
    /// RenderThread.Do as arguments, and the instance is fetched only when the job runs, so an
    /// update that lands after the array was cleared is dropped.
    /// </summary>
    private static Action<FBXData, int, Vector3> setPositionOnRenderThread = (fbxData, index, position) =>
    {
        VisualObject vo = fbxData.GetVisualObjectByIndex(index);
        if (vo != null)
        {
            vo.SetPosition(position, false);
        }
    };

    private static Action<FBXData, int, int> setEulerAnglesOnRenderThread = (fbxData, index, angle) =>
    {
        VisualObject vo = fbxData.GetVisualObjectByIndex(index);
        if (vo != null)
        {
            vo.SetEulerAngles(new Vector3(0, angle, 0), false);
        }
    };

    private static Action<FBXData, int, Quaternion> setRotationOnRenderThread = (fbxData, index, rotation) =>
    {
        VisualObject vo = fbxData.GetVisualObjectByIndex(index);
        if (vo != null)
        {
            vo.SetRotation(rotation);
        }
    };

    /// <summary>
    /// When the instance is gone the AnimationData is handed back to its pool instead of to
    /// DoAnimation.
    /// </summary>
    private static Action<FBXData, int, AnimationData> doAnimationOnRenderThread = (fbxData, index, animationData) =>
    {
        VisualObject vo = fbxData.GetVisualObjectByIndex(index);
        if (vo != null)
        {
            vo.DoAnimation(animationData);
        }
        else
        {
            animationData.ReturnToPool();
        }
    };

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Init, Init);

        o.RegisterDo(this, Events.AssignToGameScene, AssignToGameScene);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo(this, Events.UnassignToGameScene, UnassignToGameScene);

        o.RegisterDo<VisualObject>(this, Events.AssignVisualObject, AssignVisualObject);
        o.RegisterGet<VisualObject>(this, Events.GetVisualObject, GetVisualObject);
        o.RegisterGet<int, VisualObject>(this, Events.GetVisualObjectByIndex, GetVisualObjectByIndex);
        o.RegisterDo<Vector3, int>(this, Events.ViewPositionAngleUpdated, ViewPositionAngleUpdated);
        o.RegisterDo<Vector3>(this, Events.ViewPositionUpdated, ViewPositionUpdated);
        o.RegisterDo<Vector3, int>(this, Events.ViewPositionUpdatedByIndex, ViewPositionUpdatedByIndex);
        o.RegisterDo<int>(this, Events.ViewAngleUpdated, ViewAngleUpdated);
        o.RegisterDo<int, int>(this, Events.ViewAngleUpdatedByIndex, ViewAngleUpdatedByIndex);
        o.RegisterDo<Quaternion>(this, Events.ViewRotationUpdated, ViewRotationUpdated);
        o.RegisterDo<Quaternion, int>(this, Events.ViewRotationUpdatedByIndex, ViewRotationUpdatedByIndex);
        o.RegisterDo<AnimationData>(this, Events.SetAnimation, SetAnimation);
        o.RegisterDo<AnimationData, int>(this, Events.SetAnimationByIndex, SetAnimationByIndex);
        o.RegisterDo<SoundData>(this, Events.PlaySoundInternal, PlaySound);
        o.RegisterDo<SoundData, int>(this, Events.PlaySoundByIndexInternal, PlaySoundByIndex);

        o.RegisterDo<float, int>(this, Events.SetSizeByIndex, SetSizeByIndex);
        o.RegisterDo<List<int>, List<int>>(this, Events.SelectMeshes, SelectMeshes);

        o.RegisterDo<float>(this, Events.SetDirtyness, SetDirtyness);
        o.RegisterDo(this, Events.ShadowSettingUpdate, ShadowSettingUpdate);

        o.RegisterGet<Bounds>(this, Events.GetAdjustedAngleZeroBounds, GetAdjustedAngleZeroBounds);

        o.RegisterGet<Vector3>(this, Events.GetCenter, GetCenter);
    }

    void Init()
    {
        spec = o.GetSpec().fbx;
    }

    /// <summary>
    /// Always stores into slot 0. The instance count is asked for only when no array exists yet,
    /// and zero is treated as one; for example, a count of 3 gives an array of three with the new
    /// object in slot 0 and two null slots. If an array already exists, slot 0 is overwritten.
    /// </summary>
    void AssignVisualObject(VisualObject vo)
    {
        int index = 0;

        int numberOfVOs = 1;
        if (vos == null)
        {
            numberOfVOs = o.Get<int>(Events.GetNumberOfInstances);
            if (numberOfVOs == 0)
            {
                numberOfVOs = 1;
            }
        }

        lock (VOLock)
        {
            // Checked again under the lock, because another thread may have created the array
            // after the unlocked check above.
            if (vos == null)
            {
                vos = new VisualObject[numberOfVOs];
            }

            vos[index] = vo;
            vo.AssignObjectData(o);
        }

        // Manager registration, collider bounds and audio setup run later on the render thread,
        // outside the lock.
        RenderThread.Do(() =>
        {
            vo.AddToVisualObjectManagerIfAppropriate();
            vo.UpdateColliderBounds();
            o.Do(Events.SetupAudio, vo);
        });
    }

    /// <summary>
    /// Objects whose spec sets dontAppearInGameWorld get no instances, so every getter for them
    /// returns null.
    /// </summary>
    void AssignToGameScene()
    {
        if (spec.dontAppearInGameWorld)
        {
            return;
        }

        int numberOfVOs = o.Get<int>(Events.GetNumberOfInstances);
        if (numberOfVOs == 0)
        {
            numberOfVOs = 1;
        }

        // The whole array is replaced inside the render-thread job. Each new instance gets
        // EditVisualObject before it is bound to the owner and registered, and
        // PostEditVisualObject only after its audio is set up.
        RenderThread.Do(() =>
        {
            lock (VOLock)
            {
                vos = new VisualObject[numberOfVOs];

                for (int i = 0; i < vos.Length; i++)
                {
                    vos[i] = spec.GetVO();
                    o.Do(Events.EditVisualObject, vos[i]);
                    vos[i].AssignObjectData(o);
                    vos[i].AddToVisualObjectManagerIfAppropriate();
                    vos[i].UpdateColliderBounds();

                    o.Do(Events.SetupAudio, vos[i]);
                    o.Do(Events.PostEditVisualObject, vos[i]);
                }
            }
        });
    }


    void PostAssignToGameScene()
    {
        if (spec.defaultAnimation != null && !spec.dontPlayDefaultAnimationAutomatically)
        {
            // Sent as an event instead of a direct call, so the default animation is converted and
            // mapped by SetAnimationByIndex like any other.
            o.Do(Events.SetAnimation, AnimationData.Create(spec.defaultAnimation));
        }
    }

    void UnassignToGameScene()
    {
        if (spec.dontAppearInGameWorld)
        {
            return;
        }

        RenderThread.Do(() =>
        {
            lock (VOLock)
            {
                // Null slots are skipped, since AssignVisualObject can leave slots empty; setting
                // vos to null afterwards makes later lookups return null.
                for (int i = 0; i < vos.Length; i++)
                {
                    if (vos[i] == null)
                    {
                        continue;
                    }
                    vos[i].RemoveFromVisualObjectManagerIfAppropriate();
                    SingletonPrefab<Backbone>.instance.gameScene.RecycleMono(vos[i]);
                }
                vos = null;
            }
        });
    }


    public VisualObject GetVisualObject()
    {
        return GetVisualObjectByIndex(0);
    }

    public VisualObject GetVisualObjectByIndex(int index)
    {
        lock (VOLock)
        {
            // Returns null when nothing is assigned or the index is past the end of the array.
            if (vos == null || index >= vos.Length)
            {
                return null;
            }
            return vos[index];
        }
    }

    void ViewPositionUpdated(Vector3 position)
    {
        ViewPositionUpdatedByIndex(position, 0);
    }


    /// <summary>
    /// Uses a closure instead of a static delegate and always targets instance 0.
    /// </summary>
    void ViewPositionAngleUpdated(Vector3 position, int angle)
    {
        RenderThread.Do(() =>
        {
            VisualObject vo = GetVisualObjectByIndex(0);
            if (vo != null)
            {
                vo.SetPositionAndAngles(position, new Vector3(0, angle, 0), false);
            }
        });
    }

    void ViewPositionUpdatedByIndex(Vector3 position, int index)
    {
        RenderThread.Do(setPositionOnRenderThread, this, index, position);
    }


    void ViewAngleUpdated(int angle)
    {
        ViewAngleUpdatedByIndex(angle, 0);
    }

    void ViewAngleUpdatedByIndex(int angle, int index)
    {
        RenderThread.Do(setEulerAnglesOnRenderThread, this, index, angle);
    }

    void ViewRotationUpdated(Quaternion rotation)
    {
        ViewRotationUpdatedByIndex(rotation, 0);
    }

    void ViewRotationUpdatedByIndex(Quaternion rotation, int index)
    {

        RenderThread.Do(setRotationOnRenderThread, this, index, rotation);
    }

    void SetAnimation(AnimationData animationData)
    {
        SetAnimationByIndex(animationData, 0);
    }

    void SetAnimationByIndex(AnimationData animationData, int index)
    {
        // ConvertAnimation may replace the id; with no answer the id stays as it was.
        animationData.id = o.GetWithDefault(Events.ConvertAnimation, animationData.id, animationData.id);
        
        // Listeners receive the data after conversion but before speed scaling and the fbx id
        // lookup below.
        o.Do(Events.AnimationHasBeenSet, animationData);

        // A zero movement speed skips the division. Example: speed 2 with animationMovementSpeed 4
        // becomes 0.5.
        if (animationData.isMovementAnimation && spec.animationMovementSpeed != 0)
        {
            animationData.speed = animationData.speed / spec.animationMovementSpeed;
        }


        animationData.fbxAnimationId = spec.GetAnimation(animationData.id);
        if (animationData.blendId != null)
        {
            animationData.blendFbxId = spec.GetAnimation(animationData.blendId);
        }

        if (animationData.returnTo != null)
        {
            // returnTo is overwritten in place with its mapped id, so it no longer holds the
            // logical id after this call.
            animationData.returnTo = spec.GetAnimation(animationData.returnTo);
        }

        RenderThread.Do(doAnimationOnRenderThread, this, index, animationData);
    }

    void PlaySound(SoundData data)
    {
        PlaySoundByIndex(data, 0);
    }

    void PlaySoundByIndex(SoundData data, int index)
    {
        RenderThread.Do(() =>
        {
            VisualObject vo = GetVisualObjectByIndex(index);
            if (vo != null)
            {
                vo.PlaySound(data);
            }
        });
    }

    private void SetSizeByIndex(float size, int index)
    {
        RenderThread.Do(() => {

            VisualObject vo = GetVisualObjectByIndex(index);
            if (vo != null)
            {
                // Applies the spec's mesh list and transform flag along with the size.
                vo.SetSize(size, spec.scaleTheseMeshes, spec.scaleTransform);
            }
        });
    }

    void SetDirtyness(float dirtyness)
    {
        RenderThread.Do(() =>
        {
            VisualObject vo = GetVisualObjectByIndex(0);
            if (vo != null)
            {
                vo.SetDirtyness(dirtyness);
            }
        });
    }


    private void SelectMeshes(List<int> parameterNumbers, List<int> randomNumbers) 
    {
        RenderThread.Do(() => {

            VisualObject vo = GetVisualObjectByIndex(0);
            if (vo != null)
            {
                // Mesh selection is applied only to instance 0, with null passed for the fourth
                // argument.
                spec.selectMesh.SelectMeshes(vo, parameterNumbers, randomNumbers, null, o);
            }
        });
    }

    Vector3 GetCenter()
    {
        // Rotates the spec's center by the owner's angle about Y. Example: angle 90 turns a center
        // of (1,0,0) into (0,0,-1).
        Quaternion rotation = Quaternion.Euler(0, o.Get<int>(Events.GetAngle), 0);
        return rotation * spec.GetCenter();
    }

    public void ShadowSettingUpdate()
    {
        // Nothing is changed when the spec has a voCollection.
        if(spec.voCollection != null)
        {
            return;
        }

        if (vos != null)
        {
            for (int i = 0; i < vos.Length; i++)
            {
                VisualObject vo = GetVisualObjectByIndex(i);
                if (vo == null)
                {
                    continue;
                }
                // Shadows are switched back on first so a change in the setting can restore them,
                // then the per-mesh disables and the detail check are applied.
                vo.SetShadowsActive(true);

                if (spec.disableShadowMeshes != null)
                {
                    for (int j = 0; j < spec.disableShadowMeshes.Length; j++)
                    {
                        vo.DisableShadow(spec.disableShadowMeshes[j]);
                    }
                }

                //invert the check here.  Seems backwards, but is correct
                if(2 - GlobalSave.instance.shadowDetailLevel > spec.shadowDetailLevel)
                {
                    vo.DisableAllShadows();
                }
            }
        }
    }

    Bounds GetAdjustedAngleZeroBounds()
    {

        // Bounds is a struct, so the adjustments below change this copy and leave the spec's
        // bounds as they were.
        Bounds angleZeroBounds = spec.angleZeroBounds;

        // A zero vector in either field means no adjustment of that kind.
        if (spec.adjustColliderByVector != default(Vector3) || spec.adjustColliderCenterByVector != default(Vector3))
        {
            Vector3 center = angleZeroBounds.center;
            Vector3 size = angleZeroBounds.size;

            if (o.GetSpec().fbx.adjustColliderByVector != default(Vector3))
            {
                // Scale multiplies each component. Example: center (0,1,0) and size (2,2,2) scaled
                // by (0.5,1,0.5) give center (0,1,0) and size (1,2,1).
                center.Scale(o.GetSpec().fbx.adjustColliderByVector);
                size.Scale(o.GetSpec().fbx.adjustColliderByVector);
            }

                
            if (o.GetSpec().fbx.adjustColliderCenterByVector != default(Vector3))
            {
                // The offset is added after scaling, so it is not itself scaled; with an offset of
                // (0,0.5,0) the center above becomes (0,1.5,0).
                center += (Vector3)o.GetSpec().fbx.adjustColliderCenterByVector;
            }

            
 

            angleZeroBounds.center = center;
            angleZeroBounds.size = size;
            
        }
        return angleZeroBounds;
    }
}

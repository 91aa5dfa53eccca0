/*
 * Recycles VisualObject instances for a single ObjectSpec. GetInstance pops a parked instance and
 * reactivates it. If none is parked, it builds a new one from the spec's FBX model or its prefab.
 * ReturnToPool resets an instance and parks it on a stack. That stack is the only state the two
 * methods share, so the instance most recently handed back is the next one handed out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MonoPool
{
    bool fbx;
    private Stack<VisualObject> list;
    private ObjectSpec spec;
    private float greyFishScale;

    public MonoPool(ObjectSpec spec)
    {
        this.spec = spec;
        // When both are set, the FBX model is used instead of the prefab.
        fbx = spec.fbx != null;
        if(! fbx && spec.prefab == null)
        {
            Debug.LogException(new Exception("Error: no prefab or fbx behaviour on this object spec: " + spec.id));
            return;
        }
        list = new Stack<VisualObject>();

    }

    public VisualObject GetInstance()
    {
        VisualObject ret;
        // Reused instances were deactivated in ReturnToPool, so they are switched back on before
        // being told they are being reused.
        if (list.Count > 0)
        {
            ret = list.Pop();
            ret.gameObject.SetActive(true);
            ret.PulledFromMonoPoolForReuse();
        }
        else
        {
            GameObject go;
            if(fbx)
            {
                go = new GameObject();
                ret = go.AddComponent<VisualObject>();
                ret.AssignFBXModel(spec, "Standard", false);
            }
            else
            {
                go = SingletonPrefab<Backbone>.instance.resourceManager.CreatePrefabGameObject(spec.prefab.name);
                // Every MeshRenderer in the prefab hierarchy gets its own MeshController before
                // the VisualObject itself is set up.
                foreach (MeshRenderer mr in go.GetComponentsInChildren<MeshRenderer>())
                {
                    mr.gameObject.AddComponent<MeshController>().SetupPrefab();
                }
                ret = go.AddComponent<VisualObject>();
                ret.SetupPrefab();
                ret.spec = spec;
            }

            go.name = spec.id;
            go.transform.parent = (SingletonPrefab<Backbone>.instance.gameScene).transform;
        }
        
        return ret;
    }

    public void ReturnToPool(VisualObject vo)
    {
        SingletonPrefab<Backbone>.instance.meshControllerManager.RemoveVisualObject(vo);
        vo.AssignObjectData(null);
        if (vo.IsHasAnimationOrMovesConstantly())
        {
            vo.DoAnimation(null);
        }
        // Scale, materials, dynamic properties, dirtiness, extra meshes and layer are all put back
        // to defaults, so the next caller of GetInstance gets a neutral object.
        vo.SetScale(Vector3.one, false, true);
        vo.gameObject.SetActive(false);
        if(vo.voCollection != null)
        {
            vo.voCollection.RemoveVO(vo);
        }
        vo.SwitchToDefaultMaterials(false);
        vo.SetDynamicProperties(0, null, null, 0);
        if(vo.dirtynessNotZero)
        {
            vo.SetDirtyness(0);
        }
        vo.ClearExtraMeshes();
        vo.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Default"));
        list.Push(vo);
    }
}

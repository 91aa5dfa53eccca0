/*
 * Keeps a per-object list of select-mesh parameters, filled once from the spec defaults. After
 * scene assignment and before each system update, every listener is checked against the object's
 * water pool and air pool. A matching listener writes its value into one parameter slot. When more
 * than one listener writes the same slot, the last match in list order wins. A changed value
 * schedules a visual refresh on the render thread. That refresh calls EditVisualObject, which
 * reapplies the current parameters to the meshes.
 */
using System.Collections.Generic;

public class SystemListenerData : ObjectDataChild {

    HashSet<string> currentlyHiddenMeshes = new HashSet<string>();
    List<int> selectMeshParameters = new List<int> ();

    SystemListenerSpec spec;
    public override void RegisterCallbacks () {
        o.RegisterDo(this, Events.PreSystemUpdated, PreSystemUpdated);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo<VisualObject> (this, Events.EditVisualObject, EditVisualObject);
        spec = o.GetSpec().systemListener;
    }

    void InitSelectMeshParameters() {
        // The list is filled only while empty, so values set by listeners survive later calls.
        if(selectMeshParameters.Count == 0) {
            foreach(int i in spec.defaultParameterValues) {
                selectMeshParameters.Add(i);
            }
        }
    }

    void EditVisualObject(VisualObject vo) {
        InitSelectMeshParameters();
		// A pooled copy is handed to SelectMeshes rather than the live parameter list.
		List<int> p = ListPool<int>.GetList();
		foreach (int i in selectMeshParameters) {
			p.Add (i);
		}
        o.GetSpec().fbx.selectMesh.SelectMeshes(vo, p, null, null, o);
        vo.PositionUpdated (false, false);
    }

    void PostAssignToGameScene() {
        // The hidden-mesh set is cleared before the listeners are rechecked for the new scene.
        currentlyHiddenMeshes.Clear();
        CheckListeners();
    }
    void PreSystemUpdated () {
        CheckListeners();
    }

    void CheckListeners () {
        InitSelectMeshParameters();
        if(spec.listeners != null) {
            var pool = o.model.systemManager.GetPoolByNodeObject (o);
            var poolAir = o.model.systemManagerAir.GetPoolByNodeObject (o);
            foreach (var listener in spec.listeners) {
                if(listener.Check (pool, poolAir)) {
                    Do(listener);
                }
            }
        }
    }

	internal void Do (SystemListenerSpec.Listener l) {
		// Only a changed value triggers a refresh, which avoids redundant render-thread work on
		// every system update.
		if (selectMeshParameters [l.setSelectMeshParameter.index] != l.setSelectMeshParameter.value) {
			selectMeshParameters [l.setSelectMeshParameter.index] = l.setSelectMeshParameter.value;
            RenderThread.Do (() => {
                if (o.GetVisualObject () != null) {
                    o.RefreshEditVisualObject ();
                }
            });
		}
	}

    internal bool IsParameterWithIndex (int index, int value) {
		// An index past the end of the list returns false instead of throwing.
		return selectMeshParameters.Count > index && selectMeshParameters [index] == value;
	}
}

/*
 * Spec side of the system listener. Load registers a visual edit that applies
 * defaultParameterValues without any object data. CreateData attaches a SystemListenerData to
 * objects that lack one. Listener.Check tests the water and air pool readings against thresholds,
 * and a threshold is skipped when it is zero. SystemListenerSwitch reports a count when an
 * object's parameter at a given index has a given value.
 */
using System.Collections.Generic;

public class SystemListenerSpec : AbstractObjectSpec {
    ObjectSpec spec;
    public List<Listener> listeners;
    public List<int> defaultParameterValues;
    public override void Load (ObjectSpec spec) {
        spec.RegisterDo<VisualObject> (this, EventsSpec.EditVisualObject, EditVisualObject);
        this.spec = spec;
    }
    public override void CreateData (ObjectData o) {
        if (o.systemListener == null) {
            o.systemListener = new SystemListenerData ();
        }
    }

    void EditVisualObject (VisualObject vo) {
        // Copies the defaults into a pooled list and selects meshes with a null object, matching
        // the data side's call.
        List<int> p = ListPool<int>.GetList ();
        foreach (int i in defaultParameterValues) {
            p.Add (i);
        }
        spec.fbx.selectMesh.SelectMeshes (vo, p, null, null, null);
    }

    public class Listener {
        public float acMultipleGEqualTo;
        public float acMultipleLessThan;
        public float acMultipleGreaterThan;
        public float acMultipleLEqualTo;
        public float heatChillMultipleGEqualTo;
        public float heatChillMultipleLessThan;
        public float wqGEqualTo;
        public float wqLessThan;
        public float phMultipleGEqualTo;
        public float phMultipleLessThan;
        public SetSelectMeshParameter setSelectMeshParameter;
        /// <summary>
        /// Every non-zero threshold must pass. Water values are taken per unit of pool volume, so
        /// heatChill 50 over volume 100 gives 0.5. That passes a GEqualTo of 0.4 but fails a
        /// LessThan of 0.5, because of the &gt;= test. An empty water pool never matches.
        /// </summary>
        internal bool Check (SystemPool sp, SystemPoolAir spa) {
            if (sp.volume == 0) return false;
            if (heatChillMultipleGEqualTo != 0 && (float) sp.heatChill / sp.volume < heatChillMultipleGEqualTo) {
                return false;
            }
            if (heatChillMultipleLessThan != 0 && (float) sp.heatChill / sp.volume >= heatChillMultipleLessThan) {
                return false;
            }
            if (wqGEqualTo != 0 && sp.currentWaterQuality < wqGEqualTo) {
                return false;
            }
            if (wqLessThan != 0 && sp.currentWaterQuality >= wqLessThan) {
                return false;
            }
            if (phMultipleGEqualTo != 0 && (float) sp.phPower / sp.volume < phMultipleGEqualTo) {
                return false;
            }
            if (phMultipleLessThan != 0 && (float) sp.phPower / sp.volume >= phMultipleLessThan) {
                return false;
            }
            // An air threshold fails when there is no air pool or its volume is zero.
            if (acMultipleGEqualTo != 0 && (spa == null || spa.airVolume == 0 || (float) spa.airHeatChill / spa.airVolume < acMultipleGEqualTo)) {
                return false;
            }
            if (acMultipleLessThan != 0 && (spa == null || spa.airVolume == 0 || (float) spa.airHeatChill / spa.airVolume >= acMultipleLessThan)) {
                return false;
            }
            if (acMultipleGreaterThan != 0 && (spa == null || spa.airVolume == 0 || (float) spa.airHeatChill / spa.airVolume <= acMultipleGreaterThan)) {
                return false;
            }
            if (acMultipleLEqualTo != 0 && (spa == null || spa.airVolume == 0 || (float) spa.airHeatChill / spa.airVolume > acMultipleLEqualTo)) {
                return false;
            }
            return true;
        }
    }

    public struct SetSelectMeshParameter {
        public int index;
        public int value;
    }
}

public class SystemListenerSwitch {
    public int index;
    public int value;
    public int howMany;

    public bool Is (ObjectData o) {
        return o.systemListener.IsParameterWithIndex (index, value);
    }

    /// <summary>
    /// Returns howMany when the object's parameter at index equals value, and 0 otherwise.
    /// </summary>
    public int GetHowMany (ObjectData o) {
        if (Is (o))
            return howMany;
        else
            return 0;
    }
}

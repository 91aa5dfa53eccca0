/*
 * Runs version-gated fixes on a deserialized model, both for new scenarios and for loaded saves;
 * each block fires when the stored version is at or below its threshold. One try wraps every
 * block, so an exception is logged and any later block is skipped.
 */
using System.Collections.Generic;

public partial class Model {
    //! Upgrade code that runs on models that are created from either scenarios or saves.
    private void DoCreateAndLoadUpgradeCode() {
        try {
            if(Utility.IsVersionOlderThanOrEqualTo(version, 2, 1, 3)) {
                // Each guest's and each staff member's glasses and hat indices are filled from
                // Range(0, 100) using a fresh, unseeded generator.
                var random = new System.Random();
                foreach(var o in objects) {
                    if(o.guest != null) {
                        o.guest.glasses = random.Range(0, 100);
                        o.guest.hat = random.Range(0, 100);
                        o.guest.glassesTex = random.Range(0, 100);
                        o.guest.hatTex = random.Range(0, 100);
                    } else if(o.staff != null && o.staff.appearance != null) {
                        o.staff.appearance.glasses = random.Range(0, 100);
                        o.staff.appearance.glassesTex = random.Range(0, 100);
                    }
                }
            }
            if(Utility.IsVersionOlderThanOrEqualTo(version, 3, 0, 9)) {
                foreach(var o in objects) {
                    if(o.podium != null) {
                        var p = o.podium;
                        // A single talkType that repeats every daysBetweenTalks days becomes a
                        // schedule: the talk followed by one null per day. For example, 2 days
                        // gives [talk, null, null].
                        p.talkSchedule = new List<TalkData>(){
                            o.podium.talkType
                        };
                        for(int i = 0; i < o.podium.daysBetweenTalks; i++) {
                            o.podium.talkSchedule.Add(null);
                        }
                        o.podium.talkType = null;
                        o.podium.daysBetweenTalks = 0;
                    }
                }
            }
        } catch(System.Exception e) {
            UnityEngine.Debug.LogException(new System.Exception("Error trying to upgrade game", e));
        }
    }
}

/*
 * Answers which optional content a model may use, based on its dlcTags set and, for pH and
 * breeding, on switches in gameParameters. A null dlcTags makes every feature check false, while
 * IsDLCPresent(null) returns true. Both AreDLCInstalledForLoad overloads pass a tag set to
 * ModInfo.AreDLCInstalled. The static overload is for a set held without a loaded model.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Vectrosity;

public partial class Model {
    //! Check to see if the DLC this model needs is installed.
    public bool AreDLCInstalledForLoad()
    {
        return ModInfo.AreDLCInstalled(dlcTags);
    }
    
    //! Check to see if a set of DLC Tags is installed.
    public static bool AreDLCInstalledForLoad(HashSet<string> dlcTags)
    {
        return ModInfo.AreDLCInstalled(dlcTags);
    }

    //! Check to see if a Custom or Sandbox Scenario has a specific DLC
    public bool IsDLCPresent(string dlcTag)
    {
        // A null tag requires nothing, so the answer is true. Otherwise the tag must be in a
        // non-null set.
        return dlcTag == null ? true : (dlcTags != null && dlcTags.Contains(dlcTag));
    }
    
	public bool IsFreshwaterPresent() {
		return dlcTags != null && (dlcTags.Contains(ModInfo.DLCTagFreshwaterFrenzy) || dlcTags.Contains(ModInfo.DLCTagAlkaline));
	}
	public bool IsPhPresent() {
        // This accepts the same tags as IsFreshwaterPresent but is also false when
        // gameParameters.phDisabled is set.
        return dlcTags != null && !gameParameters.phDisabled && (dlcTags.Contains(ModInfo.DLCTagFreshwaterFrenzy) || dlcTags.Contains(ModInfo.DLCTagAlkaline));
    }
    internal bool IsAccessoriesPresent() {
        return dlcTags != null && (dlcTags.Contains(ModInfo.DLCTagFreshwaterFrenzy) || dlcTags.Contains(ModInfo.DLCTagArchitectsCollection) || dlcTags.Contains(ModInfo.DLCTagDeepFreeze));
    }
    internal bool IsLandPresent() {
        return dlcTags != null && (dlcTags.Contains(ModInfo.DLCTagFreshwaterFrenzy) || dlcTags.Contains(ModInfo.DLCTagDeepFreeze));
    }
    internal bool IsPerchPresent() {
        return dlcTags != null && (dlcTags.Contains(ModInfo.DLCTagDeepFreeze));
    }
    internal bool IsBreedingPresent() {
        // This is also false when gameParameters.breedingDisabled is set, even if a matching tag
        // is present.
        return dlcTags != null && !gameParameters.breedingDisabled && (dlcTags.Contains(ModInfo.DLCTagFreshwaterFrenzy) || dlcTags.Contains(ModInfo.DLCTagDeepFreeze));
    }
    internal bool IsPostersPresent() {
        return dlcTags != null && (dlcTags.Contains(ModInfo.DLCTagFreshwaterFrenzy) || dlcTags.Contains(ModInfo.DLCTagDeepFreeze));
    }
    internal bool IsAirConditioningPresent() {
        return dlcTags != null && dlcTags.Contains(ModInfo.DLCTagDeepFreeze);
    }
    internal bool IsAirVolumePresent() {
        return dlcTags != null && dlcTags.Contains(ModInfo.DLCTagDeepFreeze);
    }
    internal bool IsObservationPresent() {
        return dlcTags != null && dlcTags.Contains(ModInfo.DLCTagDeepFreeze);
    }
    internal bool IsSuperchilledPresent() {
        return dlcTags != null && dlcTags.Contains(ModInfo.DLCTagDeepFreeze);
    }
    internal bool IsAbyssalPresent() {
        return dlcTags != null && dlcTags.Contains(ModInfo.DLCTagDeepFreeze);
    }
}

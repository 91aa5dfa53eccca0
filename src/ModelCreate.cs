using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;


//! Startup checks for the autosave files.
public partial class Model {

    //! Called during startup to find corrupt autosaves and replace them with older ones.
    internal static void CheckForCorruptAutosave() {
		// Called during startup. It tries autosave, then the New copy, then the Old copy. The
		// first that parses to a non-null model becomes autosave, and if none does, autosave is
		// deleted. A missing file throws on read and is treated as corrupt.
		try{
			string autosave = GetSaveName("autosave");
			string newAutosave = GetSaveName("autosave" + GlobalSave.New);
			string oldAutosave = GetSaveName("autosave" + GlobalSave.Old);

			try{
				var m = JsonConvert.DeserializeObject<Model>(File.ReadAllText(autosave)); //Is the file corrupt?
                // Deserializing empty or "null" content yields null rather than throwing.
                if(m == null) { //Yep.
					throw new Exception(autosave + " was corrupt!");
				}else{
					Debug.Log("Autosave check successful");
				}
			}catch(Exception e) { //Yes.
				Debug.Log(e);
				try{                    
					var m = JsonConvert.DeserializeObject<Model>(File.ReadAllText(newAutosave)); //Is this file corrupt?
                    if(m == null) { //Yep.
						throw new Exception(newAutosave + " was corrupt!");
					}
					
                    // File.Move throws if the destination exists, so the broken autosave is
                    // deleted first.
                    File.Delete(autosave); //No, delete the autosave and use the new autosave.
                    File.Move(newAutosave, autosave);

					Debug.Log("Using {0} for autosave".Insert(newAutosave));
				}catch(Exception e2) { //Yep.
					Debug.Log(e2);
					try{
						var m = JsonConvert.DeserializeObject<Model>(File.ReadAllText(oldAutosave)); //Is this file corrupt?
						if(m == null) { //Yep.
							throw new Exception(oldAutosave + " was corrupt!");
						}

						File.Delete(autosave); //No, delete the autosave and use the old autosave.
                        File.Move(oldAutosave, autosave);

						Debug.Log("Using {0} for autosave".Insert(oldAutosave));
					}catch(Exception e3) { //Yep. No usable autosave.
						Debug.Log(e3);
						File.Delete(autosave);
						Debug.Log("No suitable autosaves, deleting " + autosave);
					}
				}

			}
		}catch(Exception e){
			// Any failure, including one while deleting, is logged and not rethrown, so startup
			// continues.
			Debug.LogException(new Exception("Error when trying to fix corrupt autosave", e));
		}
    }

}

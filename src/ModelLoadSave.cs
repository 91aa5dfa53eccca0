/*
 * Builds the local and cloud paths for saves and thumbnails, and writes the model as indented JSON
 * with a PNG thumbnail. Both public save entry points set saveName and version first. They then
 * hand SaveToDiscSafe to another thread, which writes the local files and sends the same text and
 * bytes to the storefront's cloud storage under Saves/<name>. While a save runs, tempSavePause is
 * true, and GetTempSavePause reports it. Autosaves go through a rotation of three files so that a
 * complete copy stays on disk, which CheckForCorruptAutosave relies on.
 */
using System;
using Newtonsoft.Json;
using System.IO;
using UnityEngine;

public partial class Model {
    //! Creates the local Saves folder (or the game's Maps folder) if it doesn't exist and then returns its path.
    public static string GetSavePath(bool fromGameData = false) {
		// Maps are read from the game data folder and saves from the user data folder. Creating
		// the folder here means callers such as GetSavesJobSet never enumerate a missing
		// directory.
		var s = fromGameData ? Backbone.GAME_DATA_PATH + "Maps" : Backbone.USER_DATA_PATH + "Saves";
		if (!Directory.Exists(s)) {
			Directory.CreateDirectory(s);
		}
		return s;
	}
    
    public static string GetSaveName(string name, bool fromGameData = false) { // returns the path to save games: ../Saves/<name>.sav
		// For example, the name "autosave" gives <save folder>/autosave.sav. Load and the save
		// code both build paths here, so they agree on the file.
		return GetSavePath(fromGameData) + "/" + name + ".sav";
	}
    public static string GetCloudSavesPathDotSav(string name) {// returns the cloud path: Saves/<name>.sav
		return GetCloudSavePath(name) + ".sav";
	}
	public static string GetThumbName(string name, bool fromGameData = false) { // returns the path to save thumbnails: ../Saves/<name>.png
		return GetSavePath(fromGameData) + "/" + name + ".png";
	}
	public static string GetCloudSavesPathDotPng(string name) {
		return GetCloudSavePath(name) + ".png";
	}
	/// <summary>
	/// Cloud paths are relative and use forward slashes, unlike the local paths built from
	/// GetSavePath.
	/// </summary>
	public static string GetCloudSavePath(string name) {
		return "Saves/" + name;
	}



    //! Saves the game on the model thread, then invokes the callback on the render thread.
    public void SaveFromRenderThread(string name, Texture2D thumb, Action callbackOnRenderThread = null) {
		// Camera data and the PNG bytes are gathered here, before the hand-off, so the queued save
		// works only with model fields and a byte array.
		cameraData = SingletonPrefab<Backbone>.instance.worldCamera.GetCameraDataForSave();
		version = Parameters.values.version;

		this.saveName = name;
        byte[] png = thumb.EncodeToPNG();

        ModelThread.Do(()=> {
			SaveToDiscSafe(name, png);

            if(callbackOnRenderThread != null) {
                RenderThread.Do(()=>{
                    callbackOnRenderThread();
                });
            }
		});	

    }

	private void SaveToDiscSafe(string name, byte[] png) {
		// Every exit clears this flag again: the manual-save failure branch clears it before its
		// early return, and every other path clears it at the end.
		tempSavePause = true;

		try {
			string p = GetSaveName(name);

            // The autosave rotates through New and Old copies. It writes New, deletes the previous
            // Old, renames the current autosave to Old, and then renames New into place, so at
            // each step at least one complete file exists.
            if(name == "autosave") {
                string n = GetSaveName(name + GlobalSave.New);
                string o = GetSaveName(name + GlobalSave.Old);

                string dataFile = JsonConvert.SerializeObject(this, Formatting.Indented, SETTINGS);
                
                File.WriteAllText(n, dataFile);
                SetNotReadOnly(n, false);
                SetNotReadOnly(o, true);
                File.Delete(o);
                SetNotReadOnly(p, true);
                try {
                    // This move fails when no autosave exists yet. The failure is ignored so that
                    // New is still moved into place.
                    File.Move(p, o);
                }catch(Exception) {}
                File.Move(n, p); 
                
                SingletonPrefab<Backbone>.instance.storefront.WriteAllText(GetCloudSavesPathDotSav(name), dataFile);
            }else{
                string dataFile = JsonConvert.SerializeObject(this, Formatting.Indented, SETTINGS);

                SetNotReadOnly(p, true);
                File.WriteAllText(p, dataFile);
                SetNotReadOnly(p, false);

                SingletonPrefab<Backbone>.instance.storefront.WriteAllText(GetCloudSavesPathDotSav(name), dataFile);//Save to Cloud
            }

            
			var pThumb = GetThumbName(name);

            SetNotReadOnly(pThumb, true);
            File.WriteAllBytes(pThumb, png);
            SetNotReadOnly(pThumb, false);

			SingletonPrefab<Backbone>.instance.storefront.WriteAllBytes(GetCloudSavesPathDotPng(name), png);//Save to Cloud

			Debug.Log("Saved game to: " + p);
		} catch(Exception e) {
            // A failed autosave is only logged. A failed manual save also shows a dialog on the
            // render thread.
            if(name == "autosave") {
                Debug.LogException(new Exception("Unable to autosave game to save folder due to Exception: ", e));
            }else{
				try{
					RenderThread.Do(()=>{ //Show the warning dialog on the render thread.
						UIKit.OpenStyle(StyleSheet.Global);
						UIKit.OpenStyle(StyleSheet.MainMenu);
						UIKit.OpenStyle(StyleSheet.ConfirmationDialog);
							ConfirmationDialog cd;									
							// TrimEnd(4) drops ".sav" from the empty-name path, leaving the save
							// folder's path for the message text.
							SingletonPrefab<Backbone>.instance.mainMenu.Add(out cd).Title(SS.Get("saveWarningTitle")).Text(SS.Get("saveWarningTitleText", GetSaveName(string.Empty).Replace('\\', '/').TrimEnd(4))).FlatTextButton(SS.Get("ok"), null).WidthAndHeight(460, 350).Finish();
						UIKit.CloseStyle();
						UIKit.CloseStyle();
						UIKit.CloseStyle();
						UITransitions.FadeIn(cd.gameObject);
					});		
					Debug.LogException(new Exception("Unable to manually save game to save folder due to Exception: ", e));
				}catch(Exception e2){
					Debug.LogException(new Exception("Error trying to put up the error dialog when a save fails.", e2));
				}
                tempSavePause = false;
                return;
            }
		}
		tempSavePause = false;
	}

    //! Saves a copy of this model under another name on a worker thread.
    public void SaveNonCurrentSaveOnWorkerThread(string name, Texture2D thumb)
    {
        // Unlike SaveFromRenderThread, this leaves cameraData unchanged, so the copy keeps
        // whatever camera data the model already holds.
        this.saveName = name;
        version = Parameters.values.version;

        byte[] png = thumb.EncodeToPNG();
        
        SingletonPrefab<Backbone>.instance.workerThreadManager.AddUnmanagedJob(()=>{
			SaveToDiscSafe(name, png);
        });
    }
    //! Fails silently, logging the exception.
    private void SetNotReadOnly(string path, bool beforeSaving) {
        try {
            if(File.Exists(path)) new FileInfo(path).IsReadOnly = false;
        } catch(Exception e) {
            // This flag only picks the log message. A failure here never stops the save.
            if(beforeSaving)
                Debug.LogException(new Exception("Before saving, unable to set read only flag to false on existing file: " + path, e));
            else
                Debug.LogException(new Exception("After saving, unable to set read only flag to false on file: " + path, e));
        }
    }


    public bool GetTempSavePause() {
        return tempSavePause;
    }
}

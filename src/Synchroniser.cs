/*
 * Runs an action once every registered object has reported done. WaitOnMe adds an object to a set,
 * and ImDone removes it and fires the action when the set becomes empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Synchroniser {
	System.Action action;
	HashSet<object> waitingOn = new HashSet<object>();
	
	public Synchroniser(){}
	
	public Synchroniser(System.Action action){
		this.action = action;
	}
	
	public void SetAction(System.Action action){
		this.action = action;
	}
	
	public void WaitOnMe(object o){
		waitingOn.Add(o);
	}

	public void ImDone(object o){
		waitingOn.Remove (o);
		if(waitingOn.Count == 0){
			action();
		}
	}

	/// <summary>
	/// Handles the case where nothing was ever registered.
	/// </summary>
	internal void GoOffIfNone(){
		if(waitingOn.Count == 0){
			action();
		}
	}

}

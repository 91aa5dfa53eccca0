/*
 * A circle toggle that is shown only for a chosen set of build-menu button names and filters
 * object specs through a predicate that also receives whether the toggle is on. The names and
 * predicate start unset, so one of the two setters must run before ShowToggleBasedOnButton or
 * AddFilter is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BuildCircleToggle : CircleToggle
{
	HashSet<string> buttonsThatNeedToggle;
	Func<bool, ObjectSpec, bool> filter;

	public void ShowToggleBasedOnButton(string buttonName)
	{
		gameObject.SetActive(buttonsThatNeedToggle.Contains(buttonName));
	}

	public void SetButtonsThatNeedToggle(HashSet<string> buttonsThatNeedToggle, Func<bool, ObjectSpec, bool> filter)
	{
		this.buttonsThatNeedToggle = buttonsThatNeedToggle;
		this.filter = filter;
	}

	internal void SetButtonThatNeedToggle(string buttonName, Func<bool, ObjectSpec, bool> filter)
	{
		this.buttonsThatNeedToggle = new HashSet<string> {  buttonName };
		this.filter = filter;
	}

	internal IEnumerable<ObjectSpec> AddFilter(IEnumerable<ObjectSpec> specs)
	{
		// Filtering is lazy: isOn is read each time the returned sequence is enumerated, not when
		// AddFilter is called.
		return specs.Where(s => filter(isOn, s));
	}
}

/*
 * Picks a description string key for a staff member by matching them against a table of StaffFit
 * rules, keyed by that description code. On the first call the rules are split into a normal group
 * and a tryLast group. Both groups are reshuffled with the caller's random function on every call,
 * and the first rule that fits wins. If nothing fits, a fallback key chosen by gender parity is
 * returned.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StaffDescriptionFitter : Dictionary<string, StaffDescriptionFitter.StaffFit> {
	private List<KeyValuePair<string, StaffFit>> orderToTry;
	private List<KeyValuePair<string, StaffFit>> orderToTryLast;

	public string GetDescriptionCode(StaffData staff, Func<int, int, int> randomFunction) {
		// The split is built once, from the entries present at the first call; entries added to
		// the dictionary afterwards are never tried.
		if (orderToTry == null) {
			orderToTry = new List<KeyValuePair<string, StaffFit>>();
			orderToTryLast = new List<KeyValuePair<string, StaffFit>>();
			foreach (KeyValuePair<string, StaffFit> p in this) {
				if (p.Value.tryLast) {
					orderToTryLast.Add(p);
				} else {
					orderToTry.Add(p);
				}
			}
		}

		Utility.KnuthShuffle(orderToTry, randomFunction);
		Utility.KnuthShuffle(orderToTryLast, randomFunction);

		foreach (KeyValuePair<string, StaffFit> p in orderToTry) {
			if (p.Value.Fits(staff)) {
				return p.Key;
			}
		}

		foreach (KeyValuePair<string, StaffFit> p in orderToTryLast) {
			if (p.Value.Fits(staff)) {
				return p.Key;
			}
		}

		  return staff.appearance.gender % 2 == 0 ? "staff48Desc" : "staff8Desc";
	}

	public class StaffFit {
		public int gender;
		public Dictionary<string, Fit> talents;
		public Dictionary<string, Fit> skills;
		public bool tryLast;

		internal bool Fits(StaffData staff) {
			// Only the parity of the staff gender is compared, so a staff gender of 2 matches a
			// rule whose gender is 0.
			if (gender != staff.appearance.gender % 2) {
				return false;
			}

			if (talents != null) {
				foreach (KeyValuePair<string, Fit> p in talents) {
					int x = staff.talents[p.Key];
					// Bounds are inclusive, so with the Fit defaults a value from 0 to 10 passes.
					if (p.Value.min > x || p.Value.max < x) {
						return false;
					}
				}
			}

			if (skills != null) {
				foreach (KeyValuePair<string, Fit> p in skills) {
					int x;
					staff.skills.TryGetValue(p.Key, out x);
					if (p.Value.min > x || p.Value.max < x) {
						return false;
					}
				}
			}

			return true;
		}
	}

	public class Fit {
		public int min;
		public int max = 10;
	}
}

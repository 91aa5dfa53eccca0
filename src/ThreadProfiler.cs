/*
 * Collects named timings on one shared Stopwatch and logs them as key-sorted reports, only while
 * Parameters.values.showDebugInfo and profile are set. Init must run first, because the stopwatch
 * and dictionaries start null. For each id, timings first holds a start time and later an elapsed
 * span. open marks ids that are being measured, and counts records how often an id was added. The
 * two Finish methods build reports and reset their frame counters. StartProfile and StopProfile do
 * nothing.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

public class ThreadProfiler {
	static Stopwatch stopwatch;
	static Dictionary<string,double> timings;
	static AutoPrimitiveDictionary<string,bool> open;
	static Dictionary<string,int> counts;

	public static bool profile;
	public static bool toggleProfileFromRender;

	public static int frames;
	public static int modelFrames;
	public static void Init(){
		stopwatch = Stopwatch.StartNew();
		timings = new Dictionary<string,double>();
		counts = new Dictionary<string, int>();
		open = new AutoPrimitiveDictionary<string, bool>();
	}

	public static void StartProfile(string id){
	}

	public static void StopProfile(string id){
	}

	public static void StartProfileDiagnostics(string id){
		if(Parameters.values.showDebugInfo && profile){
			// The start time goes in the slot that later holds the elapsed span.
			timings[id] = stopwatch.Elapsed.TotalMilliseconds;
			open[id] = true;
		}
	}

	public static void ClearProfileDiagnostics(string id){
		if(Parameters.values.showDebugInfo && profile){
			timings.Remove (id);
			counts.Remove(id);
		}
	}

	public static void ClearAllProfileDiagnostics(){
		if(Parameters.values.showDebugInfo){
			timings.Clear();
			counts.Clear();
		}
	}

	public static void AddProfileDiagnostics(string id){
		if(Parameters.values.showDebugInfo && profile){
			double startTime;
			if(timings.TryGetValue(id, out startTime)){
				// For an id already present, this stores now minus the stored value; e.g. added at
				// 100 ms, then at 130 ms, stores 30.
				timings[id] = stopwatch.Elapsed.TotalMilliseconds - startTime;
				counts[id]++;
			}else{
				timings[id] = stopwatch.Elapsed.TotalMilliseconds;
				counts[id] = 1;
			}
			open[id] = true;
		}
	}

	public static void StopProfileDiagnostics(string id){
		if(Parameters.values.showDebugInfo && profile && open[id]){
			double startTime;
			if(timings.TryGetValue(id, out startTime)){
				// Replaces the start time with elapsed milliseconds; e.g. started at 250 ms and
				// stopped at 262 ms leaves 12.
				timings[id] = stopwatch.Elapsed.TotalMilliseconds - startTime;
				open [id] = false;
			}else{
				UnityEngine.Debug.LogError("Error: profiling id, " + id + ", does not exist. Did you call StartProfile()? ");
			}
		}
	}

	public static void FinishProfileModel(){
		if(Parameters.values.showDebugInfo && profile){
			string s = "";
			foreach(KeyValuePair<string, double> pair in timings.OrderBy(a => a.Key)){
				if(open[pair.Key]){
					UnityEngine.Debug.LogWarning(pair.Key + " was still open.");
				}
				if(counts.ContainsKey(pair.Key)){
					s += pair.Key + ": " + pair.Value.ToString("0.#") + ":ms : " +  counts[pair.Key] + " : " + modelFrames +" f\n";
				}else{
					s += pair.Key + ": " + pair.Value.ToString("0.#") + ":ms : " + modelFrames +" f\n";
				}
			}
			UnityEngine.Debug.LogWarning(s);

			// The UI text update is passed to RenderThread.Do rather than set here, unlike
			// FinishProfile.
			RenderThread.Do(()=>{
				SingletonPrefab<Backbone>.instance.diagnosticUI.SetDebugText1(s);
			});
			modelFrames = 0;
		}

	}

	public static void FinishProfile(){
		if(Parameters.values.showDebugInfo && profile) {

			string s = "";
			foreach(KeyValuePair<string, double> pair in timings.OrderBy(a => a.Key)){
				if(counts.ContainsKey(pair.Key)){
					// Divides by frames for a per-frame average; e.g. 40 ms over 8 frames prints
					// 5.000.
					s += pair.Key + ": " + (pair.Value/frames).ToString("0.000") + " : " +  counts[pair.Key]/frames + " : " + frames +" f\n";
				}else{
					s += pair.Key + ": " + (pair.Value/frames).ToString("0.000") + ":ms\n";
				}
			}
			UnityEngine.Debug.LogWarning(s);

			SingletonPrefab<Backbone>.instance.diagnosticUI.SetDebugText1(s);

			frames = 0;
		}
	}
}

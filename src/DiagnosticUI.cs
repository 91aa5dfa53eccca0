using TMPro;

/// <summary>
/// The debug overlay in the top left corner, shown when the parameters' showDebugInfo is on: the
/// tick number, the model's ticks per second, game speed and tick time, the render frame rate, and
/// the debug lines the profiler and sound manager write. Set from the render thread; the text is
/// rebuilt once a frame when something changed.
/// </summary>
public class DiagnosticUI : UIObject
{
	TextWrapper text;
	int tickNumber;
	float modelFPS;
	float actualGameSpeed;
	float averageModelTime;
	float renderFPS;
	string debugText1;
	string debugText3;
	string debugText4;
	bool changed;

	public override void CreateUI()
	{
		this.Anchor(UIAnchor.Stretch);
		OpenStyle(StyleSheet.DiagnosticUI).
			Add(out text).Alignment(TextAlignmentOptions.TopLeft).Anchor(UIAnchor.TopLeft).Pivot(UIAnchor.TopLeft).Width(900).Height(1000).X(10).Y(-10).Finish().
		CloseStyle();
		text.RaycastTarget(false);
		gameObject.SetActive(Parameters.values.showDebugInfo);
	}

	public void SetTickNumber(int tickNumber)
	{
		this.tickNumber = tickNumber;
		changed = true;
	}

	public void SetModelFPS(float fps, float actualGameSpeed, float averageModelTime)
	{
		modelFPS = fps;
		this.actualGameSpeed = actualGameSpeed;
		this.averageModelTime = averageModelTime;
		changed = true;
	}

	public void SetRenderFPS(float fps)
	{
		renderFPS = fps;
		changed = true;
	}

	public void SetDebugText1(string s)
	{
		debugText1 = s;
		changed = true;
	}

	public void SetDebugText3(string s)
	{
		debugText3 = s;
		changed = true;
	}

	public void SetDebugText4(string s)
	{
		debugText4 = s;
		changed = true;
	}

	void Update()
	{
		if (changed) {
			changed = false;
			text.Text("Tick: {0}\nModel: {1} tps, speed {2}, {3} ms\nRender: {4} fps\n{5}\n{6}\n{7}".Insert(
				tickNumber, modelFPS.ToString("0.#"), actualGameSpeed.ToString("0.##"), averageModelTime.ToString("0.##"), renderFPS.ToString("0.#"), debugText3, debugText4, debugText1));
		}
	}
}

/*
 * Static hub for the UI. Init builds a camera-rendered front canvas, a world-space canvas, a
 * background canvas with its own camera and an event system, then caches screen scale factors and
 * loads the sprite list. Sizes are scaled from a 1920x1080 design resolution by the scaleBy mode
 * and unscaled by division. It also keeps the named style registry and the style stack, whose
 * shared counter Style getters advance through GetNextStyle as they fall back.
 */
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.Collections.Generic;

public static class UIKit
{
	public const float NATIVE_SCREEN_WIDTH = 1920f;
	public const float NATIVE_SCREEN_HEIGHT = 1080f;

	/// <summary>
	/// These are zero until Init or UpdateScales runs, so every scaled dimension is 0 before then.
	/// </summary>
	private static float widthScale;
	private static float heightScale;

	public static Canvas uiCanvas;
	public static RectTransform uiCanvasRectTransform;
	public static Canvas backCanvas;
	public static Canvas worldCanvas;

	public static GraphicRaycaster uiCanvasCaster;
	public static GraphicRaycaster backCanvasCaster;
	public static GraphicRaycaster worldCanvasCaster;

	public static UIKit.ScaleType scaleBy = UIKit.ScaleType.ScreenHeight;

	/// <summary>
	/// Takes y from the first match among Upper, Middle, Lower and FillY, then x from Left, Center,
	/// Right and FillX. Fill gives 0 here and 1 in GetAnchorMax, which stretches across the parent:
	/// when only FillY and Left match, min is (0, 0) and max is (0, 1). An axis with no match logs
	/// an error and uses 0.5.
	/// </summary>
	public static Vector2 GetAnchorMin(UIAnchor anchor)
	{
		float x;
		float y;
		if(anchor.Matches(UIAnchor.Upper))
		{
			y = 1f;
		}
		else if(anchor.Matches(UIAnchor.Middle))
		{
			y = 0.5f;
		}
		else if(anchor.Matches(UIAnchor.Lower))
		{
			y = 0f;
		}
		else if(anchor.Matches(UIAnchor.FillY))
		{
			y = 0f;
		}
		else
		{
			Debug.LogError("Error: No anchor set in y direction.");
			y = 0.5f;
		}

		if(anchor.Matches(UIAnchor.Left))
		{
			x = 0f;
		}
		else if(anchor.Matches(UIAnchor.Center))
		{
			x = 0.5f;
		}
		else if(anchor.Matches(UIAnchor.Right))
		{
			x = 1f;
		}
		else if(anchor.Matches(UIAnchor.FillX))
		{
			x = 0f;
		}
		else
		{
			Debug.LogError("Error: No anchor set in x direction.");
			x = 0.5f;
		}
		

		return new Vector2(x, y);
	}

	public static Vector2 GetAnchorMax(UIAnchor anchor)
	{
		float x;
		float y;
		if(anchor.Matches(UIAnchor.Upper))
		{
			y = 1f;
		}
		else if(anchor.Matches(UIAnchor.Middle))
		{
			y = 0.5f;
		}
		else if(anchor.Matches(UIAnchor.Lower))
		{
			y = 0f;
		}
		else if(anchor.Matches(UIAnchor.FillY))
		{
			y = 1f;
		}
		else
		{
			Debug.LogError("Error: No anchor set in y direction.");
			y = 0.5f;
		}

		if(anchor.Matches(UIAnchor.Left))
		{
			x = 0f;
		}
		else if(anchor.Matches(UIAnchor.Center))
		{
			x = 0.5f;
		}
		else if(anchor.Matches(UIAnchor.Right))
		{
			x = 1f;
		}
		else if(anchor.Matches(UIAnchor.FillX))
		{
			x = 1f;
		}
		else
		{
			Debug.LogError("Error: No anchor set in x direction.");
			x = 0.5f;
		}

		return new Vector2(x, y);
	}

	public static float screenWidth
	{
		get
		{
			return Screen.width;
		}
	}

	public static float screenHeight
	{
		get
		{
			return Screen.height;
		}
	}

	/// <summary>
	/// Must run before any UI is created, scaled or given sprites, since those use the canvases,
	/// scale factors and sprite list set here.
	/// </summary>
	public static void Init()
	{
		GameObject uiCanvasGameObject = new GameObject();
		uiCanvas = uiCanvasGameObject.AddComponent<Canvas>();
		uiCanvas.name = "UICanvas";
		uiCanvas.renderMode = RenderMode.ScreenSpaceCamera;
		uiCanvasGameObject.layer = LayerMask.NameToLayer("UI");
		uiCanvasRectTransform = uiCanvas.GetRectTransform();

		CanvasScaler scaler = uiCanvasGameObject.AddComponent<CanvasScaler>();
		scaler.scaleFactor = 1f;
		scaler.referencePixelsPerUnit = 100f;
		
		uiCanvasCaster = uiCanvasGameObject.AddComponent<GraphicRaycaster>();

		// The UI camera has depth 1 and clears only depth, so it draws over cameras with lower
		// depth. It culls everything except the UI layer, which CreateUI children inherit from the
		// canvas.
		GameObject camGameObject = new GameObject();
		Camera cam = camGameObject.AddComponent<Camera>();
		cam.name = "UICamera";
		uiCanvas.renderMode = RenderMode.ScreenSpaceCamera;
		uiCanvas.worldCamera = cam;
		cam.depth = 1;
		cam.clearFlags = CameraClearFlags.Depth;
		cam.cullingMask = 1 << LayerMask.NameToLayer("UI");
		cam.orthographic = true;
		cam.orthographicSize = 1f;
		
		GameObject eventSystem = new GameObject();
		eventSystem.name = "EventSystem";
		eventSystem.AddComponent<EventSystem>();
		eventSystem.AddComponent<StandaloneInputModule>();
		
		GameObject worldCanvasGameObject = new GameObject();
		worldCanvas = worldCanvasGameObject.AddComponent<Canvas>();
		worldCanvas.name = "WorldCanvas";
		worldCanvas.renderMode = RenderMode.WorldSpace;
		worldCanvasGameObject.layer = LayerMask.NameToLayer("WorldUI");
		
		worldCanvasCaster = worldCanvasGameObject.AddComponent<GraphicRaycaster>();
		
		GameObject backCanvasGameObject = new GameObject();
		backCanvas = backCanvasGameObject.AddComponent<Canvas>();
		backCanvas.name = "BackCanvas";
		backCanvasGameObject.layer = LayerMask.NameToLayer("BackUI");
		
		CanvasScaler backScaler = backCanvasGameObject.AddComponent<CanvasScaler>();
		backScaler.scaleFactor = 1f;
		backScaler.referencePixelsPerUnit = 100f;
		
		backCanvasCaster = backCanvasGameObject.AddComponent<GraphicRaycaster>();
		
		// Depth -2 and a solid-color clear make this camera draw first and wipe the frame, so the
		// back canvas sits behind cameras with higher depth.
		GameObject backCamGameObject = new GameObject();
		Camera backCam = backCamGameObject.AddComponent<Camera>();
		backCam.name = "BackUICamera";
		backCanvas.renderMode = RenderMode.ScreenSpaceCamera;
		backCanvas.worldCamera = backCam;
		backCam.depth = -2;
		backCam.clearFlags = CameraClearFlags.SolidColor;
		backCam.cullingMask = 1 << LayerMask.NameToLayer("BackUI");
		backCam.orthographic = true;
		backCam.orthographicSize = 1f;

		UpdateScales();

		spriteList = Resources.Load<SpriteList>("SpriteList");
		spriteList.Init();
	}
	
	public static void UpdateScales()
	{
		// Screen size is read only here, so this must be called again after a resolution change.
		widthScale = screenWidth / NATIVE_SCREEN_WIDTH;
		heightScale = screenHeight / NATIVE_SCREEN_HEIGHT;
	}
	
	/// <summary>
	/// Creates a child UIObject of type T. It is parented without keeping world position and given
	/// the parent's layer, so the same camera draws it. Zeroed offsets set size delta and anchored
	/// position to zero, so the element fills its anchor rectangle. The id is assigned before
	/// CreateUI so the element's own setup can read it.
	/// </summary>
	public static T CreateUI<T>(RectTransform parent, string id = null) where T : UIObject
	{
		GameObject go = new GameObject();
		RectTransform rectTransform = go.AddComponent<RectTransform>();
		rectTransform.SetParent(parent, false);
		go.layer = parent.gameObject.layer;
		
		rectTransform.offsetMin = Vector2.zero;
		rectTransform.offsetMax = Vector2.zero;
		
		go.name = typeof(T).ToString();
		T element = go.AddComponent<T>();
		element.id = id;
		element.CreateUI();
		
		return element;
	}

	public static void ScaleBy(UIKit.ScaleType scaleType)
	{
		scaleBy = scaleType;
	}

	public static Vector3 ScaleVector(Vector3 v)
	{
		return new Vector3(UIKit.ScaleXDimension(v.x), UIKit.ScaleYDimension(v.y), v.z);
	}

	public static float ScaleFont(float fontSize)
	{
		return Mathf.Round(UIKit.ScaleDimension(fontSize, false));
	}

	public static float ScaleXDimension(float dim)
	{
		return UIKit.ScaleDimension(dim, true);
	}

	public static float ScaleYDimension(float dim)
	{
		return UIKit.ScaleDimension(dim, false);
	}

	/// <summary>
	/// E.g. scaling by height on a 1280x720 screen gives heightScale 0.667, so 300 becomes 200.
	/// XByWidthYByHeight picks the factor by axis, and other values use height; results are
	/// rounded.
	/// </summary>
	private static float ScaleDimension(float dim, bool isX)
	{
		switch(UIKit.scaleBy)
		{
			case UIKit.ScaleType.ScreenWidth:
			{
				return Mathf.Round(dim * UIKit.widthScale);
			}
			case UIKit.ScaleType.ScreenHeight:
			{
				return Mathf.Round(dim * UIKit.heightScale);
			}
			case UIKit.ScaleType.XByWidthYByHeight:
			{
				if(isX)
				{
					return Mathf.Round(dim * UIKit.widthScale);
				}
				else
				{
					return Mathf.Round(dim * UIKit.heightScale);
				}
			}                
		}

		return Mathf.Round(dim * UIKit.heightScale);
	}

	public static float UnscaleXDimension(float dim)
	{
		return UIKit.UnscaleDimension(dim, true);
	}

	public static float UnscaleYDimension(float dim)
	{
		return UIKit.UnscaleDimension(dim, false);
	}

	/// <summary>
	/// Inverse of ScaleDimension; both directions round, so a round trip can be off by one unit.
	/// </summary>
	private static float UnscaleDimension(float dim, bool isX)
	{
		switch(UIKit.scaleBy)
        {
			case UIKit.ScaleType.ScreenWidth:
			{
				return Mathf.Round(dim / UIKit.widthScale);
			}
			case UIKit.ScaleType.ScreenHeight:
			{
				return Mathf.Round(dim / UIKit.heightScale);
			}
			case UIKit.ScaleType.XByWidthYByHeight:
			{
				if(isX)
				{
					return Mathf.Round(dim / UIKit.widthScale);
				}
				else
				{
					return Mathf.Round(dim / UIKit.heightScale);
				}
			}                
		}

		return Mathf.Round(dim / UIKit.heightScale);
	}

	static Dictionary<string, Style> styleByName = new Dictionary<string, Style>();
	/// <summary>
	/// Index 0 is the most recently opened style and is consulted first; styles opened earlier are
	/// reached through fallback.
	/// </summary>
	static List<Style> styleStack = new List<Style>();
	static int currentStyleNumber = 0; // if it's not zero then it's assumed that it has been reset before use, good to call so we know how far back it's resetting to

	public static void AddStyle(string styleName, Style style)
	{
		style.name = styleName;
		styleByName[styleName] = style;
	}

	/// <summary>
	/// OpenStyle and CloseStyle push and pop at the front. An unregistered name throws
	/// KeyNotFoundException.
	/// </summary>
	public static void OpenStyle(string styleName)
	{
		styleStack.Insert(0, styleByName[styleName]);
	}

	public static void CloseStyle()
	{
		styleStack.RemoveAt(0);
	}

	public static Style GetFirstStyle()
	{
		// The counter is set to -1 so GetNextStyle returns index 0. With stack [A, B, C] this
		// returns A, and a value missing on A is read from B, then from C, and then GetNextStyle
		// throws.
		currentStyleNumber = -1;
		return GetNextStyle();
	}

	public static Style GetNextStyle()
	{
		// The counter only advances here, so a read that skips GetFirstStyle or ResetStyleNumber
		// continues from where the last chain stopped.
		currentStyleNumber += 1;
		if(styleStack.Count > currentStyleNumber)
		{
			return styleStack[currentStyleNumber];
		}
		else
		{
			throw new System.Exception("Error: No default style set for this attribute.");
		}
	}

	internal static void CheckStyleStackGlobalOnly()
	{
	}

	public static void ResetStyleNumber()
	{
		// Assumes the caller holds styleStack[0], so the next fallback returns index 1.
		currentStyleNumber = 0;
	}

	static SpriteList spriteList;
	public static Sprite GetSprite(string name)
	{
		return spriteList.GetSprite(name);
	}

	public enum ScaleType 
	{
        ScreenWidth,
        ScreenHeight,
        XByWidthYByHeight
    }
}

/*
 * Captures a set number of frames to PNG files with transparency. It renders the scene once on a
 * black background and once on a white background, then works out each pixel's alpha from the
 * difference between the two. Start picks a fresh output folder, fixes the capture frame rate and
 * creates two orthographic cameras that copy the world camera's position, rotation and size.
 * Without a Pro license (HasProLicense false) the two cameras split the screen into left and right
 * halves, and the screen is read back instead of render textures. While not done, each Update
 * starts the Capture coroutine, which pauses time, reads both images, writes one PNG and restores
 * the time scale. Once enough frames are written Capture sets done, and LateUpdate releases the
 * textures and removes the component.
 */
using UnityEngine;
using System.Collections;
using System.IO;

/*
 * Designed for camera orthographic. Works best with 100% scale factor screen view. 
 */
public class AnimationToPNG : MonoBehaviour
{
	public string animationName = "";
	Camera whiteCam;
	Camera blackCam;

	public string folder = "PNG_Animations";
	/// <summary>
	/// Assigned to Time.captureFramerate, so game time advances by 1/frameRate per rendered frame
	/// however long a capture takes.
	/// </summary>
	public int frameRate = 1;
	/// <summary>
	/// Number of PNGs written before Capture sets done.
	/// </summary>
	public int framesToCapture = 1;
	public float pixelsToWorldUnit = 150.0f;
    string realFolder = "";
	bool useRenderTexture;
	/// <summary>
	/// Count of PNGs written so far, compared with framesToCapture.
	/// </summary>
	int videoframe;
    /// <summary>
    /// Time scale at Start. Capture sets the scale to 0 while it works and puts this value back
    /// after each file is written.
    /// </summary>
    float originaltimescaleTime;
	bool done;
	bool readyToCapture;
    float cameraSize;
    Texture2D texb;
    Texture2D texw;
    Texture2D outputtex;
    RenderTexture blackCamRenderTexture;
    RenderTexture whiteCamRenderTexture;
    
	public void Start()
	{
		useRenderTexture = Application.HasProLicense();
		
		Time.captureFramerate = frameRate;
		realFolder = folder;

		int count = 1;
		// Takes the first name that does not exist yet: "PNG_Animations", then "PNG_Animations1",
		// "PNG_Animations2", and so on.
		while (Directory.Exists(realFolder))
		{
			realFolder = folder + count;
			count++;
		}

		Directory.CreateDirectory(realFolder);
		originaltimescaleTime = Time.timeScale;
        cameraSize = Screen.width / (Screen.width / Screen.height * 2 * pixelsToWorldUnit);

        GameObject b = new GameObject("Black Camera");
		b.transform.position = Backbone.instance.worldCamera.cameraInstance.transform.position;
		b.transform.eulerAngles = Backbone.instance.worldCamera.cameraInstance.transform.eulerAngles;
		blackCam = b.AddComponent<Camera>();
		blackCam.backgroundColor = Color.black;
		blackCam.orthographic = true;
        blackCam.orthographicSize = cameraSize;
        blackCam.orthographicSize = Backbone.instance.worldCamera.cameraInstance.orthographicSize;
		blackCam.tag = "MainCamera";
		
		GameObject c = new GameObject("White Camera");
		c.transform.position = Backbone.instance.worldCamera.cameraInstance.transform.position;
		c.transform.eulerAngles = Backbone.instance.worldCamera.cameraInstance.transform.eulerAngles;
		whiteCam = c.AddComponent<Camera>();
		whiteCam.backgroundColor = Color.white;
		whiteCam.orthographic = true;
		whiteCam.orthographicSize = Backbone.instance.worldCamera.cameraInstance.orthographicSize;
		
		if(!useRenderTexture)
		{
			// Without render textures both cameras draw to the screen, black on the left half and
			// white on the right, so a single screen read holds both images.
			blackCam.rect = new Rect(0, 0, 0.5f, 1);
			whiteCam.rect = new Rect(0.5f, 0, 0.5f, 1);
		}
		
		readyToCapture = true;
	}
	
	void Update()
	{
		if(!done)
		{
			if(readyToCapture)
			{
				StartCoroutine(Capture());
			}
		}
	}
	
	/// <summary>
	/// Runs once done is set: destroys the frame textures, and in render-texture mode detaches,
	/// frees and destroys the render textures and both cameras. It then removes this component so
	/// capturing stops.
	/// </summary>
	void LateUpdate()
	{
		if(done)
		{
            DestroyImmediate(texb);
            DestroyImmediate(texw);
            DestroyImmediate(outputtex);
            if (useRenderTexture)
			{
				whiteCam.targetTexture = null;
				RenderTexture.active = null;
				DestroyImmediate(whiteCamRenderTexture);
				Destroy(whiteCam.gameObject);
				blackCam.targetTexture = null;
				RenderTexture.active = null;
				DestroyImmediate(blackCamRenderTexture);
				Destroy(blackCam.gameObject);
			}
			done = false;
			Destroy(this);
		}
	}

	IEnumerator Capture()
	{
		if(videoframe < framesToCapture)
		{
			// The name uses Time.frameCount, not videoframe, padded to four digits; at frame 37 it
			// is "<folder>/<animationName>0037.png".
			string filename = string.Format("{0}/" + animationName + "{1:D04}.png", realFolder, Time.frameCount);
            
			Time.timeScale = 0;
			
			// ReadPixels must run after the frame has finished rendering, so the pixel reads wait
			// for end of frame.
			yield return new WaitForEndOfFrame();
			
			// Frees the previous frame's textures before new ones are allocated.
			if (texb) DestroyImmediate(texb);
			if (texw) DestroyImmediate(texw);
			if (outputtex) DestroyImmediate(outputtex);
			
			if(useRenderTexture)
			{
				//Render black first
				if (blackCamRenderTexture == null) blackCamRenderTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
				if (whiteCamRenderTexture == null) whiteCamRenderTexture = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
				blackCam.targetTexture = blackCamRenderTexture;
                blackCam.Render();
                RenderTexture.active = blackCamRenderTexture;
                // GetTex2D reads whatever RenderTexture.active is, so making each camera's texture
                // active before the read picks which image is copied.
                texb = GetTex2D(true);

				//Render white
				whiteCam.targetTexture = whiteCamRenderTexture;
                whiteCam.Render();
                RenderTexture.active = whiteCamRenderTexture;
                texw = GetTex2D(true);				
			}
			else
			{
				// In split-screen mode texb holds the full screen (both halves) and texw only the
				// left half. The compositing below reads both halves from texb.
				texb = GetTex2D(true);
                texw = GetTex2D(false);
            }
			
			if(texw && texb)
			{
				int width = Screen.width;
				int height = Screen.height;
				if(!useRenderTexture)
				{
					width /= 2;
                }
                outputtex = new Texture2D(width, height, TextureFormat.RGBAHalf, false);
                for (int y = 0; y < outputtex.height; ++y)
                {
                    for (int x = 0; x < outputtex.width; ++x)
                    {
                        float alpha;
                        if (useRenderTexture)
                        {
                            // A pixel with opacity a and colour c shows a*c on black and a*c + (1
                            // - a) on white. White minus black in the red channel therefore gives
                            // 1 - a, which the next step turns into alpha.
                            alpha = texw.GetPixel(x, y).r - texb.GetPixel(x, y).r;
                        }
                        else
                        {
                            // x + width reads the same pixel in the right half, which holds the
                            // white camera's image.
                            alpha = texb.GetPixel(x + width, y).r - texb.GetPixel(x, y).r;
                        }
                        alpha = 1f - alpha;

                        Color color;
                        // A fully transparent pixel becomes clear, which also avoids dividing by
                        // zero below.
                        if (alpha == 0)
                        {
                            color = Color.clear;
                        }
                        else
                        {
                            // The black image holds colour times alpha, so dividing restores the
                            // colour. Example: black 0.2 and white 0.7 give a difference of 0.5,
                            // alpha 0.5 and colour 0.4.
                            color = texb.GetPixel(x, y) / alpha;
                        }
                        color.a = alpha;

                        outputtex.SetPixel(x, y, color);
                    }
                }

                byte[] bytes = outputtex.EncodeToPNG();
				
				File.WriteAllBytes(filename, bytes);
				
				Time.timeScale = originaltimescaleTime;

				videoframe++;
			}
		}
		else
		{
			Debug.Log("Complete! " + videoframe + " videoframes rendered (0 indexed)");
			done = true;
		}
	}

    /// <summary>
    /// Copies from the current render target (the screen, or the active render texture) starting at
    /// the bottom-left. With renderAll false only the left half is read, so a 1920-wide screen
    /// gives 960.
    /// </summary>
    Texture2D GetTex2D(bool renderAll)
    {

        int width = Screen.width;
        int height = Screen.height;
        if (!renderAll)
        {
            width /= 2;
        }
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGBAHalf, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        return tex;
    }
}

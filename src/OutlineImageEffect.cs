using UnityEngine;

/// <summary>
/// Renders objects on layer "Outline" + outlineNumber with DrawSimple into a frame-sized texture,
/// then blits that over the frame through blitBlurMaterial.
/// </summary>
public class OutlineImageEffect : MonoBehaviour
{
    public int outlineNumber;

    private Camera AttachedCamera;
    public Shader DrawSimple;
    private Camera TempCam;
    public RenderTexture TempRT;

    public Material blitBlurMaterial;
    public Material blitDirectMaterial;

    private void Start()
    {
        AttachedCamera = GetComponent<Camera>();
        GameObject TempCamObject = new GameObject ();
		TempCam = TempCamObject.AddComponent<Camera>();
		TempCam.enabled = false;
		TempCamObject.name = "OutlineCamera (Inactive)";
		// The camera stays disabled so it only renders when RenderWithShader is called, and it is
		// parented so it is destroyed with this object.
		TempCamObject.transform.SetParent (this.transform);
    }

    // Called by camera after is has rendered the scene
    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Copying every frame keeps position and projection in step with the main camera. The
        // clear and culling overrides must come after this, or the copy resets them.
        TempCam.CopyFrom(AttachedCamera);

		//Need to clear the backgroup as such a small renderTexture is going to return no or too little
		//information for a skybox
		TempCam.clearFlags = CameraClearFlags.SolidColor;
		TempCam.backgroundColor = Color.black;

        //Set the Camera to only render the chosen layer
        TempCam.cullingMask = 1 << LayerMask.NameToLayer("Outline" + outlineNumber);

        //Create the RenderTexture, or recreate it when it no longer fits the current source texture
        if (TempRT == null)
        {
            Debug.Log("Creating render texture with size: " + source.width + "x" + source.height);
            TempRT = new RenderTexture(source.width, source.height, 0, RenderTextureFormat.ARGB32);
        }
        else if (TempRT.width != source.width || TempRT.height != source.height)
        {
            Debug.Log("Recreating render texture with size: " + source.width + "x" + source.height);
            // Frees the old texture's GPU memory before the reference is replaced.
            TempRT.Release();
            TempRT = new RenderTexture(source.width, source.height, 0, RenderTextureFormat.ARGB32);
        }

        TempCam.targetTexture = TempRT;

        //Render the scene with the specific shader without attempting to make a change further down the pipeline
        TempCam.RenderWithShader(DrawSimple, string.Empty);

        // Blit passes TempRT as _MainTex, so the material sees both the outline mask and the
        // original frame.
        blitBlurMaterial.SetTexture("_SceneTex", source);
        Graphics.Blit(TempRT, destination, blitBlurMaterial);
        
    }

    void OnDisable()
    {
        if (TempRT != null)
        {
            TempRT.Release();
        }
        // Clearing the reference makes the next OnRenderImage create a fresh texture.
        TempRT = null;
    }
}

/*
 * Captures the rendered camera image on request, either as an in-memory thumbnail or as a PNG file
 * written to a given path. Callers set captureNewThumb or captureSaveScreen and enable the
 * component. OnRenderImage serves the request and then disables the component, so each capture
 * needs it enabled again. The image is always passed on unchanged to the destination.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class TakeScreenshotCamera : MonoBehaviour
{
    public string captureSaveScreen { get; set; }
    public bool captureNewThumb;
    public Texture2D currentThumb;

    Camera _attachedCamera;
    const float ASPECT_RATIO = 360f/640;
    private const int THUMB_WIDTH = 384;
    private const int ThumbHeight = 200;

    public Camera attachedCamera
    {
        get
        {
            if(_attachedCamera == null)
            {
                _attachedCamera = GetComponent<Camera>();
            }
            return _attachedCamera;
        }
    }

    public static string Path
    {
        get
        {
            // The Screenshots folder under the user data path is created on access if it is
            // missing.
            string path = Backbone.USER_DATA_PATH + "Screenshots/";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
    }

    public void GetThumb()
    {
    }

    void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
    {
        if (captureNewThumb)
        {
            try
            {
                // The previous thumbnail texture is destroyed before a new one replaces it.
                if (currentThumb != null)
                {
                    Destroy(currentThumb);
                }
                Texture2D screenImage = new Texture2D(attachedCamera.pixelWidth, attachedCamera.pixelHeight, ConvertRenderTextureFormat(sourceTexture.format), false);
                // ReadPixels copies the camera's pixel rectangle from the active render target
                // into the new texture, and Apply uploads it.
                screenImage.ReadPixels(new Rect(0, 0, attachedCamera.pixelWidth, attachedCamera.pixelHeight), 0, 0);
                screenImage.Apply();

                // Scales to 200 pixels high while keeping the aspect ratio: a 1920 by 1080 camera
                // gives 200/1080*1920 = 355.6, rounded to 356 wide.
                currentThumb = Resize(screenImage, Mathf.RoundToInt(200f / attachedCamera.pixelHeight * attachedCamera.pixelWidth), ThumbHeight);
                Destroy(screenImage);
                captureNewThumb = false;
                this.enabled = false;
            }
            catch (Exception e)
            {
                // On failure, including an unsupported format, the request is still cleared and
                // the component disabled, so it is not retried every frame.
                Debug.LogWarning("Error creating thumbnail for save: " + e.ToString());
                captureNewThumb = false;
                this.enabled = false;
            }
        }

        if (captureSaveScreen != null)
        {
            try
            {
                Texture2D screenImage = new Texture2D(attachedCamera.pixelWidth, attachedCamera.pixelHeight, ConvertRenderTextureFormat(sourceTexture.format), false);
                screenImage.ReadPixels(new Rect(0, 0, attachedCamera.pixelWidth, attachedCamera.pixelHeight), 0, 0);
                screenImage.Apply();

                // Saving runs as a coroutine on the Backbone instance rather than on this
                // component, and that coroutine destroys the captured texture when done.
                SingletonPrefab<Backbone>.instance.StartCoroutine(SaveToDisc(screenImage, captureSaveScreen));
                captureSaveScreen = null;
                this.enabled = false;
            }
            catch (Exception e)
            {
                Debug.LogWarning("Error taking UI-free screenshot: " + e.ToString());
                captureSaveScreen = null;
                this.enabled = false;
            }
        }

        // Without this Blit, the camera's output would not reach the destination.
        Graphics.Blit(sourceTexture, destTexture);
    }

    private IEnumerator SaveToDisc(Texture2D tex, string path)
    {
        // Encoding and writing happen after one-frame waits, so the work is spread over separate
        // frames.
        yield return null;
        byte[] bytes = tex.EncodeToPNG();
        string filename = path;
        yield return null;
        File.WriteAllBytes(filename, bytes);
        Debug.Log("Screenshot taken to: " + path);
        Destroy(tex);
    }

    public Texture2D Resize(Texture2D sourceTex, int Width, int Height)
    {
        Texture2D tex2D = new Texture2D(Width, Height, sourceTex.format, true);
        Color[] Colors = new Color[Width * Height];

        for (int Index = 0; Index < Height; Index++)
        {
            for (int Index2 = 0; Index2 < Width; Index2++)
            {
                // Each destination pixel samples the source bilinearly at u = x/Width and v =
                // y/Height, so at width 356, column 178 samples u = 0.5. Colors are filled row by
                // row, starting from the bottom row, as SetPixels expects.
                float U = Index2 * (1.0f / Width);
                float V = Index * (1.0f / Height);
                Colors[(Index * Width) + Index2] = sourceTex.GetPixelBilinear(U, V);
            }
        }

        tex2D.SetPixels(Colors);
        tex2D.Apply();

        return tex2D;
    }

    TextureFormat ConvertRenderTextureFormat(RenderTextureFormat rFormat)
    {
        // Maps six render texture formats to texture formats; any other format throws, and the
        // callers in OnRenderImage catch and log that.
        switch(rFormat)
        {
            case RenderTextureFormat.ARGB32:
                return TextureFormat.ARGB32;
            case RenderTextureFormat.ARGB4444:
                return TextureFormat.ARGB4444;
            case RenderTextureFormat.ARGBFloat:
                return TextureFormat.RGBAFloat;
            case RenderTextureFormat.ARGBHalf:
                return TextureFormat.RGBAHalf;
            case RenderTextureFormat.BGRA32:
                return TextureFormat.BGRA32;
            case RenderTextureFormat.RGB565:
                return TextureFormat.RGB565;
            default:
                throw new Exception("Error: Render Texture format {0} not supported. Cannot save thumbnail.".Insert(rFormat.ToString()));
        }
    }
}

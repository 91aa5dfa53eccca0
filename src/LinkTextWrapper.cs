/*
 * Text with clickable, highlighted links. Every LateUpdate it finds which link, if any, is under
 * the mouse using the UI camera. It then recolors the previously highlighted link back to the link
 * color and the new one to the highlight color. A click looks up the link again at the mouse
 * position and passes its link ID to the callback set through LinkCallback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// A text wrapper that also handles link events, which allows posting of links in texts.
/// </summary>
public class LinkTextWrapper : TextWrapper, 
    IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{

    /// <summary>
    /// Index of the link currently drawn highlighted, or -1 when none is.
    /// </summary>
    private int pCurrentLink = -1;

    Color linkColor = Utility.ColorFromHex(0x28B7FFFF);

    Color highlightColor = Utility.ColorFromHex(0xFFA221FF);

    public bool hover = false;

    Action<string> linkCallback;

    public override void CreateUI()
    {
        base.CreateUI();

        text.raycastTarget = true;
    }

    void LateUpdate()
    {
        int linkIndex;

        if(TMP_TextUtilities.IsIntersectingRectTransform(text.rectTransform, Input.mousePosition, SingletonPrefab<Backbone>.instance.uiCamera))
        {
            linkIndex = TMP_TextUtilities.FindIntersectingLink(text, Input.mousePosition, SingletonPrefab<Backbone>.instance.uiCamera);
        }
        else
        {
            linkIndex = -1;
        }

        // Runs before the highlight step so moving straight from one link to another works. Going
        // from link 0 to link 2 first resets link 0, then the next block highlights link 2. Moving
        // off all links only resets.
        if (pCurrentLink != -1 && linkIndex != pCurrentLink)
        {
            SetLinkToColor(pCurrentLink, linkColor);
            pCurrentLink = -1;
        }

        if (linkIndex != -1 && linkIndex != pCurrentLink)
        {
            pCurrentLink = linkIndex;
            SetLinkToColor(linkIndex, highlightColor);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        TMP_LinkInfo linkInfo;

        if ((GetLinkInfo(out linkInfo)))
        {
            linkCallback(linkInfo.GetLinkID());
        }
    }

    bool GetLinkInfo(out TMP_LinkInfo linkInfo)
    {
        var index = GetLinkIndex();
        if (index != -1)
        {
            linkInfo = text.textInfo.linkInfo[index];
            return true;
        }
        linkInfo = new TMP_LinkInfo();
        return false;
    }

    int GetLinkIndex()
    {
        return TMP_TextUtilities.FindIntersectingLink(text, Input.mousePosition, SingletonPrefab<Backbone>.instance.uiCamera);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hover = true;
    }

    void SetLinkToColor(int linkIndex, Color32 color)
    {
        TMP_LinkInfo linkInfo = text.textInfo.linkInfo[linkIndex];

        // Each visible character is a quad whose four vertices start at vertexIndex, so all four
        // get the color. Characters that are not visible are not written.
        for (int i = 0; i < linkInfo.linkTextLength; i++)
        { 
            int characterIndex = linkInfo.linkTextfirstCharacterIndex + i;
            TMP_CharacterInfo charInfo = text.textInfo.characterInfo[characterIndex];

            int meshIndex = charInfo.materialReferenceIndex;
            int vertexIndex = charInfo.vertexIndex;

            Color32[] vertexColors = text.textInfo.meshInfo[meshIndex].colors32;

            if (charInfo.isVisible)
            {
                vertexColors[vertexIndex + 0] = color;
                vertexColors[vertexIndex + 1] = color;
                vertexColors[vertexIndex + 2] = color;
                vertexColors[vertexIndex + 3] = color;
            }

		}

		// Pushes the edited vertex colors to the mesh; without this the recoloring would not show.
		text.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
	}

    public void OnPointerExit(PointerEventData eventData)
    {
        hover = false;
    }

    internal LinkTextWrapper LinkCallback(Action<string> linkCallback)
    {
        this.linkCallback = linkCallback;

        return this;
    }
}

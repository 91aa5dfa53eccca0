/*
 * Turns a skill bar into a clickable button: a Unity Button on the same object tints an added
 * background image, and pointer events are routed to chained callbacks for left, middle and right
 * clicks, hover, press and release. The public interactable flag gates the click and hover sounds
 * and callbacks, while press and release callbacks fire regardless. A tooltip set through this
 * class is shown on hover and hidden on exit.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkillBarButton : SkillBar, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler {

    Image background;
    Button button;

    public bool interactable = true;

    public Action LeftClick;
    Action RightClick;
    Action MiddleClick;

    Action HoverOver;
    Action HoverOut;

    Action Down;
    Action Up;

    /// <summary>
    /// Separate from the base class's tooltip; the hover handlers here read this one, and null
    /// means no tooltip is shown.
    /// </summary>
    string tooltip;

    public override void CreateUI() {
        base.CreateUI();

        Pivot(UIAnchor.MiddleCenter);

        background = gameObject.AddComponent<Image>();

        button = gameObject.AddComponent<Button>();
        button.targetGraphic = background;

        UIExtensions.DisableNavigation(button);
    }

    public override void Style() {
        base.Style();

        button.colors = style.buttonColorBlock;

        // A non-zero border width picks a sprite by name, e.g. 2 gives "2pxborder", drawn sliced
        // with a hollow centre so only the frame is tinted.
        if (style.buttonBorder != 0) {
            background.sprite = UIKit.GetSprite(style.buttonBorder + "pxborder");
            background.type = Image.Type.Sliced;
            background.fillCenter = false;
        }
    }

    public void SetHighlightColor(Color color) {
        // Rebuilds the block keeping the normal and disabled colours; fields not listed, such as
        // fadeDuration, take their default values.
        button.colors = new ColorBlock() {
            normalColor = button.colors.normalColor,
            highlightedColor = color,
            pressedColor = color,
            disabledColor = button.colors.disabledColor,
            colorMultiplier = 1
        };
    }

    public void SetDisabled(Color color) {
        button.colors = new ColorBlock() {
            normalColor = button.colors.normalColor,
            highlightedColor = button.colors.highlightedColor,
            pressedColor = button.colors.pressedColor,
            disabledColor = color,
            colorMultiplier = 1
        };
    }

    /// <summary>
    /// Both are set: the Button governs its own tint state, while the field is what the pointer
    /// handlers below check.
    /// </summary>
    public SkillBarButton Interactable(bool v) {
        button.interactable = v;
        interactable = v;
        return this;
    }

    public SkillBarButton BlockRaycasts(bool v) {
        // Turning blocking off writes through canvasGroup directly; turning it on only happens
        // when a canvas group already exists.
        if (!v || DoesCanvasGroupAlreadyExist())
            canvasGroup.blocksRaycasts = v;

        return this;
    }

    internal SkillBarButton Tooltip(string v) {
        tooltip = v;
        return this;
    }

    #region Click
    public SkillBarButton SetColorBlock(ColorBlock colorBlock) {
        button.colors = colorBlock;
        return this;
    }


    public SkillBarButton ClearCallbacks() {

        LeftClick = null;
        RightClick = null;
        MiddleClick = null;

        HoverOver = null;
        HoverOut = null;

        Down = null;
        Up = null;

        return this;
    }


    public SkillBarButton OnClick(Action onClick) {
        // Handlers are added with +=, so repeated calls stack and all of them run; ClearCallbacks
        // drops every kind at once.
        LeftClick += onClick;
        return this;
    }
    public SkillBarButton OnRightClick(Action onClick) {
        RightClick += onClick;
        return this;
    }
    public SkillBarButton OnMiddleClick(Action onClick) {
        MiddleClick += onClick;
        return this;
    }

    public SkillBarButton OnDown(Action onDown) {
        Down += onDown;
        return this;
    }

    public SkillBarButton OnUp(Action onUp) {
        Up += onUp;
        return this;
    }


    public void OnPointerClick(PointerEventData eventData) {
        if (interactable) {
            // The sound name is built from soundId, "click_" plus the id, and plays for any mouse
            // button, even one with no callback.
            SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("click_" + soundId));

            if (eventData.button == PointerEventData.InputButton.Left) {
                if (LeftClick != null)
                    LeftClick();
            } else if (eventData.button == PointerEventData.InputButton.Middle) {
                if (MiddleClick != null)
                    MiddleClick();
            } else if (eventData.button == PointerEventData.InputButton.Right) {
                if (RightClick != null)
                    RightClick();
            }
        }
    }
    #endregion

    #region Hover   
    public SkillBarButton OnHoverOver(Action onHoverOver) {
        HoverOver += onHoverOver;
        return this;
    }

    public SkillBarButton OnHoverOut(Action onHoverOut) {
        HoverOut += onHoverOut;
        return this;
    }

    public virtual void OnPointerEnter(PointerEventData eventData) {
        if (interactable) {
            SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("hover_" + soundId));

            if (HoverOver != null)
                HoverOver();

            if (tooltip != null)
                SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(tooltip, this, true);
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData) {
        if (interactable) {
            if (HoverOut != null)
                HoverOut();
        }
        // Hiding sits outside the interactable check so a tooltip shown before the button was
        // disabled still goes away.
        if (tooltip != null)
            SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
    }

    public void OnPointerDown(PointerEventData eventData) {
        if (Down != null)
            Down();
    }


    public void OnPointerUp(PointerEventData eventData) {
        if (Up != null)
            Up();
    }
    #endregion
}

/*
 * Extends the confirmation dialog with width and height fields for a custom screen resolution.
 * Each field accepts an integer of up to four characters. The confirm button, also bound to Enter,
 * joins the fields as "WxH", stores that under the "resolution" setting and applies it with the
 * saved screen mode, falling back to "fullscreenWindow". Cancel only dismisses.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable

public class CustomResolutionDialog : ConfirmationDialog {
    Layout inputLayout;
    InputWrapper widthInput;
    InputWrapper heightInput;

    public override void CreateUI() {
        base.CreateUI();

        OpenStyle(StyleSheet.ConfirmationDialogMainBackground);
        OpenStyle(StyleSheet.CustomResolutionDialog);

        // The input row is added after the base class's button row, so it sits below the buttons
        // until the reorder at the end.
        mainPanelLayout.Add(out inputLayout).Horizontal().ChildAlignment(TextAnchor.MiddleCenter).DisableChildForceExpandWidth().DisableChildForceExpandHeight()
            .ScaledSpacing(0).Padding(22, 22, 40, 40).FlexibleHeight(0)
                .Add<TextWrapper>().Text(SS.Get("resolutionWidth")).Width(80).Finish()
                .OpenStyle(StyleSheet.Search)
                    .Add<HoverBackgroundImage>().Width(80)
                        .Add(out widthInput).SetValidation(TMPro.TMP_InputField.CharacterValidation.Integer).SetCharLimit(4).Anchor(UIAnchor.MiddleCenter).Finish()
                    .Finish()
                .CloseStyle()
                .Add<TextWrapper>().Text(SS.Get("resolutionHeight")).Width(80).Finish()
                .OpenStyle(StyleSheet.Search)
                    .Add<HoverBackgroundImage>().Width(80)
                        .Add(out heightInput).SetValidation(TMPro.TMP_InputField.CharacterValidation.Integer).SetCharLimit(4).Anchor(UIAnchor.MiddleCenter).Finish()
                    .Finish()
                .CloseStyle()
            .Finish();

        CloseStyle();
        CloseStyle();

        this.FlatTextButton(SS.Get("cancel"), null)
            .FlatTextButton(SS.Get("resolutionConfirm"), 
                () => {
                    // The text is joined as typed, so "1920" and "1080" give "1920x1080".
                    string resolution = ExtensionMethods.Insert("{0}x{1}", widthInput.GetText(), heightInput.GetText());
                    GlobalSave.instance.SetGenericSetting<string>("resolution", resolution);
                    // The screen mode is read from saved settings, so only the resolution changes.
                    SingletonPrefab<Backbone>.instance.ChangeResolutionAndScreenMode(resolution, GlobalSave.instance.GetGenericSetting<string>("screenMode", "fullscreenWindow"));
                }, 
            true);

        // Puts the buttons back at the bottom, under the input row.
        buttonLayout.rectTransform.SetAsLastSibling();

    }

    public override void Style() {
        base.Style();
    }


}

#pragma warning restore

/*
 * Shows a background tile holding a desaturated model of one object spec, its localized title and
 * a fixed "already unlocked" label. CreateUI must run before Spec, because Spec writes into the
 * three widgets that CreateUI adds. Spec either fills and shows all three or hides all three,
 * leaving only the background.
 */
using TMPro;
using UnityEngine;

public class AlreadyUnlockedSpacer : BackgroundImage
{
    const float StartI = 0.04f;
    const float EndI = 0.1f;
    /// <summary>
    /// These are normalised anchor fractions of this rect, where 0 is the left or bottom edge and 1
    /// the right or top edge. For example, the model spans x 0.3 to 0.7 and y 0.22 to 0.74.
    /// </summary>
    const float StartTitleX = 0;
    const float MidTextX = 1;
    const float EndTextAndGridX = 0.95f;
    const float StartTextY = 0.8f;
    const float EndTextY = 0.93f;
    const float StartModelX = 0.3f;
    const float EndModelStartGridX = 0.7f;
    const float StartModelAndGridY = 0.22f;
    const float EndModelAndGridY = 0.74f;

    ModelWrapper model;
    TextWrapper title;
    TextWrapper alreadyUnlocked;
    public ObjectSpec spec;

    public override void CreateUI()
    {
        base.CreateUI();
        OpenStyle(StyleSheet.AlreadyUnlockedSpacer);
        {
            Add(out model);
            model.Anchor(new Vector2(StartModelX, StartModelAndGridY), new Vector2(EndModelStartGridX, EndModelAndGridY)).Finish();

            Add(out title);
            title.Alignment(TextAlignmentOptions.Top).Anchor(new Vector2(StartTitleX, StartTextY), new Vector2(1, EndTextY)).Finish();

            Add(out alreadyUnlocked);
            alreadyUnlocked.Text(SS.Get("alreadyUnlocked")).Alignment(TextAlignmentOptions.Midline).Anchor(0, 1, StartTitleX, 0.19f).Finish();

            CloseStyle();
        }
    }

    public override void Style()
    {
        // Opening the sheet before base.Style means the base styling runs while this sheet is
        // open.
        OpenStyle(StyleSheet.AlreadyUnlockedSpacer);
        base.Style();
        CloseStyle();
    }

    public AlreadyUnlockedSpacer Spec(ObjectSpec spec, bool isAvailable)
    {
        // When unavailable, only visibility changes, and the spec field keeps whatever it held
        // before.
        if (isAvailable)
        {
            this.spec = spec;
            model.Model(spec);
            model.Desaturate();
            title.Text(SS.Get(spec.GetModifiedId()));

            model.gameObject.SetActive(true);
            title.gameObject.SetActive(true);
            alreadyUnlocked.gameObject.SetActive(true);
        }
        else
        {
            model.gameObject.SetActive(false);
            title.gameObject.SetActive(false);
            alreadyUnlocked.gameObject.SetActive(false);
        }
        return this;
    }

    public AlreadyUnlockedSpacer SetMaskable()
    {
        // Only the model is made maskable.
        model.SetMaskable(true);
        return this;
    }
}

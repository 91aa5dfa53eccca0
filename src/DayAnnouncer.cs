/*
 * Shows a new-day banner that slides up from below, fades in, and then leaves. SetDay sets the
 * text and shows a mail icon when there are messages. Once the fade-in ends, the icon moves toward
 * the lower left and fades after 0.8 seconds, and the banner moves up and fades after 1.5 seconds.
 * The delayed steps run as coroutines on the Backbone singleton.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable
public class DayAnnouncer : UIObject {

    private TextWrapper textPanel;
    private ImageWrapper mailIcon;

    public override void CreateUI() {

        Anchor(UIAnchor.BottomCenter);
        Pivot(UIAnchor.MiddleCenter);

        ScaleBy(UIKit.ScaleType.ScreenHeight);
        Width(500).Height(267);

        OpenStyle(StyleSheet.DayAnnouncerText)
            .Add(out textPanel)
            .Alignment(TMPro.TextAlignmentOptions.Midline)
            .Anchor(UIAnchor.MiddleCenter)
            .Finish()
        .Add(out mailIcon)
            .Image("message_popup")
            .Width(150f).Height(150f)
            .Finish();
        CloseStyle();
    }

    public override void Style() {

    }

    public void SetDay(int d, int messages) {
        textPanel.Text(SS.Get("newDay", d));

        // The icon's position and alpha are reset on each call because a previous announcement
        // moved it and faded it out.
        if (messages > 0) {
            mailIcon.gameObject.SetActive(true);
            mailIcon.X(0).Y(-100);
            mailIcon.canvasGroup.alpha = 1f;
        } else {
            mailIcon.gameObject.SetActive(false);
        }

        // Sets the resting place; Go.from starts the tween 300 scaled units lower and eases back
        // up to here over 0.4 seconds.
        X(0).Y(100);

        Go.from(rectTransform, 0.4f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, -UIKit.ScaleYDimension(300)), true).setEaseType(GoEaseType.QuadOut));

        UITransitions.FadeIn(gameObject, 0.4f, () => {
            if (mailIcon.gameObject.activeSelf) {
                SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(0.8f, () => {
                    // Moves the icon by half the screen left and down, relative to its (0, -100)
                    // start within the banner.
                    Go.to(mailIcon.rectTransform, 0.5f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(-UIKit.screenWidth / 2f, -UIKit.screenHeight / 2f), true).setEaseType(GoEaseType.QuadInOut));
                    UITransitions.FadeOut(mailIcon.gameObject, 0.5f);
                }));
            }
            // Runs whether or not there is mail, moving the banner 300 scaled units up while it
            // fades.
            SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(1.5f, () => {
                Go.to(rectTransform, 0.4f, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, UIKit.ScaleYDimension(300)), true).setEaseType(GoEaseType.QuadIn));
                UITransitions.FadeOut(gameObject, 0.4f);
            }));
        }, 0f, true);

        SingletonPrefab<Backbone>.instance.PlaySound(SoundData.Create("new_day"));
    }
}
#pragma warning restore

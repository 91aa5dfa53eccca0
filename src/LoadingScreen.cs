/*
 * Shows a logo, a title and a scrolling loading log. Log lines may come from any thread.
 * AddLoadingTextThreadSafe updates the shared log under a lock, and the per-frame Update copies it
 * to the text component only when it changed. Stop makes Update halt refreshing after one last
 * pass.
 */
using System;
using System.Threading;
using TMPro;

public class LoadingScreen : UIObject
{
    private TextWrapper loadingTitle;
    private TextWrapper loadingText;

    /// <summary>
    /// Guards latestLog and textChanged, the only state written from other threads.
    /// </summary>
    private object Lock = new object();
    private string latestLog;
    private string visibleLog;
    private bool textChanged;
    private bool stop;
    private bool stopped;
    public bool loadFailed;
    public bool disableModsAndTryAgain;

    public override void CreateUI()
    {
        OpenStyle(StyleSheet.LoadingScreen).
            Add<ImageWrapper>().Image("logo", 0.4f, false).X(0).Y(230).Anchor(UIAnchor.MIDDLE_CENTER).Pivot(UIAnchor.MIDDLE_CENTER).Finish().
            Add(out loadingTitle).Text(SS.Get("loading") + "...").Alignment(TextAlignmentOptions.Bottom).Width(1000).Height(200).X(0).Y(-100).Anchor(UIAnchor.MIDDLE_CENTER).Pivot(UIAnchor.BOTTOM_CENTER).Finish().
            OpenStyle(StyleSheet.LoadingScreenSubText).
                Add(out loadingText).Alignment(TextAlignmentOptions.Top).OverflowMode(TextOverflowModes.Truncate).Width(1000).Height(540).X(0).Y(-120).Anchor(UIAnchor.MIDDLE_CENTER).Pivot(UIAnchor.TOP_CENTER).Finish().
            CloseStyle().
        CloseStyle();
    }

    public void FadeIn(Action callback)
    {
        UITransitions.FadeIn(gameObject, 0.3f, callback, 0.2f);
    }

    public void FadeOut(Action callback)
    {
        UITransitions.FadeOut(gameObject, 0.3f, callback, 0);
    }

    public void AddLoadingTextThreadSafe(String newText)
    {
        lock (Lock)
        {
            // Newest text is prepended, so with top alignment and truncation the oldest lines fall
            // off the bottom. For example, adding "A" and then "B" gives "B\nA\n".
            latestLog = newText + "\n" + latestLog;
            textChanged = true;
        }
    }

    internal void Stop()
    {
        stop = true;
    }

    private void Update()
    {
        if (stopped)
        {
            return;
        }

        bool updated = false;
        // The lock is held only to copy the string reference; the UI call happens outside it.
        lock (Lock)
        {
            if (textChanged)
            {
                updated = true;
                textChanged = false;
                visibleLog = latestLog;
            }
        }

        if (updated)
        {
            loadingText.Text(visibleLog);
        }

        // Checked after the refresh, so text queued before Stop is still shown once before updates
        // halt.
        if (stop)
        {
            stopped = true;
        }
    }

    public override void Style()
    {
    }

    public void Clear()
    {
        loadingText.Text(string.Empty);
        latestLog = String.Empty;
    }

    /// <summary>
    /// The title is set only in CreateUI, so a language change needs this call to redraw it.
    /// </summary>
    internal void UpdateLanguage()
    {
        loadingTitle.Text(SS.Get("loading") + "...");
    }
}

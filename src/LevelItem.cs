/*
 * Renders one level tile with a thumbnail, a title strip and a hover overlay holding the
 * description, and starts that level on click. The level list reuses tiles: SetModel resets one
 * and binds a Model, and SetThumb loads the picture asynchronously. The texture callback always
 * ends in AnimateIn, which picks an entrance based on save state. Hover and click are ignored
 * while interactable is false. Starting a level plays a squash animation, loads the model with the
 * campaign's difficulty and then clears all tiles.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TweenConfig = GoTweenConfig;

public class LevelItem : BackgroundImage, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    private RawImageWrapper thumb;
    private TextWrapper title;
    private BackgroundImage overlay;
    private TextWrapper desc;

    private Model model;

    /// <summary>
    /// Gates hover and click. It is false during entrance and start animations and after
    /// DontAllowOtherLevelItemsToBeClicked.
    /// </summary>
    public bool interactable = false;

    public override void CreateUI()
    {
        base.CreateUI();

        Pivot(.5f, .5f);

        // The thumbnail and the title share the tile's width and split its height at 0.2.
        Add(out thumb).Anchor(0, 1, 0.2f, 1).Finish();

        OpenStyle(StyleSheet.LevelItemText);
        Add(out title).Margin(10, 10, 0, 0).Alignment(TMPro.TextAlignmentOptions.Midline).Anchor(0, 1, 0, 0.2f).Finish();
        CloseStyle();

        OpenStyle(StyleSheet.LevelItemOverlay);
        Add(out overlay).Anchor(0, 1, 0, 1)
            .OpenStyle(StyleSheet.LevelItemDesc)
                .Add(out desc).Alignment(TMPro.TextAlignmentOptions.Midline).Margin(40, 40, 0, 0).Anchor(0, 1, 0.2f, 1).Finish()
            .CloseStyle()
            .Finish();
        CloseStyle();
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.LevelItemBackground);
        base.Style();
        CloseStyle();
    }

    public void SetModel(Model m)
    {
        interactable = true;
        // Pooled tiles can come back shrunk from a hover or click tween, or with the overlay still
        // showing, so both are reset.
        rectTransform.localScale = Vector3.one;
        overlay.gameObject.SetActive(false);
        title.Text(SS.Get(m.mapName));
        desc.Text(SS.Get(m.mapName + ".desc"));
        model = m;
    }

    internal void AnimateIn()
    {
        // A just-completed level fades in with its darker colour. It then tweens to the completed
        // colour over 0.8375 s while its scale goes 1 → 0.95 → 1.02 → 1 in 0.5 + 0.25 + 0.0875 =
        // 0.8375 s, and only then becomes clickable.
        if(GlobalSave.instance.IsJustCompleted(model.mapName))
        {
            interactable = false;

            Color(Utility.ColorFromHex(0x2638e3));

            UITransitions.FadeIn(gameObject, ()=> {
                SingletonPrefab<Backbone>.instance.PlaySound("level_complete_main_menu");
                StartCoroutine(Utility.DoWithDelay(0.1f, delegate
                {
                    Go.to(image, 0.8375f, new TweenConfig().colorProp("color", Utility.ColorFromHex(0x72abe3)).setEaseType(GoEaseType.Linear));
                    Go.to(rectTransform, 0.5f, new TweenConfig().scale(Vector3.one * 0.95f).setEaseType(GoEaseType.CubicOut))
                        .setOnCompleteHandler(
                            delegate {
                                Go.to(rectTransform, 0.25f, new TweenConfig().scale(Vector3.one * 1.02f).setEaseType(GoEaseType.QuadOut))
                                .setOnCompleteHandler(delegate {
                                    Go.to(rectTransform, 0.0875f, new TweenConfig().scale(Vector3.one * 1f).setEaseType(GoEaseType.QuadIn))
                                    .setOnCompleteHandler(delegate {
                                        interactable = true;
                                    });
                            });
                    });
                }));
            }, 0f);
        }
        else if(GlobalSave.instance.IsJustUnlocked(model.mapName))
        {
            Color(Utility.ColorFromHex(0x2638e3));
            interactable = false;
            // A just-unlocked tile stays hidden for one second, then plays its sound and fades in.
            // It becomes clickable when the fade completes.
            StartCoroutine(Utility.DoWithDelay(1f, delegate
            {
                SingletonPrefab<Backbone>.instance.PlaySound("level_new_available_main_menu");
                UITransitions.FadeIn(gameObject, 1, () => { interactable = true; }, 0, true);
            }));
        }
        else
        {
            UITransitions.FadeIn(gameObject);
            // Any other tile fades in at once, coloured by whether the level is complete.
            if(GlobalSave.instance.IsComplete(model.mapName))
            {
                Color(Utility.ColorFromHex(0x72abe3));
            }
            else
            {
                Color(Utility.ColorFromHex(0x2638e3));
            }
        }
    }

    public void SetThumb(string path)
    {
        StartCoroutine(Utility.GetTextureFromDisc(path, SetThumbTexture));
    }

    private void SetThumbTexture(Texture2D tex)
    {
        // Every path, including a missing texture and a failure while applying it, hides or shows
        // the thumbnail and then calls AnimateIn. The tile, which starts at alpha 0, therefore
        // always appears.
        if (tex != null)
        try
        {
            thumb.gameObject.SetActive(true);
            thumb.Texture(tex);
            AnimateIn();
        }
        catch (System.Exception)
        { 
            thumb.gameObject.SetActive(false);
            AnimateIn();
        }
        else
        {
            thumb.gameObject.SetActive(false);
            AnimateIn();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if(!interactable)
            return;

        // In dev mode, a right-click opens a menu to overwrite or reload this level instead of
        // starting it.
        if(ContextMenu.isDevModeEnabled && eventData.button == PointerEventData.InputButton.Right)
        {
            ContextMenu.devContextMenu.OpenMenu(new System.Collections.Generic.List<ContextMenu.Data>().And("Overwrite", delegate { LevelEditor.OverwriteLevel(model.fullPath); }).And("Reload scenario", delegate { LevelEditor.ReloadScenarioData(model.fullPath); }));
            return;
        }

        // A model is already loaded, so the player must confirm before a new game replaces it.
        if (ModelThread.model != null)
        {
            OpenStyle(StyleSheet.Global);
            OpenStyle(StyleSheet.MainMenu);
            OpenStyle(StyleSheet.ConfirmationDialog);

            ConfirmationDialog confirm;
            SingletonPrefab<Backbone>.instance.mainMenu.Add(out confirm)
                .Title(SS.Get("newGame"))
                .Text(SS.Get("newGameConfirmation"))
                .FlatTextButton(SS.Get("cancel"))
                .FlatTextButton(SS.Get("newGameConfirmationButton"), StartLevel, isEnterCallback: true)
                .Finish();

            CloseStyle();
            CloseStyle();
            CloseStyle();

            UITransitions.FadeIn(confirm.gameObject);
            return;
        }
        StartLevel();
    }

    private void StartLevel()
    {
        SingletonPrefab<Backbone>.instance.PlaySound("click_level_item");
        // Locks every tile, then runs a 0.4 + 0.1 + 0.07 s squash. It waits 0.2 s more before
        // loading the model with the campaign's current difficulty.
        SingletonPrefab<Backbone>.instance.mainMenu.newGameTab.campaign.DontAllowOtherLevelItemsToBeClicked();
        Go.to(rectTransform, 0.4f, new TweenConfig().scale(Vector3.one * 0.95f).setEaseType(GoEaseType.CubicOut)).setOnCompleteHandler(delegate
        {
            Go.to(rectTransform, 0.1f, new TweenConfig().scale(Vector3.one * 1.02f).setEaseType(GoEaseType.QuadOut)).setOnCompleteHandler(delegate
                {
                    Go.to(rectTransform, 0.07f, new TweenConfig().scale(Vector3.one * 1f).setEaseType(GoEaseType.QuadIn)).setOnCompleteHandler(delegate
                    {
                        StartCoroutine(Utility.DoWithDelay(0.2f, delegate { 
                            SingletonPrefab<Backbone>.instance.Load(model.SetDifficulty(SingletonPrefab<Backbone>.instance.mainMenu.newGameTab.campaign.difficultySetting));
                            //Wait 0.2s for level to start loading, then clear the memory used for thumbnails to load quicker
                            SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(0.2f, () => { SingletonPrefab<Backbone>.instance.mainMenu.newGameTab.ClearMapMemory(); }));
                        }));
                    });
                });
        });
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(!interactable)
            return;

        // Hover shows the description overlay and shrinks the tile slightly. OnPointerExit undoes
        // both.
        SingletonPrefab<Backbone>.instance.PlaySound("hover_level_item");
        overlay.gameObject.SetActive(true);
        Go.to(rectTransform, 0.1f, new TweenConfig().scale(Vector3.one * 0.98f).setEaseType(GoEaseType.QuadInOut));
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if(!interactable)
            return;

        overlay.gameObject.SetActive(false);
        Go.to(rectTransform, 0.1f, new TweenConfig().scale(Vector3.one).setEaseType(GoEaseType.QuadInOut));
    }

    public void OnPointerDown(PointerEventData eventData)
    {
       
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        
    }

    /// <summary>
    /// Drops the model and releases the thumbnail. The tile must go through SetModel and SetThumb
    /// again before reuse.
    /// </summary>
    internal void ClearMapMemory()
    {
        model = null;
        thumb.CleanUp();
    }
}

/*
 * Drives a camera rig whose own transform is a pivot on the ground while a child camera sits
 * CameraDepth units back along its view direction, so panning moves the pivot and tilt, orbit and
 * zoom move or reshape the child. Each frame Update turns held keys into eased speeds in
 * keyScrollSpeed and feeds them to Pan, Orbit and Zoom, while LateUpdate steps a plan-mode state
 * machine that tweens to a top-down view and back. Zooming in at the minimum can switch to a
 * first-person mouse-look mode that walks the pivot over the terrain, saving the overhead view in
 * lastCameraData so it can be restored; DoCutscene reuses that save-and-restore pattern. Model
 * state is read or flagged through ModelThread.Do, and scene changes that depend on it are posted
 * back with RenderThread.Do.
 */
using UnityEngine;
using System.Linq;
using System;
using UnityStandardAssets.ImageEffects;
using TMPro;

public partial class CameraControl : BaseGameObject
{
    /// <summary>
    /// Assigned in Awake from the child named "Camera"; every lazy getter below reaches through it,
    /// so none of them may be read before Awake has run.
    /// </summary>
    public Camera cameraInstance;
    Camera _worldUICamera;
    /// <summary>
    /// Found once under the main camera's child "WorldUICamera" and cached; zoomFactor and
    /// UpdateCameraMode keep this camera's projection in step with cameraInstance.
    /// </summary>
    public Camera worldUICamera {
        get {
            if(_worldUICamera == null) {
                _worldUICamera = cameraInstance.transform.Find("WorldUICamera").GetComponent<Camera>();
            }
            return _worldUICamera;
        }
    }
    LineManager _lineManager;
    /// <summary>
    /// Taken from this rig's own GameObject, unlike the other getters, which search under
    /// cameraInstance.
    /// </summary>
    public LineManager lineManager {
        get {
            if(_lineManager == null) {
                _lineManager = GetComponent<LineManager>();
            }

            return _lineManager;
        }
    }
    TakeScreenshotCamera _takeScreenshotCamera;
    public TakeScreenshotCamera takeScreenshotCamera {
        get {
            if(_takeScreenshotCamera == null) {
                _takeScreenshotCamera = cameraInstance.GetComponent<TakeScreenshotCamera>();
            }

            return _takeScreenshotCamera;
        }
    }
    CameraListener _cameraListener;
    /// <summary>
    /// The listener child also hosts audioSource and the "MusicSource" child, so those two getters
    /// resolve through this one first.
    /// </summary>
    public CameraListener cameraListener {
        get {
            if(_cameraListener == null) {
                _cameraListener = cameraInstance.transform.Find("Listener").GetComponent<CameraListener>();
            }

            return _cameraListener;
        }
    }
    AudioSource _audioSource;
    public AudioSource audioSource {
        get {
            if(_audioSource == null) {
                _audioSource = cameraListener.gameObject.GetComponent<AudioSource>();
            }

            return _audioSource;
        }
    }
    AudioSource _musicSource;
    public AudioSource musicSource {
        get {
            if(_musicSource == null) {
                _musicSource = cameraListener.transform.Find("MusicSource").GetComponent<AudioSource>();
            }

            return _musicSource;
        }
    }
    BlurOptimized _blur;
    /// <summary>
    /// Cached on first read; SwitchToMenuMode only toggles it when IsSupported returns true.
    /// </summary>
    public BlurOptimized blur {
        get {
            if(_blur == null) {
                _blur = cameraInstance.GetComponent<BlurOptimized>();
            }

            return _blur;
        }
    }
    ColorCorrectionCurves _colorCorrection;
    public ColorCorrectionCurves colorCorrection {
        get {
            if(_colorCorrection == null) {
                _colorCorrection = cameraInstance.GetComponent<ColorCorrectionCurves>();
            }

            return _colorCorrection;
        }
    }
    Antialiasing _antialiasing;
    public Antialiasing antialiasing {
        get {
            if(_antialiasing == null) {
                _antialiasing = cameraInstance.GetComponent<Antialiasing>();
            }

            return _antialiasing;
        }
    }

    /// <summary>
    /// One number for both projections: orthographic half-height in world units, or vertical field
    /// of view in degrees in perspective, so the same value means different things after a mode
    /// switch.
    /// </summary>
    public float zoomFactor {
        get {
            if(cameraInstance.orthographic) {
                return cameraInstance.orthographicSize;
            }
            else {
                return cameraInstance.fieldOfView;
            }
        }
        // Writes both cameras so world-space UI stays aligned, then tells the listener and
        // rescales the water wobble; tweens that target "zoomFactor" go through this setter too.
        set {
            if(cameraInstance.orthographic) {
                cameraInstance.orthographicSize = value;
                worldUICamera.orthographicSize = value;
            }
            else {
                cameraInstance.fieldOfView = value;
                worldUICamera.fieldOfView = value;

            }

            cameraListener.UpdateZoomLevel(value);
            // Water magnitude is 40 / value, so zoom 12 gives about 3.33 and the clamped minimum
            // 0.5 gives 80.
            UpdateWaterMaterial(value);
        }
    }

    /// <summary>
    /// Reads and writes the camera's pitch; the setter also moves the camera so it stays
    /// CameraDepth units from the pivot, looking at it.
    /// </summary>
    public float tilt {
        get {
            return cameraInstance.transform.eulerAngles.x;
        }
        set {
            cameraInstance.transform.eulerAngles = new Vector3(value, cameraInstance.transform.eulerAngles.y, 0);
            // rotation * (0, 0, -100) puts the camera 100 units behind the pivot along its forward
            // axis; with tilt 90 it sits straight above, looking down.
            cameraInstance.transform.localPosition = cameraInstance.transform.rotation * new Vector3(0, 0, -CameraDepth);
        }
    }
    /// <summary>
    /// Same as tilt but keeps the camera only 3 units from the pivot, which suits the cutscene's
    /// close orbit around an animal.
    /// </summary>
    public float firstPersonTilt {
        get {
            return cameraInstance.transform.eulerAngles.x;
        }
        set {
            cameraInstance.transform.eulerAngles = new Vector3(value, cameraInstance.transform.eulerAngles.y, 0);
            cameraInstance.transform.localPosition = cameraInstance.transform.rotation * new Vector3(0, 0, -3);
        }
    }
    /// <summary>
    /// Yaw counterpart of tilt; LateUpdate tweens this property relatively to spin the view into
    /// and out of plan mode.
    /// </summary>
    public float orbit {
        get {
            return cameraInstance.transform.eulerAngles.y;
        }
        set {
            cameraInstance.transform.eulerAngles = new Vector3(cameraInstance.transform.eulerAngles.x, value, 0);
            cameraInstance.transform.localPosition = cameraInstance.transform.rotation * new Vector3(0, 0, -CameraDepth);
        }
    }
    /// <summary>
    /// Tweened relatively by DoCutscene to circle the target; keeps the 3-unit radius of
    /// firstPersonTilt.
    /// </summary>
    public float firstPersonOrbit {
        get {
            return cameraInstance.transform.eulerAngles.y;
        }
        set {
            cameraInstance.transform.eulerAngles = new Vector3(cameraInstance.transform.eulerAngles.x, value, 0);
            cameraInstance.transform.localPosition = cameraInstance.transform.rotation * new Vector3(0, 0, -3);
        }
    }

    /// <summary>
    /// Ground-plane (y = 0) points under the screen centre and the mouse, refreshed every Update by
    /// UpdateWorldPositions; keyboard orbit and zoom pivot on centreWorldPos.
    /// </summary>
    public Vector3 centreWorldPos;
    public Vector3 mouseWorldPos;
    public bool movementEnabled;
    /// <summary>
    /// Eased per-key speeds: 0 left, 1 right, 2 down, 3 up, 4 rotate clockwise, 5 rotate
    /// anticlockwise, 6 zoom in or rise, 7 zoom out or lower; DoWalking reuses the same slots in
    /// first person.
    /// </summary>
    float[] keyScrollSpeed = new float[8];
    /// <summary>
    /// Per-frame easing fractions: a held key gains about 1/15 of its target speed each frame, and
    /// a released one loses 15% of it, so release stops faster than press starts.
    /// </summary>
    const float keySpeedUp = 0.066666f;
    const float keySpeedDown = 0.15f;

    public int xCount;
    public int zCount;

    float updateQuartersTimer = 0.0f;

    /// <summary>
    /// True while in first-person mouse look; Update, Pan, Orbit, Zoom and LateUpdate all branch on
    /// it.
    /// </summary>
    public bool mouseLook;
    /// <summary>
    /// Overhead view saved before entering mouse look, plan mode or a cutscene, and used to restore
    /// it afterwards and for saving while in mouse look.
    /// </summary>
    CameraData lastCameraData;
    /// <summary>
    /// Set for the length of a mouse-look transition; keyboard movement, Pan, Orbit, Zoom and
    /// LateUpdate all stand still while it is set.
    /// </summary>
    bool mouseLookTransitioning;
    FadeManager.FadeSet fadeSet;

    void Awake() {
        cameraInstance = transform.Find("Camera").GetComponent<Camera>();
    }

    /// <summary>
    /// Distance in world units between the pivot and the overhead camera; CenterOn re-extends the
    /// camera to this length if it drifts more than 5 units.
    /// </summary>
    public const float CameraDepth = 100;
    const float StartingTilt = 45;
    const float StartingOrbit = 45;
    const float StartingZoom = 12;

    const float TiltSpeed = 0.2f;
    /// <summary>
    /// Bounds used by Orbit's pitch clamp; MaxTilt 90 is also the top-down angle plan mode tweens
    /// to.
    /// </summary>
    const float MinTilt = 23f;
    const float MaxTilt = 90;

    const float ZoomSpeed = 1f;
    /// <summary>
    /// Limits for zoomFactor; Zoom clamps to them, and a further zoom in at MinZoom is what can
    /// open mouse look.
    /// </summary>
    const float MinZoom = 0.5f;
    public const float MaxZoom = 20;

    const float OrbitSpeed = 0.2f;

    /// <summary>
    /// Puts the camera at 45 degrees tilt and orbit, 100 units back from the pivot, at zoom 12.
    /// </summary>
    public void Init()
    {
        // Set starting position of camera.
        cameraInstance.transform.localRotation = Quaternion.Euler(StartingTilt, StartingOrbit, 0);
        // Translate works in the camera's own space by default, so after the rotation above this
        // moves it back along its view direction.
        cameraInstance.transform.Translate(0, 0, -CameraDepth);
        zoomFactor = StartingZoom;
    }

    /// <summary>
    /// true enters menu look (blur and colour correction on, keyboard movement off); false reverses
    /// it.
    /// </summary>
    internal void SwitchToMenuMode(bool value)
    {
        if(blur.IsSupported()) {
            blur.enabled = value;
        }
        colorCorrection.enabled = value;
        movementEnabled = !value;
    }

    /// <summary>
    /// Runs the quarter check, cursor and level-of-detail threshold, ground raycasts, then, only in
    /// overhead mode with movement enabled, keyboard pan, orbit and zoom.
    /// </summary>
    void Update() {
        if (ModelThread.model != null) {
            updateQuartersTimer += Time.deltaTime;
            UpdateCameraQuarters();
            updateQuartersTimer = 0.0f;
        }
        if (mouseLook)
        {
            UpdateMouseLook();
            // A threshold of 0 means IsZoomedOutLOD hides nothing while in first person.
            hideObjectsSmallerThan = 0;
        }
        else
        {
            Cursor.lockState = GlobalSave.instance.GetCursorMode();
            Cursor.visible = true;
            // Scales with zoom: at zoomFactor 12 the threshold is about 0.34, at 20 about 0.57, so
            // more small objects are hidden when zoomed out.
            hideObjectsSmallerThan = zoomFactor / 35f;
        }
        UpdateWorldPositions();

        if (movementEnabled && !mouseLook && !mouseLookTransitioning)
        {
            if (backbone.control.IsKeyDown(Control.Key.CENTER_CAMERA))
            {
                // Home position, the same point SetCameraData falls back to; the model records
                // that the player used it.
                CenterOn(new Vector3(-14, 0, 0));
                ModelThread.Do(() => {
                    ModelThread.model.playerData.scenario.didHome = true;
                });
            }

            // Pan target speed grows with zoom; with sensitivity 0.3 and zoomFactor 12 it is 3.6,
            // gaining 0.24 per held frame and losing 0.54 per released frame.
            float zoomBy = (float)GlobalSave.instance.GetGenericSetting<double>("keyScrollSensitivity", 0.3f) * zoomFactor;

            // Each key block follows the same pattern: accelerate while held up to the target,
            // decay by the larger step once released, and snap to 0 on the next frame after
            // reaching or passing zero.
            if (backbone.control.IsKey(Control.Key.LEFT))
            {
                if (keyScrollSpeed[0] < zoomBy)
                {
                    keyScrollSpeed[0] += zoomBy * keySpeedUp;
                }
            }
            else if (keyScrollSpeed[0] > 0)
            {
                keyScrollSpeed[0] -= zoomBy * keySpeedDown;
            }
            else
            {
                keyScrollSpeed[0] = 0;
            }
            if (backbone.control.IsKey(Control.Key.RIGHT))
            {
                if (keyScrollSpeed[1] < zoomBy)
                {
                    keyScrollSpeed[1] += zoomBy * keySpeedUp;
                }
            }
            else if (keyScrollSpeed[1] > 0)
            {
                keyScrollSpeed[1] -= zoomBy * keySpeedDown;
            }
            else
            {
                keyScrollSpeed[1] = 0;
            }
            if (backbone.control.IsKey(Control.Key.DOWN))
            {
                if (keyScrollSpeed[2] < zoomBy)
                {
                    keyScrollSpeed[2] += zoomBy * keySpeedUp;
                }
            }
            else if (keyScrollSpeed[2] > 0)
            {
                keyScrollSpeed[2] -= zoomBy * keySpeedDown;
            }
            else
            {
                keyScrollSpeed[2] = 0;
            }
            if (backbone.control.IsKey(Control.Key.UP))
            {
                if (keyScrollSpeed[3] < zoomBy)
                {
                    keyScrollSpeed[3] += zoomBy * keySpeedUp;
                }
            }
            else if (keyScrollSpeed[3] > 0)
            {
                keyScrollSpeed[3] -= zoomBy * keySpeedDown;
            }
            else
            {
                keyScrollSpeed[3] = 0;
            }
            // Dividing by zoomFactor cancels the zoom in zoomBy, so a fully held key pans 0.3 *
            // 1800 = 540 screen pixels per second at any zoom; left minus right gives x, down
            // minus up gives y.
            Pan(new Vector2(keyScrollSpeed[0] - keyScrollSpeed[1],
                                keyScrollSpeed[2] - keyScrollSpeed[3]) / zoomFactor * 1800f * Time.deltaTime);


            if (backbone.control.IsKey(Control.Key.ROTATE_CAMERA_CLOCKWISE))
            {
                if (keyScrollSpeed[4] < zoomBy)
                {
                    keyScrollSpeed[4] += zoomBy * keySpeedUp;
                }
            }
            else if (keyScrollSpeed[4] > 0)
            {
                keyScrollSpeed[4] -= zoomBy * keySpeedDown;
            }
            else
            {
                keyScrollSpeed[4] = 0;
            }
            // Only the x part is set, so keyboard rotation spins around the vertical axis and
            // never changes pitch.
            Orbit(new Vector2(keyScrollSpeed[4], 0), centreWorldPos);
            if (backbone.control.IsKey(Control.Key.ROTATE_CAMERA_ANTICLOCKWISE))
            {
                if (keyScrollSpeed[5] < zoomBy)
                {
                    keyScrollSpeed[5] += zoomBy * keySpeedUp;
                }
            }
            else if (keyScrollSpeed[5] > 0)
            {
                keyScrollSpeed[5] -= zoomBy * keySpeedDown;
            }
            else
            {
                keyScrollSpeed[5] = 0;
            }
            Orbit(new Vector2(-keyScrollSpeed[5], 0), centreWorldPos);


            // Zoom speed does not scale with zoomFactor; Zoom itself scales the step by the
            // current zoom instead.
            float zoomBy2 = (float)GlobalSave.instance.GetGenericSetting<double>("keyScrollSensitivity", 0.3f);

            if (backbone.control.IsKey(Control.Key.ZOOM_IN))
            {
                if (keyScrollSpeed[6] < zoomBy2)
                {
                    keyScrollSpeed[6] += zoomBy2 * keySpeedUp;
                }
            }
            else if (keyScrollSpeed[6] > 0)
            {
                keyScrollSpeed[6] -= zoomBy2 * keySpeedDown;
            }
            else
            {
                keyScrollSpeed[6] = 0;
            }
            if (backbone.control.IsKey(Control.Key.ZOOM_OUT))
            {
                if (keyScrollSpeed[7] < zoomBy2)
                {
                    keyScrollSpeed[7] += zoomBy2 * keySpeedUp;
                }
            }
            else if (keyScrollSpeed[7] > 0)
            {
                keyScrollSpeed[7] -= zoomBy2 * keySpeedDown;
            }
            else
            {
                keyScrollSpeed[7] = 0;
            }
            // Zoom in minus zoom out, scaled by 0.3, so a fully held key at sensitivity 0.3 passes
            // 0.09 per frame to Zoom.
            Zoom(centreWorldPos, (keyScrollSpeed[6] - keyScrollSpeed[7]) * 0.3f);

        }
    }

    public void DoWhaleSharkCutscene()
    {
        // Runs a 78-second cutscene around the whale shark with credits.
        DoCutscene("88_whale_shark", "183_full_emancipation_0144", true, 78);
    }

    /// <summary>
    /// Fades out, swaps to a perspective orbit around the given animal for howLong seconds while
    /// its music plays, then fades back and restores the saved camera and UI; the animal lookup
    /// runs on the calling thread before the fade starts.
    /// </summary>
    internal void DoCutscene(string animal, string musicName, bool doCredits, int howLong)
    {
        ObjectData whaleData = ModelThread.model.GetObjectBySpecId(animal);
        var whaleVO = whaleData.GetVisualObject();
        RenderThread.Do(() => {
            SingletonPrefab<Backbone>.instance.transitionScreen.DoTransition(1f, () => {
                SingletonPrefab<Backbone>.instance.gameUI.gameObject.SetActive(false);
                worldUICamera.enabled = false;
                if(doCredits) {
                    SwitchToMenuMode(true);
                }
                ModelThread.model.isPaused = false;
                ModelThread.SetSpeed(1);
                SingletonPrefab<Backbone>.instance.control.hotkeyAndToolsDisabled = true;
                // Saved before the projection and position change, so the restore on completion
                // returns to the exact overhead view.
                lastCameraData = GetCameraData();
                cameraInstance.orthographic = false;
                cameraInstance.fieldOfView = 60;
                cameraListener.SetFirstPerson();
                // The cutscene uses the first-person wobble value rather than one derived from
                // zoomFactor, since fieldOfView is set directly here.
                UpdateWaterMaterial(Parameters.values.firstPersonWaterWobble);
                transform.position = whaleVO.transform.position;
                firstPersonTilt = 30;
                firstPersonOrbit = 45;
                SingletonPrefab<Backbone>.instance.soundManager.PlayGameMusic(musicName);
                SingletonPrefab<Backbone>.instance.uiBaseLayer.enabled = false;
                NoTool.instance.HideHighlight();

                TextWrapper credits = null;
                if(doCredits) {
                    UIKit.OpenStyle(StyleSheet.Credits);
                    UIKit.uiCanvas.Add(out credits).Text(SS.Get("credits")).Alignment(TextAlignmentOptions.Top).Anchor(UIAnchor.BotLeft).Pivot(UIAnchor.TopLeft).Width(UIKit.screenWidth).Finish();
                    UIKit.CloseStyle();
                    // Scrolls the credits up 3.2 screen heights over 75 seconds at a constant
                    // rate, independent of howLong.
                    Go.to(credits.rectTransform, 75, new GoTweenConfig().vector2Prop("anchoredPosition", new Vector2(0, UIKit.screenHeight * 3.2f), true).setEaseType(GoEaseType.Linear));
                }

                // Integer arithmetic: howLong 78 gives one full 360-degree turn, 39 gives 180, and
                // 10 gives 3600 / 78 = 46 degrees.
                var t = Go.to(this, howLong, new GoTweenConfig().floatProp("firstPersonOrbit",360 * howLong / 78, true).setEaseType(GoEaseType.Linear));
                t.setOnUpdateHandler((t2) => {
                    // Re-anchors the pivot on the animal every tween step so the orbit follows it
                    // while it moves.
                    transform.position = whaleVO.transform.position;
                });
                t.setOnCompleteHandler((t2) => {
                    SingletonPrefab<Backbone>.instance.transitionScreen.DoTransition(1f, () => {
                        SwitchToMenuMode(false);
                        UpdateCameraMode();
                        SetCameraData(lastCameraData);
                        worldUICamera.enabled = true;
                        SingletonPrefab<Backbone>.instance.gameUI.gameObject.SetActive(true);
                        SingletonPrefab<Backbone>.instance.uiBaseLayer.enabled = true;
                        if(doCredits) {
                            Destroy(credits.gameObject);
                        }
                        SingletonPrefab<Backbone>.instance.control.hotkeyAndToolsDisabled = false;
                        // Leaves the game paused after the cutscene, although it was unpaused at
                        // the start.
                        ModelThread.model.isPaused = true;
                    }, true);                    
                });
            }, true);
        });
    }

    /// <summary>
    /// Looks up the object's position on the model thread and centres on it back on the render
    /// thread; a null object or a missing coordinate does nothing.
    /// </summary>
    internal void CenterOnObject(ObjectData obj) {
        if(obj == null) {
            return;
        }
        ModelThread.Do(() => {
            var c = obj.Get<Coord>(Events.GetPositionCoord);
            if(c == null) {
                return;
            }
            RenderThread.Do(() => {
                CenterOn(c.ToVector());
            });
        });
    }

    /// <summary>
    /// Eases the pivot to p over 0.4 s, and if the camera's distance from the pivot has drifted
    /// outside 95 to 105 units, eases it back to 100 along its current direction.
    /// </summary>
    internal void CenterOn(Vector3 p)
    {
        Go.to(transform, 0.4f, new GoTweenConfig().position(p).setEaseType(GoEaseType.CubicInOut));
        Vector3 ang = cameraInstance.transform.localPosition;
        float checkCamPos = ang.magnitude;
        if(checkCamPos < CameraDepth - 5 || checkCamPos > CameraDepth + 5) {
            Debug.LogWarning("Camera localPosition does not have magnitude of 100. Resetting to 100.");
            Go.to(cameraInstance.transform, 0.4f, new GoTweenConfig().localPosition(ang.normalized * CameraDepth).setEaseType(GoEaseType.CubicInOut));
        }
        // Aims the camera along -localPosition, back toward the pivot, using the direction read
        // before any reset tween starts.
        cameraInstance.transform.localEulerAngles = Quaternion.LookRotation(-ang).eulerAngles;
    }

    /// <summary>
    /// Snapshot of pivot position, zoom and camera offset that SetCameraData and the mouse-look and
    /// plan-mode exits restore from.
    /// </summary>
    internal CameraData GetCameraData() {
        return new CameraData {
            pan = transform.position,
            zoomLevel = zoomFactor,
            localPosition = cameraInstance.transform.localPosition
        };
    }

    /// <summary>
    /// In mouse look the live camera is at walking height, so the saved overhead view is returned
    /// instead.
    /// </summary>
    internal CameraData GetCameraDataForSave() {
        if(mouseLook) {
            return lastCameraData;
        }
        else {
            return GetCameraData();
        }
    }

    /// <summary>
    /// Restores a valid snapshot; a null or invalid one falls back to the Init layout centred on
    /// the home point.
    /// </summary>
    internal void SetCameraData(CameraData data) {
        if(data != null && data.IsValid()) {
            transform.position = data.pan;
            zoomFactor = data.zoomLevel;
            cameraInstance.transform.localPosition = data.localPosition;
            cameraInstance.transform.localEulerAngles = data.localRotation;
        }
        else {
            Debug.LogWarning("Saved camera position invalid. Repositioning camera to default.");
            transform.position = new Vector3(-14, 0, 0);
            cameraInstance.transform.localRotation = Quaternion.Euler(StartingTilt, StartingOrbit, 0);
            // Zeroing the offset first makes the Translate below start from the pivot, giving
            // exactly 100 units of depth.
            cameraInstance.transform.localPosition = new Vector3(0, 0, 0);
            cameraInstance.transform.Translate(0, 0, -CameraDepth);
            zoomFactor = StartingZoom;
        }        
    }

    /// <summary>
    /// Converts the mouse from pixels to viewport coordinates and intersects both it and the screen
    /// centre with the y = 0 plane.
    /// </summary>
    void UpdateWorldPositions()
    {
        Vector3 mousePosition = Input.mousePosition;
        mousePosition.x /= cameraInstance.pixelWidth;
        mousePosition.y /= cameraInstance.pixelHeight;

        Ray worldRay = cameraInstance.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        Ray mouseRay = cameraInstance.ViewportPointToRay(mousePosition);
        // Both picks use the flat ground plane at height 0, not terrain height, so over raised
        // ground they differ from what the cursor visually touches.
        Plane plane = new Plane(Vector3.up, Vector3.zero);
        float distance;
        plane.Raycast(worldRay, out distance);
        centreWorldPos = worldRay.GetPoint(distance);
        plane.Raycast(mouseRay, out distance);
        mouseWorldPos = mouseRay.GetPoint(distance);
    }

    /// <summary>
    /// Advances plan mode by one step when the target differs from the current mode, starting a
    /// half-second tween; it waits while mouse look or any transition is active.
    /// </summary>
    private void LateUpdate()
    {
        if (mouseLook || mouseLookTransitioning || planModeTransitioning)
        {
            return;
        }
        else if (planMode != planModeTarget)
        {
            planModeTransitioning = true;
            if (planModeTarget)
            {
                // The overhead view is saved here, and leaving plan mode reads its rotation to
                // tween back.
                lastCameraData = GetCameraData();

                UITransitions.FadeOut(SingletonPrefab<Backbone>.instance.worldUI.gameObject);
                Go.to(this, 0.5f, new GoTweenConfig().floatProp("tilt", MaxTilt).setEaseType(GoEaseType.QuadInOut));
                // Snaps yaw to the nearest multiple of 90: a yaw of 130 gives 130 / 90 = 1.44,
                // rounded to 1, so 90, and DeltaAngle(130, 90) = -40 is tweened relatively.
                planTargetY = Mathf.DeltaAngle(cameraInstance.transform.eulerAngles.y, Mathf.RoundToInt(cameraInstance.transform.eulerAngles.y / MaxTilt) * 90f);
                Go.to(this, 0.5f, new GoTweenConfig().floatProp("orbit", planTargetY, true).setEaseType(GoEaseType.QuadInOut)).setOnCompleteHandler((t2) =>
                {
                    planMode = true;
                    planModeTransitioning = false;
                    // If the target flipped while tweening, the mismatch is left for the next
                    // LateUpdate, which starts the reverse transition.
                    if (planModeTarget != planMode) SetPlanMode(planModeTarget);
                });

            }
            else
            {
                Vector3 rot = lastCameraData.localRotation;
                // Shortest signed turn back to the saved yaw, tweened relatively so it never goes
                // the long way round.
                planTargetY = Mathf.DeltaAngle(cameraInstance.transform.eulerAngles.y, rot.y);

                UITransitions.FadeIn(SingletonPrefab<Backbone>.instance.worldUI.gameObject);
                Go.to(this, 0.5f, new GoTweenConfig().floatProp("orbit", planTargetY, true).setEaseType(GoEaseType.QuadInOut));
                Go.to(this, 0.5f, new GoTweenConfig().floatProp("tilt", rot.x).setEaseType(GoEaseType.QuadInOut)).setOnCompleteHandler((t2) =>
                {
                    planMode = false;
                    planModeTransitioning = false;
                    if (planModeTarget != planMode) SetPlanMode(planModeTarget);
                });
            }
        }
    }

    /// <summary>
    /// Relative yaw change of the plan-mode tween currently running.
    /// </summary>
    public float planTargetY;

    /// <summary>
    /// planMode is the mode actually reached, planModeTarget the requested one and
    /// planModeTransitioning guards the tween in between; only LateUpdate changes the first and
    /// last.
    /// </summary>
    public bool planMode;

    public bool planModeTarget;

    public bool planModeTransitioning;

    /// <summary>
    /// Only records the request; LateUpdate performs the transition, so repeated calls during a
    /// tween collapse into the latest value.
    /// </summary>
    public void SetPlanMode(bool value)
    {
        planModeTarget = value;
    }

    /// <summary>
    /// Records whether TransitionToMouseLook changed point-float display, so
    /// TransitionFromMouseLook only reverses what it changed.
    /// </summary>
    bool pointBubblesWereOn;

    public float hideObjectsSmallerThan;


    /// <summary>
    /// Drags the view by a screen-space delta: the ground points under the viewport origin and
    /// under the offset are compared, and the pivot moves by their difference so the ground follows
    /// the input.
    /// </summary>
    public void Pan(Vector2 scrollDelta)
    {
        if (mouseLook || mouseLookTransitioning || scrollDelta == Vector2.zero)
        {
            return;
        }
        
        // Pixels become viewport fractions, for example 54 px on a 1080 px wide view is 0.05.
        Vector3 scrollInWorld = new Vector3(scrollDelta.x / cameraInstance.pixelWidth, scrollDelta.y / cameraInstance.pixelHeight);
        Ray zero = cameraInstance.ViewportPointToRay(Vector3.zero);
        Ray delta = cameraInstance.ViewportPointToRay(scrollInWorld);
        Plane plane = new Plane(Vector3.up, Vector3.zero);
        plane.Raycast(zero, out float zeroDistance);
        plane.Raycast(delta, out float deltaDistance);
        Vector3 zeroPosition = zero.GetPoint(zeroDistance);
        Vector3 deltaPosition = delta.GetPoint(deltaDistance);
        // Translate uses the pivot's local axes; the model is then flagged that the player has
        // panned.
        transform.Translate(zeroPosition - deltaPosition);
        ModelThread.Do(() => {
            ModelThread.model.playerData.scenario.didPan = true;
        });
    }

    /// <summary>
    /// Rotates the camera around the pivot: delta.y pitches about the camera's right axis and
    /// delta.x yaws about world up, each scaled by OrbitSpeed; it is blocked in mouse look and plan
    /// mode.
    /// </summary>
    internal void Orbit(Vector2 delta, Vector3 orbitAround)
    {
        if (mouseLook || mouseLookTransitioning || planMode || planModeTransitioning || delta == Vector2.zero)
        {
            return;
        }

        // The bounds come from the current pitch minus MaxTilt and MinTilt, measured in degrees
        // before OrbitSpeed scales the rotation.
        delta.y = Mathf.Clamp(delta.y, cameraInstance.transform.localEulerAngles.x - MaxTilt, cameraInstance.transform.localEulerAngles.x - MinTilt);
        
        // Both rotations pivot on transform.position, not on orbitAround.
        cameraInstance.transform.RotateAround(transform.position, cameraInstance.transform.localRotation * Vector3.right, -delta.y * OrbitSpeed);
        cameraInstance.transform.RotateAround(transform.position, Vector3.up, delta.x * OrbitSpeed);

        ModelThread.Do(() => {
            ModelThread.model.playerData.scenario.didOrbit = true;
        });
    }


    /// <summary>
    /// Reports which quarters of the compass the camera yaw faces, but only when the set changes,
    /// so the model is not notified every frame.
    /// </summary>
    void UpdateCameraQuarters()
    {
        // Rounding then modulo maps 359.6 to 0, keeping the value in 0 to 359.
        int orbit = Mathf.RoundToInt(cameraInstance.transform.localEulerAngles.y) % 360;

        bool[] quarters = new bool[] { false, false, false, false };
        // Most yaws set two neighbouring flags: 45 sets indices 3 and 0, 135 sets 0 and 1; exact
        // boundaries set one, so 90 sets only index 0 and 180 only index 1.
        if (orbit < 90 || orbit > 270)//quarter 4
        {
            quarters[3] = true;
        }
        if (orbit < 180)//quarter 1
            quarters[0] = true;
        if (orbit > 90 && orbit < 270)//quarter 2
            quarters[1] = true;
        if (orbit > 180)//quarter 3
            quarters[2] = true;

        // The new array becomes the stored one, and the same instance is handed to the model
        // thread.
        if (oldQuarters == null || QuartersNotEqual(oldQuarters, quarters))
        {
            oldQuarters = quarters;
            ModelThread.Do("UpdateCameraQuarters", () => ModelThread.model.CameraUpdated(quarters));
        }
    }

    bool[] oldQuarters = null;

    internal bool[] GetOldQuarters()
    {
        return oldQuarters;
    }

    /// <summary>
    /// Compares element by element up to the length of quarters; both arrays hold four entries
    /// here.
    /// </summary>
    static bool QuartersNotEqual(bool[] oldQuarters, bool[] quarters)
    {
        for (int i = 0; i < quarters.Length; i++)
        {
            if (oldQuarters[i] != quarters[i])
                return true;
        }
        return false;
    }

    /// <summary>
    /// Changes zoom by zoomDelta, positive meaning in, while sliding the pivot toward zoomTowards
    /// so that point stays roughly fixed on screen.
    /// </summary>
    public void Zoom(Vector3 zoomTowards, float zoomDelta)
    {
        if (mouseLookTransitioning || zoomDelta == 0 || mouseLook)
        {
            return;
        }
        // Zooming in at the minimum opens first person when enabled, instead of zooming further;
        // zooming out at the maximum does nothing.
        if (zoomDelta > 0 && zoomFactor <= MinZoom)
        {
            if (!mouseLook && Parameters.values.firstPersonMode)
            {
                TransitionToMouseLook();
            }

            return;
        }
        else if (zoomDelta < 0 && zoomFactor >= MaxZoom)
        {
            return;
        }

        // Example: zoomFactor 10 and zoomDelta 1 give a scaled step of 2 and a fraction of 2 / 10
        // = 0.2, so the pivot moves 20% of the way to the target and zoom becomes 8.
        zoomDelta = zoomDelta * zoomFactor / 5;
        float halfZoomDelta = 1f / zoomFactor * zoomDelta;
        Vector3 centrePosition = transform.position;
        centrePosition += (zoomTowards - transform.position) * halfZoomDelta;
        // Keeps the pivot on the ground plane even if zoomTowards is above or below it.
        centrePosition.y = 0;
        transform.position = centrePosition;

        zoomFactor = Mathf.Clamp(zoomFactor - zoomDelta, MinZoom, MaxZoom);
        ModelThread.Do(() => { ModelThread.model.playerData.scenario.didZoom = true; });
    }

    /// <summary>
    /// Starts the tween back to the saved overhead view, then clears mouseLook at once;
    /// mouseLookTransitioning keeps input blocked until the tween ends.
    /// </summary>
    void TransitionFromMouseLook()
    {
        MouseLookTransition(lastCameraData.pan, lastCameraData.localPosition, lastCameraData.localRotation, lastCameraData.zoomLevel, false);

        mouseLook = false;
        SingletonPrefab<Backbone>.instance.FadeInGameUI();
        if (pointBubblesWereOn)
        {
            SingletonPrefab<Backbone>.instance.gameScene.SetPointFloatOff(true);
        }
    }

    /// <summary>
    /// First-person heights in world units: eye height above the floor, the lowest the lower key
    /// can reach above it, and an absolute ceiling.
    /// </summary>
    const float MouseLookHeight = 1.2f;
    const float MinHeightAboveFloorWhenUsingPgDn = 0.37f;
    const float MaxHeight = 4.7f;
    const float MouseLookZoom = 2f;




    /// <summary>
    /// Enters first person at the point where the mouse ray meets a plane 1.2 units up, saving the
    /// overhead view first so the exit can restore it.
    /// </summary>
    private void TransitionToMouseLook()
    {
        lastCameraData = GetCameraData();
       
        Vector3 mousePosition = Input.mousePosition;
        mousePosition.x /= cameraInstance.pixelWidth;
        mousePosition.y /= cameraInstance.pixelHeight;



        Ray worldRay = cameraInstance.ViewportPointToRay(mousePosition);
        Plane plane = new Plane(Vector3.up, new Vector3(0, MouseLookHeight, 0));
        plane.Raycast(worldRay, out float distance);
        Vector3 forwardFirstPersonPosition = worldRay.GetPoint(distance);

        MouseLookTransition(forwardFirstPersonPosition, Vector3.zero, Vector3.zero, MouseLookZoom, true);
        UpdateWaterMaterial(Parameters.values.firstPersonWaterWobble);
        SingletonPrefab<Backbone>.instance.FadeOutGameUI();
        // Stored as the negation of the toggle's state; when true, point floats are switched off
        // for first person and switched back on when leaving.
        pointBubblesWereOn = !SingletonPrefab<Backbone>.instance.gameUI.topRightBar.pointBubbleToggle.isOn;
        if (pointBubblesWereOn)
        {
            SingletonPrefab<Backbone>.instance.gameScene.SetPointFloatOff(false);
        }
        mouseLook = true;
        SingletonPrefab<Backbone>.instance.control.currentTool = FirstPersonTool.instance;
    }

    /// <summary>
    /// Going in switches instantly and clears mouseLookTransitioning before returning; going out
    /// tweens the rotation for 0.5 s and restores position, projection, tool and zoom only when the
    /// tween completes.
    /// </summary>
    private void MouseLookTransition(Vector3 position, Vector3 localPosition, Vector3 rotation, float zoom, bool goingIn)
    {
        mouseLookTransitioning = true; 

        if (goingIn)
        {
            cameraInstance.orthographic = false;
            cameraInstance.fieldOfView = 60;
            // Seeds mouse look with the current pitch and yaw and zeroes the accumulated mouse
            // offset, so the view does not jump on entry.
            targetDirection = (Vector2)cameraInstance.transform.localRotation.eulerAngles;
            _mouseAbsolute = Vector2.zero;
            transform.position = position;
            cameraInstance.transform.localPosition = localPosition;
            mouseLookTransitioning = false;
            cameraListener.SetFirstPerson();
            ModelThread.Do(() => {
                foreach(ObjectData d in ModelThread.model.CycleObjectsByHasSpec("dropaway")) {
                    d.dropaway.FirstPersonMode(true);
                }
            });
        }
        else
        {
            // Only rotation is tweened; position and offset snap when the tween completes.
            Go.to(this.cameraInstance.transform, 0.5f, new GoTweenConfig().rotation(Quaternion.Euler(rotation)).setEaseType(GoEaseType.QuadInOut)).setOnCompleteHandler(t =>
            {
                UpdateCameraMode();
                transform.position = position;
                cameraInstance.transform.localPosition = localPosition;
                mouseLookTransitioning = false;
                SingletonPrefab<Backbone>.instance.control.currentTool = NoTool.instance;
                
                // Applied after UpdateCameraMode so the saved value lands in whichever projection
                // the settings chose.
                zoomFactor = lastCameraData.zoomLevel;
                ModelThread.Do(() => {
                    foreach(ObjectData d in ModelThread.model.CycleObjectsByHasSpec("dropaway")) {
                        d.dropaway.FirstPersonMode(false);
                    }
                });
            });
        }
    }

    /// <summary>
    /// Viewport test with a 0.2 margin beyond each edge; in first person the vertical range widens
    /// to -1 to 1.5 and points more than 1 unit behind the camera are rejected.
    /// </summary>
    internal bool IsInView(Vector3 position)
    {
        Vector3 viewport = cameraInstance.WorldToViewportPoint(position);
        if (!mouseLook)
        {
            return viewport.x >= -0.2f && viewport.x <= MouseLookHeight && viewport.y >= -0.2f && viewport.y <= MouseLookHeight;
        }
        else
        {
            return viewport.x >= -0.2f && viewport.x <= MouseLookHeight && viewport.y >= -1f && viewport.y <= 1.5f && viewport.z > -1;

        }
    }

    /// <summary>
    /// True when an object's rough size is under the zoom-based threshold that Update sets.
    /// </summary>
    internal bool IsZoomedOutLOD(float roughSize) {
        return roughSize < hideObjectsSmallerThan;
    }

    /// <summary>
    /// Mouse-look limits: a component of 360 or more leaves that axis unclamped, so by default yaw
    /// is free and pitch is held to ±90 degrees.
    /// </summary>
    public Vector2 clampInDegrees = new Vector2(360, 180);
    public Vector2 sensitivity = new Vector2(2f, 2f);
    public Vector2 smoothing = new Vector2(3f, 3f);

    Vector2 _mouseAbsolute;
    Vector2 _smoothMouse;

    public bool lockCursor;
    public Vector2 targetDirection;

    /// <summary>
    /// Each frame in first person: leaves on scroll down, right-button release or Escape; otherwise
    /// locks the cursor, turns the view from smoothed mouse input, then walks and follows the floor
    /// height.
    /// </summary>
    void UpdateMouseLook()
    {
        if (Input.mouseScrollDelta.y < 0 || Input.GetMouseButtonUp(1) || Input.GetKeyDown(KeyCode.Escape))
        {
            TransitionFromMouseLook();
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            Quaternion targetOrientation = Quaternion.Euler(targetDirection);
            var mouseDelta = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));
            // Raw deltas are scaled by sensitivity times smoothing (2 × 3 = 6) and the lerp then
            // takes 1/3 of the way toward them, so steady input settles at twice the raw delta per
            // frame.
            mouseDelta = Vector2.Scale(mouseDelta, new Vector2(sensitivity.x * smoothing.x, sensitivity.y * smoothing.y));
            _smoothMouse.x = Mathf.Lerp(_smoothMouse.x, mouseDelta.x, 1f / smoothing.x);
            _smoothMouse.y = Mathf.Lerp(_smoothMouse.y, mouseDelta.y, 1f / smoothing.y);
            _mouseAbsolute += _smoothMouse;
            if (clampInDegrees.x < 360)
            {
                _mouseAbsolute.x = Mathf.Clamp(_mouseAbsolute.x, -clampInDegrees.x * 0.5f, clampInDegrees.x * 0.5f);
            }
            if (clampInDegrees.y < 360)
            {
                _mouseAbsolute.y = Mathf.Clamp(_mouseAbsolute.y, -clampInDegrees.y * 0.5f, clampInDegrees.y * 0.5f);
            }
            // Pitch is applied about the starting orientation's right axis, then yaw about world
            // up expressed in the camera's local frame.
            cameraInstance.transform.localRotation = Quaternion.AngleAxis(-_mouseAbsolute.y, targetOrientation * Vector3.right) * targetOrientation;
            Quaternion yRotation = Quaternion.AngleAxis(_mouseAbsolute.x, cameraInstance.transform.InverseTransformDirection(Vector3.up));
            cameraInstance.transform.localRotation *= yRotation;

            DoWalking();
            DoHeight();
        }
    }

    float lastX = 0;
    float lastZ = 0;
    float lastHeight = 0;

    /// <summary>
    /// When the pivot has moved horizontally, asks the model thread for the floor height under it
    /// and then eases the pivot 20% of the way toward 1.2 units above that floor.
    /// </summary>
    void DoHeight() {
        Vector3 position = gameObject.transform.position;
        if(lastX != position.x || lastZ != position.z) {
            lastX = position.x;
            lastZ = position.z;
            ModelThread.Do(() => {
                // A failed lookup keeps the previous lastHeight.
                try {
                    lastHeight = ModelThread.model.pathfinding.GetNearestHeight(position.x, position.z, position.y - MouseLookHeight);
                }
                catch(Exception) {

                }
                RenderThread.Do(() => {
                    gameObject.transform.position = Vector3.Lerp(gameObject.transform.position, gameObject.transform.position.SetY(lastHeight + MouseLookHeight), 0.2f);
                });
            });
        }
    }

    /// <summary>
    /// First-person movement: the first four slots ease toward a cap of 0.03 per frame, and rise
    /// and lower use the sensitivity setting; results are turned by the camera yaw and clamped
    /// between the floor and MaxHeight.
    /// </summary>
    void DoWalking()
    {
        var push = 0.03f;
        if (backbone.control.IsKey(Control.Key.LEFT))
        {
            // Mathf.Min caps the speed at push, unlike the overhead pattern, which stops adding
            // once the target is reached.
            keyScrollSpeed[0] = Mathf.Min(push, keyScrollSpeed[0] + push * keySpeedUp);
        }
        else if (keyScrollSpeed[0] > 0)
        {
            keyScrollSpeed[0] -= push * keySpeedDown;
        }
        else
        {
            keyScrollSpeed[0] = 0;
        }
        if (backbone.control.IsKey(Control.Key.RIGHT))
        {
            keyScrollSpeed[1] = Mathf.Min(push, keyScrollSpeed[1] + push * keySpeedUp);
        }
        else if (keyScrollSpeed[1] > 0)
        {
            keyScrollSpeed[1] -= push * keySpeedDown;
        }
        else
        {
            keyScrollSpeed[1] = 0;
        }
        if (backbone.control.IsKey(Control.Key.DOWN))
        {
            keyScrollSpeed[2] = Mathf.Min(push, keyScrollSpeed[2] + push * keySpeedUp);
        }
        else if (keyScrollSpeed[2] > 0)
        {
            keyScrollSpeed[2] -= push * keySpeedDown;
        }
        else
        {
            keyScrollSpeed[2] = 0;
        }
        if (backbone.control.IsKey(Control.Key.UP))
        {
            keyScrollSpeed[3] = Mathf.Min(push, keyScrollSpeed[3] + push * keySpeedUp);
        }
        else if (keyScrollSpeed[3] > 0)
        {
            keyScrollSpeed[3] -= push * keySpeedDown;
        }
        else
        {
            keyScrollSpeed[3] = 0;
        }

        float zoomBy = (float)GlobalSave.instance.GetGenericSetting<double>("keyScrollSensitivity", 0.3f);
        if (backbone.control.IsKey(Control.Key.FIRST_PERSON_UP))
        {
            if (keyScrollSpeed[6] < zoomBy)
            {
                keyScrollSpeed[6] += zoomBy * keySpeedUp;
            }
        }
        else if (keyScrollSpeed[6] > 0)
        {
            keyScrollSpeed[6] -= zoomBy * keySpeedDown;
        }
        else
        {
            keyScrollSpeed[6] = 0;
        }
        if (backbone.control.IsKey(Control.Key.FIRST_PERSON_LOWER))
        {
            if (keyScrollSpeed[7] < zoomBy)
            {
                keyScrollSpeed[7] += zoomBy * keySpeedUp;
            }
        }
        else if (keyScrollSpeed[7] > 0)
        {
            keyScrollSpeed[7] -= zoomBy * keySpeedDown;
        }
        else
        {
            keyScrollSpeed[7] = 0;
        }

        Vector3 change = new Vector3(keyScrollSpeed[1] - keyScrollSpeed[0]
            , keyScrollSpeed[1] - keyScrollSpeed[0] == 0 && keyScrollSpeed[3] - keyScrollSpeed[2] == 0 ? keyScrollSpeed[6] - keyScrollSpeed[7] : 0
            , keyScrollSpeed[3] - keyScrollSpeed[2]);

        // Multiplying by 60 × deltaTime makes the per-frame speeds hold at other frame rates; at
        // 60 fps the factor is 1.
        change = Quaternion.Euler(0, cameraInstance.transform.eulerAngles.y, 0) * change * Time.deltaTime * 60f;
        gameObject.transform.Translate(change);
        // Uses the last floor height from DoHeight, which may lag a frame behind because it comes
        // back through the model thread.
        float minHeight = lastHeight + MinHeightAboveFloorWhenUsingPgDn;
        if (gameObject.transform.position.y < minHeight)
        {
            gameObject.transform.position = gameObject.transform.position.SetY(minHeight);
        }
        else if (gameObject.transform.position.y > MaxHeight)
        {
            gameObject.transform.position = gameObject.transform.position.SetY(MaxHeight);
        }
    }

    /// <summary>
    /// Shared water material; a smaller zoom value gives a stronger wobble.
    /// </summary>
    private void UpdateWaterMaterial(float value)
    {
        backbone.resourceManager.materialByName["WaterTransparentWobble"].SetFloat("_Magnitude", 40 / value);
    }

    /// <summary>
    /// Three chained tweens: dip to 90% of the current zoom over 15% of duration, swing to level /
    /// 0.9 over 70%, then settle on level over the last 15%; for example 10 to 18 over 2 s passes 9
    /// and 20.
    /// </summary>
    public void ZoomOutTo(float level, float duration) {
        Go.to(this, duration * keySpeedDown, new GoTweenConfig().floatProp("zoomFactor", (zoomFactor * 0.9f)).setEaseType(GoEaseType.CubicInOut)).setOnCompleteHandler(t => {
            Go.to(this, duration * 0.7f, new GoTweenConfig().floatProp("zoomFactor", level / 0.9f).setEaseType(GoEaseType.CubicInOut)).setOnCompleteHandler(t2 => {
                Go.to(this, duration * keySpeedDown, new GoTweenConfig().floatProp("zoomFactor", level).setEaseType(GoEaseType.CubicInOut));
            });
        });
    }

    string GetCurrentCameraMode() {
        if(cameraInstance.orthographic) {
            return "orthographic";
        }
        else {
            return "perspective";
        }
    }

    /// <summary>
    /// Any text other than "orthographic" means perspective.
    /// </summary>
    bool ConvertModeToOrthoBool(string mode) {
        return mode == "orthographic";
    }

    /// <summary>
    /// Applies the saved camera-mode setting to both cameras, defaulting to perspective.
    /// </summary>
    internal void UpdateCameraMode() {
        string alteredCameraMode = GlobalSave.instance.GetGenericSetting("cameraMode", "perspective");
        if(alteredCameraMode != GetCurrentCameraMode()) {
            var oldZoomFactor = zoomFactor;
            cameraInstance.orthographic = ConvertModeToOrthoBool(alteredCameraMode);
            worldUICamera.orthographic = cameraInstance.orthographic;
            // Re-assigning writes the old number into the new projection's property, so an
            // orthographic size of 12 becomes a 12-degree field of view.
            zoomFactor = oldZoomFactor;
        }
    }
}

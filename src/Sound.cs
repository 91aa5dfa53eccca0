/*
 * Loads .ogg and .wav clips from a sounds folder into a cache keyed by name, plays sound ids
 * through given AudioSources, and runs title and in-game music. Sound definitions (AudioClipData)
 * come from the Backbone store through soundById. PlaySoundAtSource resolves an id to a
 * definition, picks a file name by cycle mode, then looks the clip up in clipByFilename, so a
 * sound plays only after LoadAudioFiles has filled the cache. Volumes are recomputed from
 * GlobalSave settings on each play. SetMusicSource and Init must run before Update or any music
 * call, as those read musicSource and musicClips.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class SoundManager
{
    private const float MusicBalanceMultiplier = 0.3f;
    /// <summary>
    /// Keyed by AudioClip.name, which LoadFileOnCoroutine sets from the file path; AudioClipData
    /// file and files entries are looked up here.
    /// </summary>
    public Dictionary<string, AudioClip> clipByFilename = new Dictionary<string, AudioClip>();
    private AudioSource uiSource;
    private AudioSource musicSource;
    /// <summary>
    /// Filled by Init and indexed by the PlayGameMusic overloads, so it must be built and non-empty
    /// before in-game music starts.
    /// </summary>
    private List<AudioClip> musicClips;
    /// <summary>
    /// Set by PlayGameMusic(); while true, Update moves to the next track whenever the music source
    /// stops.
    /// </summary>
    private bool inGameMusicPlaying;
    private int currentMusicNumber;
    /// <summary>
    /// Looping atmosphere sources started by PlaySoundAtSource, kept so their volume and spatial
    /// settings can be changed later.
    /// </summary>
    private HashSet<AudioSource> atmosphereSources = new HashSet<AudioSource>();
    public Dictionary<string, AudioClipData> soundById { get { return SingletonPrefab<Backbone>.instance.store.soundById; } }
    /// <summary>
    /// Base clip volume per atmosphere source, kept apart from the settings multiplier so a
    /// settings change can rescale without losing it.
    /// </summary>
    private Dictionary<AudioSource, float> clipVolumeByAtmosphereSource = new Dictionary<AudioSource, float>();
    /// <summary>
    /// Ids played through PlaySound since the last Update; PlaySound drops any repeat within that
    /// span.
    /// </summary>
    private HashSet<string> playedThisRenderFrame = new HashSet<string>();
    public bool isReloading;

    /// <summary>
    /// For example main 1.0 and music 0.5 give 0.3 × 1.0 × 0.5 = 0.15; a missing setting defaults
    /// to 0, which silences music.
    /// </summary>
    private float musicVolume
    {
        get
        {
            return MusicBalanceMultiplier * GlobalSave.instance.GetGenericSetting("mainVolume", 0f) * GlobalSave.instance.GetGenericSetting("musicVolume", 0f);
        }
    }

    public void SetUIAudioSource(AudioSource audioSource)
    {
        uiSource = audioSource;
    }

    public void SetMusicSource(AudioSource audioSource)
    {
        musicSource = audioSource;
    }

    public void Init()
    {
        musicClips = new List<AudioClip>(7);
        musicClips.Add(SingletonPrefab<Backbone>.instance.resourceManager.musicByName["183_full_foreign-fun_0141"]);
        musicClips.Add(SingletonPrefab<Backbone>.instance.resourceManager.musicByName["183_full_seize-the-moment_0234"]);
        musicClips.Add(SingletonPrefab<Backbone>.instance.resourceManager.musicByName["183_full_a-delightful-day_0163"]);
        musicClips.Add(SingletonPrefab<Backbone>.instance.resourceManager.musicByName["183_full_hopeful-journey_0163"]);
        musicClips.Add(SingletonPrefab<Backbone>.instance.resourceManager.musicByName["183_full_emancipation_0144"]);
        musicClips.Add(SingletonPrefab<Backbone>.instance.resourceManager.musicByName["183_full_a-new-way_0126"]);
        musicClips.Add(SingletonPrefab<Backbone>.instance.resourceManager.musicByName["183_full_escapade_0130"]);
        // Optional tracks are appended only for installed DLC tags, so the playlist holds seven,
        // eight or nine tracks.
        if (ModInfo.IsDLCInstalled(ModInfo.DLCTagArchitectsCollection))
        {
            musicClips.Add(SingletonPrefab<Backbone>.instance.resourceManager.musicByName["183_full_eyes-on-the-prize_0137"]);
        }
        if(ModInfo.IsDLCInstalled(ModInfo.DLCTagDeepFreeze))
        {
            musicClips.Add(SingletonPrefab<Backbone>.instance.resourceManager.musicByName["183_full_dreams-give-power_0171"]);
        }
    }

    public void Update()
    {
        // A finished non-looping in-game track leaves the source stopped, which starts the next
        // one.
        if(!musicSource.isPlaying && inGameMusicPlaying)
        {
            PlayNextMusic();
        }
        playedThisRenderFrame.Clear();
    }

    public void ReloadSoundData()
    {
        Debug.Log("Reloading sound data");
        // Definitions are reloaded first so the parameter update reads the new spatial values;
        // clip files are then reloaded on a Backbone coroutine.
        SingletonPrefab<Backbone>.instance.store.ReloadSoundData();
        UpdateAllAudioSourceParameters();
        SingletonPrefab<Backbone>.instance.StartCoroutine(LoadAudioFiles());
    }

    private void UpdateAllAudioSourceParameters()
    {
        // Applies the store's spatial blend, doppler level and spread to sounds already playing.
        foreach (var source in atmosphereSources)
        {
            source.spatialBlend = SingletonPrefab<Backbone>.instance.store.parameters.worldSoundSpatialBlend;
            source.dopplerLevel = SingletonPrefab<Backbone>.instance.store.parameters.worldSoundDopplerLevel;
            source.spread = SingletonPrefab<Backbone>.instance.store.parameters.spread;
        }
    }

    public IEnumerator LoadAudioFiles()
    {
        ThreadProfiler.StartProfile("LoadAudioFiles");
        Debug.Log("Start loading sounds");
        // Stays true until every file in the folder tree has been read and stored.
        isReloading = true;
        yield return LoadAudioFilesFromBasePath(Backbone.GAME_DATA_PATH);
        isReloading = false;
        ThreadProfiler.StopProfile("LoadAudioFiles");
    }

    private IEnumerator LoadAudioFilesFromBasePath(string basePath)
    {
        List<AudioClip> audioClips = new List<AudioClip>(336);
        // Per-file failures reach this callback and are only logged.
        yield return ReadAudioFilesFromBasePath(basePath, audioClips, (Exception e) =>
        {
            Debug.LogException(e);
        });
        // Clips enter the cache only after every job has finished.
        StoreAudioClips(audioClips);
    }

    public void StoreAudioClips(List<AudioClip> audioClips)
    {
        foreach (AudioClip audioClip in audioClips)
        {
            // A later clip with the same name replaces an earlier one, e.g. two files with the
            // same name in different subfolders.
            clipByFilename[audioClip.name] = audioClip;
        }
    }

    public IEnumerator ReadAudioFilesFromBasePath(string basePath, List<AudioClip> audioClips, Action<Exception> onException)
    {
        List<string> fileList = new List<string>();
        List<string> dirList = new List<string>();

        // The capitalised folder is tried first, then the lower-case one, since paths can be
        // case-sensitive.
        string path = basePath + "Sounds/";
        if(!Directory.Exists(path))
        {
            path = basePath + "sounds/";
        }
        if(!Directory.Exists(path))
        {
            yield break; // If either way we can't find the sounds folder, we are done.
        }

        dirList.Add(path);
        // dirList grows while it is walked and Count is re-read each pass, so every subdirectory
        // is visited breadth-first without recursion.
        for (int i = 0; i < dirList.Count; i++)
        {
            dirList.AddRange(Directory.GetDirectories(dirList[i]));
            fileList.AddRange(Directory.GetFiles(dirList[i], "*.ogg"));
            fileList.AddRange(Directory.GetFiles(dirList[i], "*.wav"));
        }
        // Each path becomes one job running LoadFileOnCoroutine with the path as input.
        CoroutineJobSet<AudioClip> loadSounds = new CoroutineJobSet<AudioClip>();
        foreach (string file in fileList)
        {
            loadSounds.Add(CoroutineJob<AudioClip>.Create(LoadFileOnCoroutine, onException, file));
        }
        loadSounds.yieldEveryX = 100;
        yield return loadSounds.DoJobsOnSeparateCoroutines();
        yield return loadSounds.WaitUntilFinished();
        audioClips.AddRange(loadSounds.GetResults());
    }

    private IEnumerator LoadFileOnCoroutine(Action<AudioClip> OnFinish, Action<Exception> OnException, object input)
    {
        string path = (string)input;
        // This name becomes the clipByFilename key.
        string name = ExtensionMethods.TrimBeforeFinalSlash(path);
        string uri = Utility.GetFileUri(path);
        // The type is chosen by substring, with .ogg tested first.
        if (path.Contains(".ogg"))
        {
            yield return LoadAudioOnCoroutine(OnFinish, OnException, path, name, uri, AudioType.OGGVORBIS);
        }
        else if (path.Contains(".wav"))
        {
            yield return LoadAudioOnCoroutine(OnFinish, OnException, path, name, uri, AudioType.WAV);
        }
        else
        {
            OnException(new Exception("Sound file type is not ogg or wav: {0}".Insert(path)));
        }
    }

    private static IEnumerator LoadAudioOnCoroutine(Action<AudioClip> OnFinish, Action<Exception> OnException, string path, string name, string uri, AudioType type)
    {
        // The using block disposes the request after the coroutine resumes from the send.
        using (UnityWebRequest webRequest = UnityWebRequestMultimedia.GetAudioClip(uri, type))
        {
            yield return webRequest.SendWebRequest();
            if(!webRequest.isNetworkError && !webRequest.isHttpError)
            {
                AudioClip clip = DownloadHandlerAudioClip.GetContent(webRequest);
                clip.name = name;
                OnFinish(clip);
                SingletonPrefab<Backbone>.instance.loadingScreen.AddLoadingTextThreadSafe(SS.Get("loading") + ": " + name);
            }
            else
            {
                Debug.LogWarning("Failed to load sound file -> {0} using UnityWebRequestMultimedia, {1}.".Insert(uri, webRequest.error));
                OnException(new Exception("Error loading sound file: {0}\n{1}.".Insert(path, webRequest.error)));
            }
        }
    }

    public void PlaySound(SoundData data)
    {
        // Only non-positional sounds, whose worldPos is the zero vector, go through the UI source.
        if(data.worldPos != new Vector3() || playedThisRenderFrame.Contains(data.id))
        {
            return; // Don't allow one shot sounds from the same component to be played at the same time to avoid ultra loud sounds when multiple ponds are filling.
        }
        data.Type("interfaceVolume");
        PlaySoundAtSource(data, uiSource);
        playedThisRenderFrame.Add(data.id);
    }

    public void PlaySoundAtSource(SoundData data, AudioSource audioSource)
    {
        if(data.type == "interfaceVolume")
        {
            SingletonPrefab<Backbone>.instance.diagnosticUI.SetDebugText4("Last UI sound played: " + data.id);
        }
        else
        {
            SingletonPrefab<Backbone>.instance.diagnosticUI.SetDebugText3("Last sound played: " + data.id);
        }
        if (soundById.TryGetValue(data.id, out AudioClipData clipData))
        {
            AudioClip clip;
            string filename;
            // single mode uses file; the other modes use the files array and keep their position
            // in lastRandom.
            if (clipData.cycleMode == CycleMode.single)
            {
                filename = clipData.file;
            }
            else if(clipData.cycleMode == CycleMode.randomNoRepeat)
            {
                // The integer Random.Range excludes its upper bound, so the roll is 0..Length-2
                // and a repeat is bumped by one; with 4 files and lastRandom 2, a roll of 2
                // becomes 3. With two or more files the same index never plays twice in a row.
                int choice = UnityEngine.Random.Range(0, clipData.files.Length - 1);
                if(choice == clipData.lastRandom)
                {
                    choice += 1;
                }
                clipData.lastRandom = choice;
                filename = clipData.files[choice % clipData.files.Length]; // Using modulus here just in case clips are modified live. Should be rare (never) we have to do this.
            }
            else
            {
                // Any other mode steps through files in order and wraps; with 3 files and
                // lastRandom 2 the next index is 0.
                clipData.lastRandom = (clipData.lastRandom + 1) % clipData.files.Length;
                filename = clipData.files[clipData.lastRandom];
            }
            if (clipByFilename.TryGetValue(filename, out clip))
            {
                // Loops take over the whole source, setting its clip, loop flag and volume
                // directly.
                if(data.loop)
                {
                    audioSource.loop = true;
                    audioSource.clip = clip;
                    audioSource.volume = clipData.volume * GlobalSave.instance.GetGenericSetting("mainVolume", 0f) * GlobalSave.instance.GetGenericSetting(data.type, 0f); // We have to set the volume each time the clip is played, in case the player changed their settings.
                    audioSource.Play();
                    // A random offset within the clip's length keeps sources started together from
                    // playing it in step.
                    audioSource.time = UnityEngine.Random.Range(0f, 1f) * clip.length;
                    // Atmosphere loops are registered with their base clip volume for
                    // UpdateAllAtmosphereSounds and UpdateAllAudioSourceParameters.
                    if(data.type == "atmosphereVolume")
                    {
                        atmosphereSources.Add(audioSource);
                        clipVolumeByAtmosphereSource[audioSource] = clipData.volume;
                    }
                }
                else
                {
                    if(data.delay == 0)
                    {
                        // PlayOneShot scales by the source's own volume, so dividing by
                        // audioSource.volume cancels it: clip volume 0.8, source volume 0.5 and
                        // settings 1.0 give a scale of 1.6, heard at 0.8.
                        audioSource.PlayOneShot(clip, clipData.volume / audioSource.volume * GlobalSave.instance.GetGenericSetting("mainVolume", 0f) * GlobalSave.instance.GetGenericSetting(data.type, 0f)); // We have to set the volume each time the clip is played, in case the player changed their settings.
                    }
                    else
                    {
                        // The delayed call reads the volume settings when the delay ends, not now.
                        SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(data.delay, () =>
                        {
                            audioSource.PlayOneShot(clip, clipData.volume / audioSource.volume * GlobalSave.instance.GetGenericSetting("mainVolume", 0f) * GlobalSave.instance.GetGenericSetting(data.type, 0f)); // We have to set the volume each time the clip is played, in case the player changed their settings.
                        }));
                    }
                }
            }
            else if(clipData.file != string.Empty) // Do not warn if empty. This allows to turn off certain sounds while keeping the audio data available.
            {
                Debug.LogWarning("Error: sound id: {0}, could find sound file with name {1}".Insert(data.id, clipData.file));
            }
            // Once the id is found, the error below is not logged, whether or not a clip played.
            return;
        }
        Debug.LogError("Error: could not find sound with id {0}".Insert(data.id));
    }

    internal void UpdateAllAtmosphereSounds(float oldVolume, float newVolume)
    {
        foreach (AudioSource source in atmosphereSources)
        {
            // newVolume times the stored base volume replaces the settings product used at play
            // time; PlaySoundAtSource and RemoveAtmosphereSource add and remove entries in both
            // collections together.
            float baseVolume = clipVolumeByAtmosphereSource[source]; // Since we don't want to override the config volume settings, we need the baseVolume that we stored.
            source.volume = newVolume * baseVolume;
        }
    }

    internal void UpdateMusicVolume()
    {
        musicSource.volume = musicVolume;
    }

    internal void ClearAtmosphereSources()
    {
        // Clears only the tracked set; stored base volumes remain in clipVolumeByAtmosphereSource.
        atmosphereSources.Clear();
    }

    public void RemoveAtmosphereSource(AudioSource source)
    {
        atmosphereSources.Remove(source);
        clipVolumeByAtmosphereSource.Remove(source);
    }

    internal void PlayTitleMusic()
    {
        musicSource.clip = SingletonPrefab<Backbone>.instance.resourceManager.musicByName["183_loop1_hopeful-journey_0009"];
        // Looping keeps isPlaying true, so Update does not replace the title track.
        musicSource.loop = true;
        musicSource.Play();
        musicSource.volume = musicVolume;
    }

    public void FadeMusic()
    {
        // Fades volume to 0 over 0.2 s without stopping playback; PlayTitleMusic, PlayGameMusic()
        // and the switching overloads set the volume again.
        Go.to(musicSource, 0.2f, new GoTweenConfig().floatProp("volume", 0f));
    }

    internal void PlayGameMusic()
    {
        inGameMusicPlaying = true;
        // Starts on a random track; the upper bound is exclusive, so every index can be chosen.
        currentMusicNumber = UnityEngine.Random.Range(0, musicClips.Count);
        musicSource.clip = musicClips[currentMusicNumber];
        musicSource.loop = false;
        musicSource.Play();
        musicSource.volume = musicVolume;
    }

    /// <summary>
    /// Plays the next song. Should be called when one ends to play the next song.
    /// </summary>
    private void PlayNextMusic()
    {
        // Wraps to the first track, e.g. index 8 of nine becomes 0; the volume is left unchanged.
        currentMusicNumber = (currentMusicNumber + 1) % musicClips.Count;
        musicSource.clip = musicClips[currentMusicNumber];
        musicSource.loop = false;
        musicSource.Play();
    }

    internal void PlayGameMusic(int v)
    {
        // The swap runs in the fade-out's completion handler and fades in to musicVolume as read
        // then; inGameMusicPlaying is not changed here.
        Go.to(musicSource, 0.2f, new GoTweenConfig().floatProp("volume", 0f)).setOnCompleteHandler((t) => {  // Fade out current music first.
            musicSource.Stop();
            // The index wraps by playlist length, so 10 with nine tracks selects index 1.
            musicSource.clip = musicClips[v % musicClips.Count];
            musicSource.loop = false;
            musicSource.Play();
            Go.to(musicSource, 0.2f, new GoTweenConfig().floatProp("volume", musicVolume)); // Fade in new music.
        });
    }

    internal void PlayGameMusic(string musicName)
    {
        AudioClip thisClip = null;
        // Linear search by clip name; with repeated names the last match wins.
        foreach (AudioClip c in musicClips)
        {
            if(c.name == musicName)
            {
                thisClip = c;
            }
        }
        if(thisClip == null) // The music isn't available on this version, so don't change the music.
        {
            return;
        }
        Go.to(musicSource, 0.2f, new GoTweenConfig().floatProp("volume", 0f)).setOnCompleteHandler((t) => {  // Fade out current music first.
            musicSource.Stop();
            musicSource.clip = thisClip;
            musicSource.loop = false;
            musicSource.Play();
            Go.to(musicSource, 0.2f, new GoTweenConfig().floatProp("volume", musicVolume)); // Fade in new music.
        });
    }

    public void ClearStore()
    {
        // Each cached clip is destroyed before the map is cleared, so PlaySoundAtSource finds no
        // clips until they are loaded again.
        foreach(AudioClip audioClip in clipByFilename.Values)
        {
            UnityEngine.Object.Destroy(audioClip);
        }
        clipByFilename.Clear();
    }
}

/// <summary>
/// Sound definition keyed by id; volume is the base clip volume used by PlaySoundAtSource.
/// </summary>
public class AudioClipData : ISpec
{
    public string id = default(string);
    public string file = default(string);
    public string[] files = default(string[]);
    public CycleMode cycleMode = default(CycleMode);
    public float volume = default(float);
    public float delay = 0f;

    /// <summary>
    /// Runtime state written by PlaySoundAtSource and shared by every play of this id: the last
    /// random pick or sequential index.
    /// </summary>
    public int lastRandom = 0;

    public string GetId()
    {
        return id;
    }

    public void SetModInfo(ModInfo modInfo)
    {
    }
}

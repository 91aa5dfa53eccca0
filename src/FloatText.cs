/*
 * Gives a worldspace text object its own positional sound. After the base text setup, it adds an
 * AudioSource and an AudioReverbFilter to the same GameObject and copies each setting from the
 * parameters in SingletonPrefab<Backbone>.instance.store. Nothing is played here: playOnAwake is
 * off, so the source stays silent until something calls it through the public audioSource field.
 */
using UnityEngine;

/// <summary>
/// Class that sets up audio / text for worldspace text.
/// </summary>
public class FloatText : TextWrapper
{
    public AudioSource audioSource;

    public override void CreateUI()
    {
        base.CreateUI();

        // The audioSource field stays null until CreateUI has run, so CreateUI must come before
        // any use of it.
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.spatialBlend = SingletonPrefab<Backbone>.instance.store.parameters.worldSoundSpatialBlend;
        audioSource.dopplerLevel = SingletonPrefab<Backbone>.instance.store.parameters.worldSoundDopplerLevel;
        audioSource.minDistance = SingletonPrefab<Backbone>.instance.store.parameters.defaultMinDistance;
        audioSource.maxDistance = SingletonPrefab<Backbone>.instance.store.parameters.defaultMaxDistance;
        audioSource.spread = SingletonPrefab<Backbone>.instance.store.parameters.spread;
        audioSource.playOnAwake = false;

        // Unity applies a filter to the AudioSource on the same GameObject, so this reverb shapes
        // that source's output. The store values are copied once here, so later changes to the
        // parameters do not reach this filter.
        var reverb = audioSource.gameObject.AddComponent<AudioReverbFilter>();

        reverb.dryLevel = SingletonPrefab<Backbone>.instance.store.parameters.dryLevel;
        reverb.room = SingletonPrefab<Backbone>.instance.store.parameters.room;
        reverb.roomHF = SingletonPrefab<Backbone>.instance.store.parameters.roomHF;
        reverb.roomLF = SingletonPrefab<Backbone>.instance.store.parameters.roomLF;
        reverb.decayTime = SingletonPrefab<Backbone>.instance.store.parameters.decayTime;
        reverb.decayHFRatio = SingletonPrefab<Backbone>.instance.store.parameters.decayHFRatio;
        reverb.reflectionsLevel = SingletonPrefab<Backbone>.instance.store.parameters.reflectionsLevel;
        reverb.reflectionsDelay = SingletonPrefab<Backbone>.instance.store.parameters.reflectionsDelay;
        reverb.reverbLevel = SingletonPrefab<Backbone>.instance.store.parameters.reverbLevel;
        reverb.reverbDelay = SingletonPrefab<Backbone>.instance.store.parameters.reverbDelay;
        reverb.hfReference = SingletonPrefab<Backbone>.instance.store.parameters.hfReference;
        reverb.lfReference = SingletonPrefab<Backbone>.instance.store.parameters.lfReference;
        reverb.diffusion = SingletonPrefab<Backbone>.instance.store.parameters.diffusion;
        reverb.density = SingletonPrefab<Backbone>.instance.store.parameters.density;
    }
}

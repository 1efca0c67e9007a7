using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sounds: one-shot game and UI sounds, the music and the ambient loop, with
/// volume fades over frames.
/// </summary>
public class AudioManager : Singleton<AudioManager> {

    public enum SoundType {
        CountDown,
        Go,
        Win,
        Lose,
        Emoji1,
        Emoji2,
        Emoji3,
        Coins,
        Epic,
        NoMoney
    }

    /// <summary>
    /// The clips of one sound type; a call picks one of a range of them.
    /// </summary>
    [Serializable]
    public class Sound {
        public SoundType type;
        public AudioClip[] clips;
    }

    [SerializeField] private List<Sound> sounds = null;
    [SerializeField] private AudioClip uiClick = null;
    [SerializeField] private AudioSource gameSource = null;
    [SerializeField] private AudioSource uiSource = null;
    [SerializeField] private AudioSource musicSource = null;
    [SerializeField] private AudioSource ambientSource = null;
    /// <summary>
    /// Seconds a fade between silence and full volume takes.
    /// </summary>
    [SerializeField] private float fadeDuration = 1f;

    // Full volumes are the sources' volumes as set up in the scene.
    private float gameVolume;
    private float musicVolume;
    private float ambientVolume;

    private Coroutine gameFade;
    private Coroutine musicFade;
    private Coroutine ambientFade;

    private void Awake() {
        gameVolume = gameSource.volume;
        musicVolume = musicSource.volume;
        ambientVolume = ambientSource.volume;
    }

    /// <summary>
    /// Plays a random clip of the type, from index firstClip to lastClip (both included).
    /// </summary>
    public void PlayOneShotSound(SoundType type, int firstClip, int lastClip) {
        gameSource.PlayOneShot(GetClip(type, firstClip, lastClip));
    }

    public void PlayUiOneShotSound(SoundType type, int firstClip = 0, int lastClip = 0) {
        uiSource.PlayOneShot(GetClip(type, firstClip, lastClip));
    }

    public void PlayUiClick() {
        uiSource.PlayOneShot(uiClick);
    }

    public void GameFadeOut() {
        Fade(ref gameFade, gameSource, 0f, false);
    }

    public void RestoreGameVolume() {
        StopFade(ref gameFade);
        gameSource.volume = gameVolume;
    }

    public void AmbientFadeOut() {
        Fade(ref ambientFade, ambientSource, 0f, true);
    }

    public void AmbientFadeIn() {
        FadeIn(ref ambientFade, ambientSource, ambientVolume);
    }

    public void StopAmbient() {
        StopFade(ref ambientFade);
        ambientSource.Stop();
    }

    public void MusicFadeOut() {
        Fade(ref musicFade, musicSource, 0f, true);
    }

    public void MusicFadeIn() {
        FadeIn(ref musicFade, musicSource, musicVolume);
    }

    private AudioClip GetClip(SoundType type, int firstClip, int lastClip) {
        Sound sound = sounds.Find(s => s.type == type);
        return sound.clips[UnityEngine.Random.Range(firstClip, lastClip + 1)];
    }

    /// <summary>
    /// A stopped source starts silent and rises to its full volume.
    /// </summary>
    private void FadeIn(ref Coroutine fade, AudioSource source, float volume) {
        if(!source.isPlaying) {
            source.volume = 0f;
            source.Play();
        }
        Fade(ref fade, source, volume, false);
    }

    /// <summary>
    /// A new fade of a source replaces the one running.
    /// </summary>
    private void Fade(ref Coroutine fade, AudioSource source, float volume, bool stopAtEnd) {
        StopFade(ref fade);
        fade = StartCoroutine(IE_Fade(source, volume, stopAtEnd));
    }

    private void StopFade(ref Coroutine fade) {
        if(fade != null) {
            StopCoroutine(fade);
            fade = null;
        }
    }

    private IEnumerator IE_Fade(AudioSource source, float volume, bool stopAtEnd) {
        while(source.volume != volume) {
            yield return null;
            source.volume = Mathf.MoveTowards(source.volume, volume, Time.deltaTime / fadeDuration);
        }
        if(stopAtEnd) {
            source.Stop();
        }
    }
}

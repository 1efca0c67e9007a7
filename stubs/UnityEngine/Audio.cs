// Stand-in for the Unity engine (UnityEngine): AudioClip and AudioSource. There is no audio device: nothing
// is heard, and each AudioSource records what it was asked to play.
using System;
using System.Collections.Generic;

namespace UnityEngine {

    public class AudioClip : Object {

        /// <summary>A blank placeholder clip (the stand-in loads no sound files).</summary>
        public AudioClip() { }

        /// <summary>Length in seconds; 0 (unknown) keeps a non-looping source playing until stopped.</summary>
        public float length { get; set; }
    }

    public sealed class AudioSource : Behaviour {

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;

        [NonSerialized] private bool m_Playing;
        [NonSerialized] private double m_StartTime;

        /// <summary>Stand-in only: every clip played, by Play and PlayOneShot, in order.</summary>
        [NonSerialized] public readonly List<AudioClip> played = new List<AudioClip>();

        public bool isPlaying {
            get {
                if(!m_Playing || clip == null) {
                    return false;
                }
                if(!loop && clip.length > 0f && (Time.s_Time - m_StartTime) * Math.Abs(pitch) >= clip.length) {
                    m_Playing = false;
                }
                return m_Playing;
            }
        }

        public void Play() {
            if(clip == null) {
                return;
            }
            m_Playing = true;
            m_StartTime = Time.s_Time;
            played.Add(clip);
        }

        public void Stop() {
            m_Playing = false;
        }

        public void PlayOneShot(AudioClip clip) {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale) {
            if(clip != null) {
                played.Add(clip);
            }
        }
    }
}

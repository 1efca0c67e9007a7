// Stand-in for the Unity engine (UnityEngine): AudioClip and AudioSource. There is no audio device: nothing
// is heard, and each AudioSource records what it was asked to play.
using System;
using System.Collections.Generic;

namespace UnityEngine {

    public class AudioClip : Object {

        /// <summary>A blank placeholder clip (the stand-in loads no sound files).</summary>
        public AudioClip() { }
    }

    public sealed class AudioSource : Behaviour {

        public AudioClip clip;
        public float volume = 1f;

        [NonSerialized] private bool m_Playing;

        /// <summary>Stand-in only: every clip played, by Play and PlayOneShot, in order.</summary>
        [NonSerialized] public readonly List<AudioClip> played = new List<AudioClip>();

        /// <summary>A clip plays until Stop (a blank clip has no length).</summary>
        public bool isPlaying {
            get { return m_Playing && clip != null; }
        }

        public void Play() {
            if(clip == null) {
                return;
            }
            m_Playing = true;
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

/*
 * Plays a random clip from its list on the required AudioSource. Random.Range with int bounds
 * excludes clips.Count, so any index from 0 to Count-1 can be picked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bubble.Audio
{
    [RequireComponent(typeof(AudioSource))]
    public class RandomAudioPlayer : MonoBehaviour
    {
        [SerializeField] private List<AudioClip> clips;
        public AudioSource Source { get; private set; }
        private void Awake()
        {
            Source = GetComponent<AudioSource>();
        }

        public void Play(float delay = 0)
        {
            Source.clip = clips[UnityEngine.Random.Range(0, clips.Count)];
            // delay is the start offset into the clip in seconds, so it skips the clip's
            // beginning.
            Source.time = delay;
            Source.Play();
        }
    }
}

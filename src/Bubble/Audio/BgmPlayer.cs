/*
 * Plays background music from a clip list through the required AudioSource. Start plays the clip
 * at index firstPlay. Change crossfades to another index: it fades out over 0.4 s, swaps the clip
 * and plays it, then fades back in over 0.2 s.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Bubble.Audio
{
    [RequireComponent(typeof(AudioSource))]
    public class BgmPlayer : MonoBehaviour
    {
        [SerializeField] private List<AudioClip> bgms;
        [SerializeField] private int firstPlay;
        public static BgmPlayer Instance { get; private set; }
        private AudioSource _audioSource;
        private void Awake()
        {
            Instance = this;
            _audioSource = GetComponent<AudioSource>();
        }

        private void Start()
        {
            _audioSource.clip = bgms[firstPlay];
            _audioSource.Play();
        }

        public void Change(int index = 0)
        {
            // Kills any running Change sequence targeted at this transform, so a second call
            // mid-fade replaces the first instead of overlapping it.
            transform.DOKill();
            var t = DOTween.Sequence(transform);
            t.Append(_audioSource.DOFade(0, .4f));
            t.AppendCallback(() =>
            {
                _audioSource.clip = bgms[index];
                _audioSource.Play();
            });
            t.Append(_audioSource.DOFade(1, .2f));
        }
    }
}

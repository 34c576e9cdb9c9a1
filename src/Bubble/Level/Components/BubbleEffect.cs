/*
 * Pooled bubble-pop particles and a random pop sound, reached through a static Instance.
 * PlayParticle takes a particle from the pool and sizes and places it at the bubble. It returns
 * the particle to the pool after its main duration.
 */
using Bubble.Audio;
using Bubble.Utility;
using DG.Tweening;
using UnityEngine;

namespace Bubble.Level.Components
{
    [RequireComponent(typeof(RandomAudioPlayer))]
    public class BubbleEffect:BaseObjectPool<ParticleSystem>
    {
        private RandomAudioPlayer _randomPlayer;
        public static BubbleEffect Instance { get;private set; }
        private void Awake()
        {
            Initiate(true);
            Instance = this;
            _randomPlayer = GetComponent<RandomAudioPlayer>();
        }
        

        public void PlayParticle(BubbleCore bubble)
        {
            var particle = Get();
            // Scale is relative to a radius of 0.6, e.g. radius 0.3 gives scale 0.5.
            particle.transform.localScale = bubble.Radius / 0.6f * Vector3.one;
            particle.transform.position = bubble.transform.position;
            particle.Play();
            // true makes this delay ignore Time.timeScale.
            DOVirtual.DelayedCall(particle.main.duration,()=>Release(particle), true);
        }

        public void PlaySound()
        {
            _randomPlayer.Play();
        }
    }
}

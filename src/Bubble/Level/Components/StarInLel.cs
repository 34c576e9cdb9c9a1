/*
 * A collectible star. On its first trigger contact with any collider, it shrinks its sprite, plays
 * its particle and reports the star to the current level through SelectLevel.
 */
using DG.Tweening;
using UnityEngine;

namespace Bubble.Level.Components
{
    public class StarInLel : MonoBehaviour
    {
        [SerializeField] private ParticleSystem particle;
        [SerializeField] private SpriteRenderer spriteRenderer;
        private bool _played;

        private void OnTriggerEnter2D(Collider2D other)
        {
            // _played makes sure the star is counted only once.
            if(_played)return;
            Play();
        }

        private void Play()
        {
            _played = true;
            spriteRenderer.transform.DOScale(0, .2f);
            particle.Play();
            SelectLevel.Instance.CurrentLevel.GetStar();
        }
    }
}

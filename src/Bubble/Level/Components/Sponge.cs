/*
 * When an object on the Bubble layer enters this trigger, it shrinks the object to zero over 0.4 s
 * and then destroys it.
 */
using DG.Tweening;
using UnityEngine;

namespace Bubble.Level.Components
{
    public class Sponge:MonoBehaviour
    {
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.gameObject.layer == LayerMask.NameToLayer("Bubble"))
            {
                other.transform.DOScale(0, 0.4f).SetEase(Ease.OutCirc).onComplete += () => Destroy(other.gameObject);
            }
        }
    }
}

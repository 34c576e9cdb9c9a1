/*
 * Light fades the star's graphic to full alpha over 0.3 s; UnLight first kills any fade still
 * running, so the fade cannot overwrite it, then sets alpha to dimAlpha at once.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Bubble.Ui
{
    public class StarUi : MonoBehaviour
    {
        [SerializeField] private Graphic star;
        [SerializeField] private float dimAlpha = 0.2f;

        public void Light()
        {
            star.DOFade(1, 0.3f);
        }

        public void UnLight()
        {
            star.DOKill();
            var color = star.color;
            color.a = dimAlpha;
            star.color = color;
        }
    }
}

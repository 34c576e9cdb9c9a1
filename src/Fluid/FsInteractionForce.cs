/*
 * Drives one interaction point of a fluid simulation from player input. Every frame it reports its
 * local position, radius and a force along its up axis to the simulation slot given by index, and
 * sends zero force while off. Slot 0 follows the S spray, slot 1 follows the W spray, and any
 * higher index is always on. Switching on or off tweens the sprite's color and height.
 */
using System;
using DG.Tweening;
using UnityEngine;
using White.Core.Input;

namespace Fluid
{
    public class FsInteractionForce : MonoBehaviour
    {
        [Range(0f, 2f)]
        [Space]
        [SerializeField]
        private float radius = 0.5f;

        [SerializeField]
        private float forceStrength = 50f;

        [SerializeField]
        private FluidSimulation fluidSimulation;

        [Range(0, 2)]
        [SerializeField]
        private int index;

        [SerializeField]
        private SpriteRenderer spriteRenderer;

        private bool _lastFrameOn;
        private float _initialY;

        private void Awake()
        {
            spriteRenderer.color = GetColor();
            _initialY = spriteRenderer.transform.localPosition.y;
        }

        private void OnDrawGizmos()
        {
            if (!fluidSimulation)
            {
                return;
            }

            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(transform.position, radius);
            Gizmos.color = Color.green;
            var dir = transform.up;
            Gizmos.DrawLine(transform.position - dir * radius, transform.position + dir * radius);
            // Sphere size is forceStrength / 1000, so 50 draws a marker of radius 0.05.
            Gizmos.DrawSphere(transform.position + dir * radius, forceStrength / 1000);
        }

        private void Update()
        {
            var isOn = On();

            // Tweens start only when the state changes, not on every frame it stays the same.
            if (_lastFrameOn && !isOn)
            {
                TurnOff();
            }
            else if (!_lastFrameOn & isOn)
            {
                TurnOn();
            }

            _lastFrameOn = isOn;
            
            // A zero vector is still sent while off, so the slot is updated every frame.
            fluidSimulation.ChangeInteractionForce(transform.localPosition, radius, isOn ? (Vector2)(transform.up * forceStrength) : Vector2.zero,
                index);
        }

        private bool On()
        {
            return index > 1 || (InputHandler.Instance.SprayingS && index == 0) || (InputHandler.Instance.SprayingW && index == 1);
        }

        private void TurnOn()
        {
            // Running tweens are killed first, so the on and off tweens never run at the same
            // time.
            spriteRenderer.DOKill();
            spriteRenderer.transform.DOKill();
            // Darkens each channel by 0.1 and restores the alpha that the subtraction lowered to
            // 0.9: index 0 gives (0.9, 0.8, 0.8, 1).
            var c = GetColor() - Color.white * 0.1f;
            c.a = 1;
            spriteRenderer.DOColor(c, 0.3f);
            spriteRenderer.transform.DOLocalMoveY(_initialY - 0.3f, 1f).SetEase(Ease.OutBack);
        }

        private void TurnOff()
        {
            spriteRenderer.DOKill();
            spriteRenderer.transform.DOKill();
            spriteRenderer.DOColor(GetColor(), 0.3f);
            spriteRenderer.transform.DOLocalMoveY(_initialY, 0.3f).SetEase(Ease.OutBack);
        }

        private void OnDestroy()
        {
            spriteRenderer.DOKill();
            spriteRenderer.transform.DOKill();
        }

        private Color GetColor()
        {
            switch (index)
            {
                case 0:
                    return new Color(1, 0.9f, 0.9f);
                case 1:
                    return new Color(0.9f, 1, 0.9f);
                default:
                    return Color.white;
            }
        }
    }
}

/*
 * Exposes a pet's required radius and its sprite as an icon. On Awake it caches the fluid of the
 * first Level found in the scene.
 */
using UnityEngine;

namespace Bubble.Level.Components
{
    public class Pet : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer spriteRenderer;
        [SerializeField] private float needRadius = .3f;
        public float NeedRadius => needRadius;
        private FluidSimulation _currentLevelFluid;
        public Sprite Icon => spriteRenderer.sprite;
        private void Awake()
        {
            _currentLevelFluid = FindAnyObjectByType<Level>().Fluid;
        }
        
    }
}

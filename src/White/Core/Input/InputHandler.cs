/*
 * Wraps the generated input actions. Button presses are forwarded as C# events, and each spray
 * action sets its flag while held, from performed until canceled. The last instance to wake
 * becomes Instance.
 */
using System;
using UnityEngine;

namespace White.Core.Input
{
    public class InputHandler : MonoBehaviour
    {
        public static InputHandler Instance
        {
            get;
            private set;
        }

        public bool SprayingW
        {
            get;
            private set;
        }

        public bool SprayingS
        {
            get;
            private set;
        }

        public event Action OnLeft;
        public event Action OnRight;
        public event Action OnSubmit;
        public event Action OnBack;
        public event Action OnRestart;

        private PlayerInputAction _input;

        private void Awake()
        {
            Instance = this;
            
            _input = new PlayerInputAction();
            _input.Enable();
            _input.Player.Enable();

            _input.Player.Left.started += _ => OnLeft?.Invoke();
            _input.Player.Right.started += _ => OnRight?.Invoke();
            _input.Player.Submit.started += _ => OnSubmit?.Invoke();
            _input.Player.Back.started += _ => OnBack?.Invoke();
            _input.Player.Restart.started += _ => OnRestart?.Invoke();

            // The flags stay true between performed and canceled, so readers poll them every
            // frame, as FsInteractionForce does.
            _input.Player.SprayW.performed += _ => SprayingW = true;
            _input.Player.SprayS.performed += _ => SprayingS = true;

            _input.Player.SprayW.canceled += _ => SprayingW = false;
            _input.Player.SprayS.canceled += _ => SprayingS = false;
        }

        /// <summary>
        /// Reads the move axis fresh on every call instead of caching it.
        /// </summary>
        public float GetMoveValue() => _input.Player.Move.ReadValue<float>();
    }
}

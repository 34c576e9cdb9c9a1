/*
 * Registers a global instance on Awake and locks the cursor when play starts.
 */
using UnityEngine;

namespace White.Core.Input
{
    public class GameManager : MonoBehaviour
    {
        public static GameManager Instance
        {
            get;
            private set;
        }
        
        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            Cursor.lockState = CursorLockMode.Locked;
        }
    }
}

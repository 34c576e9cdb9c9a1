/*
 * On Awake, reparents this object under EntityLocate's transform and keeps its world placement.
 */
using UnityEngine;
using White.Core.Input;

namespace Bubble.Level.Components
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class RemoteDestroy:MonoBehaviour
    {
        private void Awake()
        {
            transform.SetParent(EntityLocate.Instance.transform, true);
        }
    }
}

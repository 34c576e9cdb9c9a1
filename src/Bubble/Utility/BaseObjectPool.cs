/*
 * Wraps Unity's ObjectPool for component pools: a subclass must call Initiate before Get or
 * Release, new items are clones of prefab placed under the pool object, Get activates an item and
 * Release deactivates it, and with collectionCheck on, releasing an item already in the pool
 * throws.
 */
using UnityEngine;
using UnityEngine.Pool;

namespace Bubble.Utility
{
    /// <summary>
    /// 对象池，新对象由预制体生成在自身下
    /// </summary>
    public class BaseObjectPool<T> : MonoBehaviour where T : Component
    {
        [SerializeField] private T prefab;
        private ObjectPool<T> _pool;

        protected void Initiate(bool collectionCheck)
        {
            _pool = new ObjectPool<T>(() => Instantiate(prefab, transform), OnGetPoolItem, OnReleasePoolItem,
                null, collectionCheck);
        }

        public T Get()
        {
            return _pool.Get();
        }

        public void Release(T item)
        {
            _pool.Release(item);
        }

        protected virtual void OnGetPoolItem(T item)
        {
            item.gameObject.SetActive(true);
        }

        protected virtual void OnReleasePoolItem(T item)
        {
            item.gameObject.SetActive(false);
        }
    }
}

// Stand-in for Unity's Addressables: the engine's content catalogue. The host registers assets
// under addresses (Addressables.Register); loads and instantiations complete on the next frame;
// an unknown address fails with an error in the log. Also SpriteAtlas (UnityEngine.U2D).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None = 0, Succeeded = 1, Failed = 2 }

    public struct AsyncOperationHandle<TObject>
    {
        internal sealed class Operation
        {
            public bool IsDone;
            public TObject Result;
            public AsyncOperationStatus Status;
            public object Key;
            public Action<AsyncOperationHandle<TObject>> Completed;
            public readonly TaskCompletionSource<TObject> Source = new TaskCompletionSource<TObject>();
        }

        readonly Operation m_Op;

        internal AsyncOperationHandle(Operation op)
        {
            m_Op = op;
        }

        public bool IsDone => m_Op.IsDone;
        public TObject Result => m_Op.Result;
        public AsyncOperationStatus Status => m_Op.Status;
        public Task<TObject> Task => m_Op.Source.Task;
        internal object Key { get => m_Op.Key; set => m_Op.Key = value; }

        /// <summary>Added after completion, it runs at once.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (m_Op.IsDone) value(this);
                else m_Op.Completed += value;
            }
            remove { m_Op.Completed -= value; }
        }

        internal void Complete(TObject result, bool succeeded)
        {
            m_Op.Result = result;
            m_Op.Status = succeeded ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            m_Op.IsDone = true;
            m_Op.Completed?.Invoke(this);
            m_Op.Source.TrySetResult(result);
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<string, Object> s_Catalogue = new Dictionary<string, Object>();
        static readonly HashSet<GameObject> s_Instances = new HashSet<GameObject>();
        static readonly Dictionary<object, int> s_References = new Dictionary<object, int>();

        /// <summary>Host: registers an asset (a prefab, a SpriteAtlas, a Sprite...) under an address; a prefab leaves the scene.</summary>
        public static void Register(string address, Object asset)
        {
            if (asset is GameObject prefab)
            {
                Engine.MakeAsset(prefab);
            }
            s_Catalogue[address] = asset;
        }

        /// <summary>Host: empties the catalogue.</summary>
        public static void Clear()
        {
            s_Catalogue.Clear();
            s_Instances.Clear();
            s_References.Clear();
        }

        static AsyncOperationHandle<T> Later<T>(Func<(T, bool)> work)
        {
            var handle = new AsyncOperationHandle<T>(new AsyncOperationHandle<T>.Operation());
            Engine.Post(() =>
            {
                var (result, ok) = work();
                handle.Complete(result, ok);
            });
            return handle;
        }

        static bool Find<T>(object key, out T asset) where T : class
        {
            asset = null;
            if (key is string address && s_Catalogue.TryGetValue(address, out var found) && found is T t)
            {
                asset = t;
                return true;
            }
            Debug.LogError("InvalidKeyException: No Location found for Key=" + key + ", Type=" + typeof(T).Name);
            return false;
        }

        /// <summary>Each load holds a reference to its key until its handle is released.</summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) where TObject : class
        {
            var handle = Later(() => Find<TObject>(key, out var asset) ? (asset, true) : (null, false));
            handle.Key = key;
            s_References[key] = References(key) + 1;
            return handle;
        }

        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
            s_References[handle.Key] = References(handle.Key) - 1;
        }

        /// <summary>Host: how many loads of the key are not yet released.</summary>
        public static int References(object key) => s_References.TryGetValue(key, out var count) ? count : 0;

        /// <summary>Instantiates the registered prefab under parent.</summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key, Transform parent = null, bool instantiateInWorldSpace = false, bool trackHandle = true)
        {
            return Later(() =>
            {
                if (!Find<GameObject>(key, out var prefab))
                {
                    return (null, false);
                }
                if (parent == null && !ReferenceEquals(parent, null))
                {
                    return (null, false);
                }
                var go = Object.Instantiate(prefab, parent, instantiateInWorldSpace);
                s_Instances.Add(go);
                return (go, true);
            });
        }

        /// <summary>Destroys an instance this catalogue made; false for any other object.</summary>
        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance == null || !s_Instances.Remove(instance))
            {
                return false;
            }
            Object.Destroy(instance);
            return true;
        }
    }
}

namespace UnityEngine.U2D
{
    /// <summary>A sprite atlas; a blank one (no sprites registered) is the placeholder art and gives a blank sprite of any name.</summary>
    public class SpriteAtlas : Object
    {
        readonly Dictionary<string, Sprite> m_Sprites = new Dictionary<string, Sprite>();

        /// <summary>Host: puts a sprite in the atlas.</summary>
        public void Add(string spriteName, Sprite sprite) => m_Sprites[spriteName] = sprite;

        public Sprite GetSprite(string spriteName)
        {
            if (m_Sprites.TryGetValue(spriteName, out var sprite))
            {
                return sprite;
            }
            if (m_Sprites.Count == 0)
            {
                var blank = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
                blank.name = spriteName;
                return blank;
            }
            return null;
        }
    }
}

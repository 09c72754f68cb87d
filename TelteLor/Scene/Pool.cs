/*
 * Keeps a scene-wide object pool in which each key (a file name, or a source transform's instance
 * ID as text) gets an inactive holder object under the pool. Despawned items are parked under
 * their holder, and the next spawn with that key detaches and resets one instead of instantiating.
 * The static methods forward to the single live instance set in Awake; with no instance, spawning
 * instantiates directly and despawning destroys. The file-name path loads the prefab through
 * AssetManager inside a coroutine and hands back the transform through a SpawnResult that the
 * caller reads after the coroutine finishes. Each instance is named after its key so that _Despawn
 * can find its holder.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TelteLor.Scene
{

    public class Pool : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake and set back to null when any Pool is destroyed; if several Pools wake, the
        /// last one to wake is used.
        /// </summary>
        private static Pool instance;

        /// <summary>
        /// Output for the coroutine spawn: tr_result stays null until the coroutine ends, and
        /// remains null if loading or instantiation failed.
        /// </summary>
        public class SpawnResult
        {
            public Transform tr_result;
        }

        /// <summary>
        /// Maps a key to its holder transform; an item returns to a holder only while its name
        /// still equals that key.
        /// </summary>
        private Dictionary<string, Transform> pool_items = new Dictionary<string, Transform>();

        void Awake()
        {
            instance = this;
        }

        void OnDestroy()
        {
            instance = null;
        }

        // Use this for initialization
        void Start()
        {
            // Deactivating the pool object keeps every holder and parked item beneath it inactive.
            gameObject.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
        }

        public static void RemoveAll()
        {
            if (instance != null)
            {
                // Destroys all holders along with their parked items; instances currently spawned
                // are not children of the pool, so they survive, but they are destroyed later on
                // despawn because their key is gone.
                Util.DestroyAllChildren(instance.gameObject);
                instance.pool_items.Clear();
            }
        }

        IEnumerator _CreateNew(string filename, AssetType asset_type, SpawnResult sr)
        {
            sr.tr_result = null;
            AssetLoadResult ar = new AssetLoadResult();
            yield return AssetManager.Load(filename, typeof(GameObject), asset_type, ar);
            if (ar.obj_result == null)
            {
                Debug.LogError("can't load : " + filename);
                yield break;
            }

            GameObject original = (GameObject)ar.obj_result;

            GameObject new_o = (GameObject)GameObject.Instantiate(original);
            if (new_o == null)
            {
                yield break;
            }

            new_o.SetActive(true);
            // Naming the instance after the file name is what lets _Despawn map it back to this
            // key's holder.
            new_o.name = filename;

            sr.tr_result = new_o.transform;
        }

        Transform _CreateNew(Transform item_source)
        {
            GameObject new_o = (GameObject)GameObject.Instantiate(item_source.gameObject);
            if (new_o == null)
            {
                return null;
            }

            new_o.SetActive(true);
            // The instance ID text matches the key that _Spawn(Transform) uses, so despawn finds
            // the right holder.
            new_o.name = item_source.GetInstanceID().ToString();

            return new_o.transform;
        }

        Transform _Reuse(Transform child, Transform root_item)
        {
            // The item kept its own active flag from creation, so detaching it from the inactive
            // holder makes it active in the scene again.
            child.parent = null;

            {
                // Includes inactive children; auto-playing animations restart from the beginning
                // and the others are halted, so a reused item does not resume where it was parked.
                Animation[] anims = child.gameObject.GetComponentsInChildren<Animation>(true);
                foreach (Animation anim in anims)
                {
                    if (anim.playAutomatically)
                    {
                        anim.Rewind();
                    }
                    else
                    {
                        anim.Stop();
                    }
                }
            }

            // Re-sends Awake and Start to every script on the item and its children so they can
            // reinitialise as on a fresh instance; those methods must tolerate running more than
            // once.
            child.gameObject.BroadcastMessage("Awake", null, SendMessageOptions.DontRequireReceiver);
            child.gameObject.BroadcastMessage("Start", null, SendMessageOptions.DontRequireReceiver);

            // The holder stored the first instance's local transform, so every reused item starts
            // from that same pose; with no parent, local values are world values.
            child.localPosition = root_item.localPosition;
            child.localRotation = root_item.localRotation;
            child.localScale = root_item.localScale;

            return child;
        }

        IEnumerator _Spawn(string filename, AssetType asset_type, SpawnResult sr)
        {
            Transform item_root = PrepareItemRoot(filename);
            if (item_root == null)
            {
                yield break;
            }

            // The loop only takes the first parked child and returns on its first pass.
            if (item_root.childCount > 0)
            {
                foreach (Transform child in item_root)
                {
                    sr.tr_result = _Reuse(child, item_root);
                    yield break;
                }
            }


            // The new instance is not parented to the holder; it joins the pool only when
            // despawned.
            yield return AssetManager.GetInstance().StartCoroutine(_CreateNew(filename, asset_type, sr));
            if (sr.tr_result == null)
            {
                yield break;
            }

            // Records the fresh instance's pose on the inactive holder so that _Reuse can copy it
            // onto later reused items.
            item_root.localPosition = sr.tr_result.localPosition;
            item_root.localScale = sr.tr_result.localScale;
            item_root.localRotation = sr.tr_result.localRotation;


        }

        Transform _Spawn(Transform item_source)
        {
            int hash_code = item_source.GetInstanceID();
            Transform item_root = PrepareItemRoot(hash_code.ToString());
            if (item_root == null)
            {
                return null;
            }

            if (item_root.childCount > 0)
            {
                foreach (Transform child in item_root)
                {
                    return _Reuse(child, item_root);
                }
            }

            Transform created = _CreateNew(item_source);
            if (created == null)
            {
                return null;
            }


            item_root.localPosition = created.localPosition;
            item_root.localScale = created.localScale;
            item_root.localRotation = created.localRotation;

            return created;
        }

        void _Despawn(Transform item)
        {
            // Items whose name is not a key (not from this pool, renamed, or cleared by RemoveAll)
            // are destroyed instead of pooled.
            if (!pool_items.ContainsKey(item.name))
            {
                GameObject.Destroy(item.gameObject);
                return;
            }

            Transform parent = pool_items[item.name];

            // Parenting under the inactive holder hides the item and makes it the next one
            // available for reuse.
            item.parent = parent;
        }

        void _Precache(Transform source_item, int count)
        {
            // All items are spawned before any is despawned, because despawning inside the loop
            // would let each spawn reuse the same item; for example, count 3 creates three
            // instances and then parks all three.
            List<Transform> created_list = new List<Transform>();

            for (int i = 0; i < count; i++)
            {
                Transform child = _Spawn(source_item);

                created_list.Add(child);
            }

            foreach (Transform child in created_list)
            {
                if (child == null)
                    continue;

                _Despawn(child);
            }
        }

        /// <summary>
        /// The holder is created before any instance exists, so a failed load leaves an empty
        /// holder behind.
        /// </summary>
        Transform PrepareItemRoot(string filename)
        {
            if (pool_items.ContainsKey(filename))
            {
                return pool_items[filename];
            }

            GameObject go = new GameObject();
            go.SetActive(false);
            go.name = "pool_" + filename;

            go.transform.parent = this.transform;

            pool_items.Add(filename, go.transform);

            return go.transform;
        }


        public static void Precache(Transform source_item, int count)
        {
            if (instance != null)
            {
                instance._Precache(source_item, count);
            }
        }

        public static Coroutine Spawn(string filename, AssetType asset_type, SpawnResult sr)
        {
            // Cleared before the instance check so the caller sees null even when no pool exists;
            // the Coroutine returned is then null as well.
            sr.tr_result = null;

            if (instance == null)
            {
                return null;
            }

            return AssetManager.GetInstance().StartCoroutine(instance._Spawn(filename, asset_type, sr));
        }

        public static Transform Spawn(Transform source_item)
        {
            if (instance == null)
            {
                GameObject go = (GameObject)GameObject.Instantiate(source_item.gameObject);
                return go.transform;
            }

            return instance._Spawn(source_item);
        }

        public static void Despawn(Transform item)
        {
            if (instance == null)
            {
                // Destroy cannot be used outside play mode, so edit-mode calls destroy
                // immediately.
                if (!Application.isPlaying)
                {
                    GameObject.DestroyImmediate(item.gameObject);
                }
                else
                {
                    GameObject.Destroy(item.gameObject);
                }
                return;
            }

            // Only scripts on the item's own GameObject receive this, not those on its children,
            // before it is parked.
            item.SendMessage("OnPool_Despawn", null, SendMessageOptions.DontRequireReceiver);

            instance._Despawn(item);
        }

    }

}

/*
 * Builds and animates one board of stage buttons. Setup or SetupNoSpline fills a per-point array
 * of stage items from a floor's map records, with SetItem reusing or replacing each slot's object
 * and MakeItem creating it; slots with no map are hidden. Setup also builds, once, a spline
 * through the same points. Start_Slide and the Snap methods set a current and a target local
 * position, and Update eases the board toward the target, optionally deactivating it on arrival.
 */
using TelteLor.Scene;
using TelteLor.UI;
using static GarriNex.SandBox.RefMap;
using UnityEngine;

namespace GarriNex.MainUI
{
    public class UI_Stage_Board : AlphaFader
    {
        /// <summary>
        /// Local positions of the stage slots; their count fixes the size of items, and the spline
        /// uses them as its points.
        /// </summary>
        public Vector3[] points;
        public float width;

        private UI_Stage_Normal_ItemBase[] items;
        private RefMap_Floor floor;
        private Spline spline_path;
        /// <summary>
        /// Cached transform used by Update; set only in Start_Slide, which is also the only method
        /// that can leave target_pos different from cur_pos.
        /// </summary>
        private Transform tr;
        private Vector3 cur_pos;
        private Vector3 target_pos;
        private float speed;
        /// <summary>
        /// When true, Update deactivates the board on reaching target_pos; every Snap method clears
        /// it.
        /// </summary>
        private bool hide_at_end;

        private void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                gameObject.SetActive(false);
            }
        }

        public RefMap_Floor GetFloor()
        {
            return floor;
        }

        public UI_Stage_Normal_ItemBase[] GetItems()
        {
            return items;
        }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.blue;

            Transform t = transform;
            float marker_size = 0.09f;
            Vector3 size = new Vector3(marker_size, marker_size, 0.001f);
            foreach (Vector3 p in points)
            {
                Gizmos.DrawWireCube(t.TransformPoint(p), size);
            }

            // The yellow lines mark x = -width and x = width, where the parameterless SnapToPrev
            // and SnapToNext place the board.
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(t.TransformPoint(new Vector3(-width, -10, 0)), t.TransformPoint(new Vector3(-width, 10, 0)));
            Gizmos.DrawLine(t.TransformPoint(new Vector3(width, -10, 0)), t.TransformPoint(new Vector3(width, 10, 0)));
        }

        /// <summary>
        /// Picks the prefab by record kind (dungeon boss, other boss, or normal), clones it,
        /// parents it at points[index] and stores its item component in items[index].
        /// </summary>
        private UI_Stage_Normal_ItemBase MakeItem(int index, RefMap_Record ref_map)
        {
            GameObject item = null;
            if (ref_map._IsBoss())
            {
                if (ref_map.map_type == (int)ConstParam.EscenMapType.DUNGEON_BOSS)
                {
                    item = Instantiate(UI_Stage_Normal.instance.item_source_dungeon_boss.gameObject) as GameObject;
                }
                else
                {
                    item = Instantiate(UI_Stage_Normal.instance.item_source_boss.gameObject) as GameObject;
                }
            }
            else
            {
                item = Instantiate(UI_Stage_Normal.instance.item_source_normal.gameObject) as GameObject;
            }
            item.SetActive(true);
            ChildAttachData.AttachToParent(transform, item.transform);
            item.transform.localPosition = points[index];

            UI_Stage_Normal_ItemBase control = item.GetComponent<UI_Stage_Normal_ItemBase>();
            items[index] = control;

            return control;
        }

        public void SetItem(int index, RefMap_Record ref_map, int dp_index)
        {
            // An existing item is kept only if its concrete type suits the record; otherwise it is
            // destroyed and the slot cleared so MakeItem builds a new one below.
            if (items[index] != null)
            {
                if (ref_map._IsBoss())
                {
                    if (ref_map.map_type == (int)ConstParam.EscenMapType.DUNGEON_BOSS && items[index].GetType() != typeof(UI_Stage_Normal_Item_Dungeon_Boss))
                    {
                        GameObject.Destroy(items[index].gameObject);
                        items[index] = null;
                    }
                    else if (items[index].GetType() != typeof(UI_Stage_Normal_Item_Boss))
                    {
                        GameObject.Destroy(items[index].gameObject);
                        items[index] = null;
                    }
                }
                else if (!ref_map._IsBoss() && (items[index].GetType() == typeof(UI_Stage_Normal_Item_Boss) || items[index].GetType() == typeof(UI_Stage_Normal_Item_Dungeon_Boss)))
                {
                    GameObject.Destroy(items[index].gameObject);
                    items[index] = null;
                }
            }

            UI_Stage_Normal_ItemBase item = null;
            if (items[index] == null)
            {
                item = MakeItem(index, ref_map);
            }
            else
            {
                item = items[index];
            }

            // Setup runs on new and reused items alike, so reuse relies on it fully refreshing the
            // item.
            item.Setup(ref_map, dp_index);
        }

        public void HideItem(int index)
        {
            // Hidden items stay in items, so a later SetItem can reuse them.
            if (items[index] != null)
            {
                items[index].gameObject.SetActive(false);
            }
        }

        private void MakeSplinePath()
        {
            GameObject obj = Instantiate(UI_Stage_Normal.instance.spline_source.gameObject) as GameObject;
            obj.gameObject.SetActive(true);
            obj.transform.parent = transform;
            obj.transform.localScale = Vector3.one;
            obj.transform.localRotation = Quaternion.identity;
            obj.transform.localPosition = Vector3.zero;

            Spline spline = obj.GetComponent<Spline>();
            spline.points = points;
            spline.MarkUpdateMesh();

            spline_path = spline;
        }

        public UI_Stage_Normal_ItemBase[] Setup(RefMap_Season s, RefMap_Floor f)
        {
            floor = f;

            // Allocated once; later calls refill the same array.
            if (items == null)
            {
                items = new UI_Stage_Normal_ItemBase[points.Length];
            }

            if (spline_path == null)
            {
                MakeSplinePath();
            }

            // Slot i shows floor.maps[i]; slots past the map count are hidden and maps past
            // points.Length are ignored. The display index adds stage_index_offset, so offset 10
            // gives slot 2 the index 12.
            for (int i = 0; i < points.Length; ++i)
            {
                if (i < floor.maps.Length)
                {
                    SetItem(i, floor.maps[i], i + floor.stage_index_offset);
                }
                else
                {
                    HideItem(i);
                }
            }

            return items;
        }

        public UI_Stage_Normal_ItemBase[] SetupNoSpline(RefMap_Season s, RefMap_Floor f)
        {
            floor = f;

            if (items == null)
            {
                items = new UI_Stage_Normal_ItemBase[points.Length];
            }

            // Each map goes to slot stage - 1, not slot i, so stages must lie from 1 to
            // points.Length. With three points and maps for stages 3 and 1, i = 0 and 1 fill slots
            // 2 and 0, and i = 2 is not hidden because HasStageAt(2) finds stage 3.
            for (int i = 0; i < points.Length; ++i)
            {
                if (i < floor.maps.Length)
                {
                    SetItem(floor.maps[i].stage - 1, floor.maps[i], floor.maps[i].stage - 1);
                }
                else if (!HasStageAt(i))
                {
                    HideItem(i);
                }
            }

            return items;
        }

        private bool HasStageAt(int index)
        {
            foreach (var m in floor.maps)
            {
                if (m.stage - 1 == index)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Linear search by map reference id over non-empty slots; hidden items can still match.
        /// Returns null when none does.
        /// </summary>
        public UI_Stage_Normal_ItemBase FindStageItem(int ref_id)
        {
            foreach (var item in items)
            {
                if (item != null && item.ref_map.ref_id == ref_id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Jumps to cp at once; Update then moves toward tp at rate s, and he asks for deactivation
        /// on arrival.
        /// </summary>
        public void Start_Slide(Vector3 cp, Vector3 tp, float s, bool he)
        {
            cur_pos = cp;
            target_pos = tp;
            tr = transform;
            speed = s;
            hide_at_end = he;
            tr.localPosition = cur_pos;
        }

        public void SnapToInit()
        {
            transform.localPosition = Vector3.zero;
            cur_pos = target_pos = Vector3.zero;
            hide_at_end = false;
        }

        public void SnapToPrev()
        {
            SnapToPrev(width);
        }

        public void SnapToNext()
        {
            SnapToNext(width);
        }

        public void SnapToPrev(float width)
        {
            cur_pos = target_pos = new Vector3(-width, 0, 0);
            transform.localPosition = cur_pos;
            hide_at_end = false;
        }

        public void SnapToNext(float width)
        {
            cur_pos = target_pos = new Vector3(width, 0, 0);
            transform.localPosition = cur_pos;
            hide_at_end = false;
        }

        public override void Update()
        {
            base.Update();

            if (target_pos != cur_pos)
            {
                // The step scales with the remaining distance, so the slide eases out: distance
                // 10, speed 5 and a 0.02 s frame give a step of 1. The 0.01 floor stops the last
                // stretch from shrinking forever, and MoveTowards does not overshoot, so cur_pos
                // lands exactly on target_pos and the equality test below succeeds.
                float delta = (target_pos - cur_pos).magnitude * speed * Time.deltaTime;
                if (delta < 0.01f) delta = 0.01f;
                cur_pos = Vector3.MoveTowards(cur_pos, target_pos, delta);
                tr.localPosition = cur_pos;

                if (cur_pos == target_pos)
                {
                    if (hide_at_end)
                        gameObject.SetActive(false);
                }
            }
        }
    }
}

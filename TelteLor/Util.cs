/*
 * Static helpers over UnityEngine.Random and Mathf: random whole and fractional numbers, a random
 * array pick, a swap, a per-channel color step, removal of a GameObject's children and a shuffled
 * index list, which ShuffleArray builds with Swap in a Fisher–Yates pass.
 */
using UnityEngine;

namespace TelteLor
{
    public static class Util
    {
        // max is inclusive: IntRandom(0, 2) gives 0, 1 or 2.
        public static int IntRandom(int min, int max)
        {
            return UnityEngine.Random.Range(min, max + 1);
        }

        public static float FloatRandom(float min, float max)
        {
            return UnityEngine.Random.Range(min, max);
        }

        public static T RandomSelect<T>(T[] list)
        {
            // An empty array gets index 0 from Range(0, 0) and so throws IndexOutOfRangeException.
            return list[UnityEngine.Random.Range(0, list.Length)];
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            T t = a;
            a = b;
            b = t;
        }

        public static Color MoveTowards(Color cur, Color target, float max_delta)
        {
            // Each channel moves on its own by at most max_delta, so (0, 0, 0, 1) toward (1, 0.5,
            // 0, 1) with 0.25 gives (0.25, 0.25, 0, 1).
            return new Color(Mathf.MoveTowards(cur.r, target.r, max_delta),
                             Mathf.MoveTowards(cur.g, target.g, max_delta),
                             Mathf.MoveTowards(cur.b, target.b, max_delta),
                             Mathf.MoveTowards(cur.a, target.a, max_delta));
        }

        public static void DestroyAllChildren(GameObject o)
        {
            Transform tr = o.transform;
            for (int i = tr.childCount - 1; i >= 0; i--)
            {
                // Destroy acts at the end of the frame, so the children still count in childCount
                // until then.
                GameObject.Destroy(tr.GetChild(i).gameObject);
            }
        }

        // A random order of 0..n-1.
        public static int[] ShuffleArray(int n)
        {
            int[] ret = new int[n];
            for (int i = 0; i < n; i++)
            {
                ret[i] = i;
            }
            for (int i = n - 1; i > 0; i--)
            {
                // The int Range excludes its max, hence i + 1 so that j may equal i. For n of 0 or
                // 1 the loop does not run.
                int j = UnityEngine.Random.Range(0, i + 1);
                Swap(ref ret[i], ref ret[j]);
            }
            return ret;
        }
    }
}

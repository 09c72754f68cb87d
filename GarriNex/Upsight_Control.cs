/*
 * Keeps a single component in instance: PrepareSingleton builds a new GameObject holding it, and
 * Awake marks that object to survive scene loads.
 */
using UnityEngine;

namespace GarriNex
{
    public class Upsight_Control : MonoBehaviour
    {
        public static Upsight_Control instance;

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        public static void PrepareSingleton()
        {
            GameObject go = new GameObject();
            instance = go.AddComponent<Upsight_Control>();
        }

        public static void WriteEvent_Business(string item_code, int product_ref_id)
        {
        }
    }
}

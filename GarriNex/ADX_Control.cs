/*
 * Reports app activity through AdXTracking. Awake keeps the object alive across scene loads, then
 * reports an app open and a "Launch" event. WriteEvent_Business reports a "Sale" event whose price
 * comes from RefPurchaseInfo.
 */
using UnityEngine;
using GarriNex.SandBox;

namespace GarriNex
{
    public class ADX_Control : MonoBehaviour
    {
        public static ADX_Control instance;

        void Awake()
        {
		    DontDestroyOnLoad(gameObject);

            AdXTracking.reportAppOpen(APPKEY, CLIENTID, APPLIEITUNESID);

            AdXTracking.SendAdXEvent(APPKEY, CLIENTID, "Launch", string.Empty, string.Empty);
        }

        private static string APPKEY = "YOUR_ADX_APP_KEY";
        private static string CLIENTID = "YOUR_ADX_CLIENT_ID";
        private static string APPLIEITUNESID = "YOUR_ITUNES_APP_ID";

        /// <summary>
        /// Unity runs Awake inside AddComponent, so the open and Launch reports go out during this
        /// call. This is the only place instance is set.
        /// </summary>
        public static void PrepareSingleton()
        {
            GameObject go = new GameObject();
            instance = go.AddComponent<ADX_Control>();
        }
        void Start()
        {
        }

        void Update()
        {
        }

        /// <summary>
        /// Does nothing until PrepareSingleton has set instance. The price is written with two
        /// decimals, so 4.5 is sent as "4.50".
        /// </summary>
        public static void WriteEvent_Business(string item_code, int product_ref_id)
        {
            if (instance == null)
                return;

            AdXTracking.SendAdXEvent(APPKEY, CLIENTID, "Sale", RefPurchaseInfo.GetInstance().GetPrice(product_ref_id).ToString("F2"), "USD");
        }
    }
}

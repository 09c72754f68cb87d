/*
 * Runs a chat load test from buttons drawn by OnGUI. Start launches a coroutine that spawns
 * ChatTest_Client children at 0.1-second intervals, each connecting to server_ip with its own
 * index. Stop halts that coroutine, clears the list and destroys all children. While running,
 * OnGUI lists each client's index, status and connection state in a scroll view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.ChatTest;

namespace GarriNex.ChatTest
{
    public class ChatTestControl : MonoBehaviour
    {
        public string server_ip = "203.0.113.10:8541";
        public int bot_start_index = 0;
        public int bot_count = 1;

        /// <summary>
        /// Chooses which button OnGUI draws and whether the client list is shown.
        /// </summary>
        private bool started = false;
        private Coroutine co_test = null;

        private Vector2 sc_pos = Vector2.zero;

        private List<ChatTest_Client> list_client = new List<ChatTest_Client>();

        // Use this for initialization
        void Start()
        {
            
        }
        
        // Update is called once per frame
        void Update()
        {

        }

        void OnGUI()
        {
            if (!started)
            {
                if (GUILayout.Button("Start", GUILayout.Width(200f), GUILayout.Height(50f)))
                {
                    started = true;
                    co_test = StartCoroutine(_Test());
                }
            }
            else
            {
                if (GUILayout.Button("Stop", GUILayout.Width(200f), GUILayout.Height(50f)))
                {
                    // The coroutine is stopped before the children are destroyed, so no new client
                    // is spawned after cleanup.
                    started = false;
                    if (co_test != null)
                        StopCoroutine(co_test);
                    co_test = null;
                    list_client.Clear();
                    TelteLor.Util.DestroyAllChildren(gameObject);
                }

                GUILayout.BeginVertical();
                // The scroll position is kept in a field so that it survives across OnGUI calls.
                sc_pos = GUILayout.BeginScrollView(sc_pos, GUILayout.Width(800f), GUILayout.Height(500f));
                foreach (ChatTest_Client client in list_client)
                {
                    string label = client.index + " : " + client.status + ":" + client.IsConnected();
                    GUILayout.Label(label, GUILayout.Width(700f));
                }
                GUILayout.EndScrollView();
                GUILayout.EndVertical();
            }
        }

        private IEnumerator _Test()
        {
            // Clears any clients left over from an earlier run before spawning new ones.
            list_client.Clear();
            TelteLor.Util.DestroyAllChildren(gameObject);

            for (int i = bot_start_index; i <= bot_start_index + bot_count; ++i)
            {
                ChatTest_Client ct = ChatTest_Client.Spawn(transform, server_ip, i);
                list_client.Add(ct);
                // Spawns are spread out, one every 0.1 seconds.
                yield return new WaitForSeconds(0.1f);
            }
        }
    }
}

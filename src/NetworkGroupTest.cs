/*
 * On the server only, each frame puts this object's network view into a fixed group, sends one
 * buffered RPC to the other peers once, and sends a timestamped RPC each time TestRPC is set; both
 * RPC handlers only log what they receive.
 */
using UnityEngine;
using Rewired;

    public class NetworkGroupTest : HurtMonoBehavior
    {
        public int Group;
        public bool TestRPC;
        private bool HasBuffered;
        // Use this for initialization
        public void Start()
        {
            Group = 1231;
        }

        // Update is called once per frame
        public void Update()
        {
            // Clients stop here, so the group assignment and both RPCs only come from the server;
            // SetObjectGroup is repeated every frame.
            if (!uLink.Network.isServer)  return;
            Singleton<HNetworkManager>.Instance.SetObjectGroup(networkView, Group);
            if (!HasBuffered)
            {
                RPC("TestBuffered", uLink.RPCMode.OthersBuffered, "Buffering stuff");
                HasBuffered = true;
            }

            if (TestRPC)
            {
                RPC("Test", uLink.RPCMode.Others, Time.time);
                // Clearing the flag makes each setting of TestRPC send exactly one message.
                TestRPC = false;
            }
        }

        [uLink.RPC]
        public void Test(float time)
        {
            Debug.Log("Tested " + time);
        }

        [uLink.RPC]
        public void TestBuffered(string value)
        {
            Debug.Log("Tested Buffered " + value + " " + Time.time);
        }
    }

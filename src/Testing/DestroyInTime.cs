/*
 * Waits a random number of seconds between Time.x and Time.y, then network-destroys the GameObject
 * passed in. The argument must be exactly one GameObject, or the command logs a message and stops.
 */
using System.Collections;
using UnityEngine;

namespace Testing
{
    public class DestroyInTime : Test.ITestCommand
    {
        public Vector2 Time = new Vector2(120, 160);

        public IEnumerator Execute(Test context, params object[] args)
        {
            if (args.IsNullOrEmpty() || args.Length != 1 || !(args[0] is GameObject))
            {
                context.Log("DestroyInTime requires a context of 1 GameObject");
                yield break;
            }

            var go = args[0] as GameObject;

            var nv = go.HNetworkView();

            yield return new WaitForSeconds(Random.Range(Time.x, Time.y));

            context.Log("Destroyed " + nv.gameObject);

            Singleton<HNetworkManager>.Instance.NetDestroy(nv);
        }
    }
}

/*
 * Fills the Inventory on the single GameObject argument with its defaults. If OnFinish is set, it
 * then starts that command on the test's executer with the same object, which lets commands be
 * chained.
 */
using System.Collections;
using UnityEngine;

namespace Testing
{
    public class FillStorageWithDefaults : Test.ITestCommand
    {
        public Test.ITestCommand OnFinish;

        public IEnumerator Execute(Test context, params object[] args)
        {
            if (args.IsNullOrEmpty() || args.Length != 1 || !(args[0] is GameObject))
            {
                context.Log("FillStorageWithDefaults requires a context of 1 GameObject");
                yield break;
            }

            var go = args[0] as GameObject;

            var storage = go.GetComponent<Inventory>();

            if (storage == null)
            {
                context.Log("Gameobject had no storage!");
                yield break;
            }

            storage.FillWithDefaults();

            // OnFinish runs as its own coroutine, so this command ends without waiting for it.
            if (OnFinish != null)
                context.LiveObject.StartCoroutine(OnFinish.Execute(context, go));
        }
    }
}

/*
 * Powers on the machine found through the IMachine interface on the single GameObject argument,
 * logging and stopping if the argument or the machine is missing. If OnFinish is set, it then
 * starts that command with the same object on the test's executer.
 */
using System.Collections;
using UnityEngine;

namespace Testing
{
    public class TurnMachineOn : Test.ITestCommand
    {
        public Test.ITestCommand OnFinish;

        public IEnumerator Execute(Test context, params object[] args)
        {
            if (args.IsNullOrEmpty() || args.Length != 1 || !(args[0] is GameObject))
            {
                context.Log("TurnMachineOn requires a context of 1 GameObject");
                yield break;
            }

            var go = args[0] as GameObject;

            var machine = go.GetComponentByInterface<IMachine>();

            if (machine == null)
            {
                context.Log("Gameobject had no machine!");
                yield break;
            }

            machine.Powered = true;

            if(OnFinish != null)
                context.LiveObject.StartCoroutine(OnFinish.Execute(context, go));
        }
    }
}

/*
 * Starts every command of a test at once as separate coroutines, passing no arguments.
 */
using UnityEngine;

namespace Testing
{
    public class TestExecuter : MonoBehaviour
    {
        public void Execute(Test test)
        {
            for (int i = 0; i < test.Commands.Count; i++)
            {
                StartCoroutine(test.Commands[i].Execute(test));
            }
        }
    }
}

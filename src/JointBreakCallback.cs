/*
 * Forwards Unity's joint-break message to the OnBreak delegate when one is set, ignoring the break
 * force.
 */
using System;

using UnityEngine;

using Object = UnityEngine.Object;

public class JointBreakCallback : MonoBehaviour
{
    public Action OnBreak;

    private void OnJointBreak( float force )
    {
        if ( OnBreak != null )
        {
            OnBreak();
        }
    }
}

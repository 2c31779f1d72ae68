/*
 * Assigns a new value through a reference only when it differs from the current one, and returns
 * true exactly when the value changed.
 */
using System;
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    [SDKScript(Full = true)]
    internal static class SetPropertyUtility
    {
        public static bool SetColor(ref Color currentValue, Color newValue)
        {
            // Each colour channel is compared exactly, with no tolerance.
            if ((double) currentValue.r == (double) newValue.r && ((double) currentValue.g == (double) newValue.g && (double) currentValue.b == (double) newValue.b) && (double) currentValue.a == (double) newValue.a)
                return false;
            currentValue = newValue;
            return true;
        }

        public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
        {
            if (currentValue.Equals(newValue))
                return false;
            currentValue = newValue;
            return true;
        }

        public static bool SetClass<T>(ref T currentValue, T newValue) where T : class
        {
            // Two nulls count as equal. A null current value with a non-null new one counts as a
            // change.
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
                return false;
            currentValue = newValue;
            return true;
        }
    }
}

/*
 * Wraps System.Random with float, double and range helpers. The parameterless constructor seeds
 * from a fresh Guid's hash, and Global is one shared instance.
 */
using System;
using UnityEngine;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace Hurtworld
{
    [SDKScript(true)]
    public class HurtRandom
    {
        private readonly System.Random _random;

        public HurtRandom()
        {
            _random = new System.Random(Guid.NewGuid().GetHashCode());
        }

        public HurtRandom(int seed)
        {
            _random = new System.Random(seed);
        }

        public float Float()
        {
            return (float)_random.NextDouble();
        }

        public double Double()
        {
            return _random.NextDouble();
        }

        /// <summary>Generates a random float in the range [0f - max].</summary>
        public float NextF(float max)
        {
            return (float)(_random.NextDouble()*max);
        }

        /// <summary>
        /// Both ends are included because Next excludes its upper bound: Range(1, 6) calls Next(1,
        /// 7) and yields 1 to 6.
        /// </summary>
        public int Range(int from, int to)
        {
            return _random.Next(from, to + 1);
        }

        /// <summary>
        /// Scales a draw in [0, 1) into the span, so Range(2f, 4f) with a draw of 0.5 gives 3.
        /// </summary>
        public float Range(float from, float to)
        {
            return (float)(from + (to - from) * _random.NextDouble());
        }

        public static HurtRandom Global = new HurtRandom();
    }
}

/*
 * Orders stat bars by ascending Priority, breaking ties by the ascending FluidEffectKeyId of their
 * type.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using ParadoxNotion.Serialization;
using UnityEngine;



[SDKScript(NoMethods = false)]
public class StatBarComparer : IComparer<StatBar>
{
    public int Compare(StatBar x, StatBar y)
    {
        if (x.Priority < y.Priority)
            return -1;

        if (x.Priority > y.Priority)
            return 1;

        // With equal priorities and key ids 3 and 5, the id-3 bar sorts first.
        if (x.Type.FluidEffectKeyId > y.Type.FluidEffectKeyId)
            return 1;

        if (x.Type.FluidEffectKeyId < y.Type.FluidEffectKeyId)
            return -1;

        // Bars with equal priority and key compare as equal.
        return 0;

    }
}

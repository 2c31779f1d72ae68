/*
 * Serializable level-banded weighted picker whose values are ERarity entries.
 */
using System;
using ParadoxNotion;

[Serializable]
public class RarityPicker : ObjectPicker<ERarity>
{
}

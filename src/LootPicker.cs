/*
 * Serializable level-banded weighted picker whose entries are LootTree values.
 */
using System;
using ParadoxNotion;

[Serializable]
public class LootPicker : ObjectPicker<LootTree>
{
}

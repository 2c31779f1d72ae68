/*
 * Serializable level-banded weighted picker over Mesh assets; it adds nothing to its base.
 */
using System;
using UnityEngine;

[Serializable]
public class MeshPicker : UnityObjectPicker<Mesh>
{
}

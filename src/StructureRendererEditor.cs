/*
 * Empty component implementing IStructureRenderer, with no members of its own.
 */
using UnityEngine;

public class StructureRendererEditor : HurtMonoBehavior, IStructureRenderer
{
}

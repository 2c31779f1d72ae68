/*
 * A ScriptableObject asset holding a list of textures, which is empty by default.
 */
using System.Collections.Generic;
using UnityEngine;

[SDKScript(true)]
[HurtDBPublish]
public class PaintMaskCollection : ScriptableObject
{
    public List<Texture2D> Textures = new List<Texture2D>();
}

/*
 * Serializable holder for a list of vertex indices.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Triangles
{
    public List<int> VertIndex;
}

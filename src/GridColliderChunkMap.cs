/*
 * Names a dictionary type from GridPos3 keys to lists of OriginalColliderChunk values.
 */
using System.Collections.Generic;

public class GridColliderChunkMap : Dictionary<GridPos3, List<OriginalColliderChunk>>
{
}

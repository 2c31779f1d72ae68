/*
 * Ambient effect contract driven only by a float level.
 */
using UnityEngine;

public interface IAmbientEffect
{
    void SetLevel( float level );
}

/*
 * Wraps System.Random seeded from a new GUID's hash. Next and NextF scale a [0, 1) double by max,
 * and Range excludes max.
 */
using System;

[SDKScript(Full = true)]
public class RandGenerator
{
	readonly Random _random;

	public RandGenerator()
	{
		_random = new Random( Guid.NewGuid().GetHashCode() );
	}

	public double Next( double max )
	{
		var next = _random.NextDouble() * max;
		return next;
	}

	public float NextF( float max )
	{
		var next = _random.NextDouble() * max;
		return (float)next;
	}

	public int Range( int min, int max )
	{
		return _random.Next( min, max );
	}
}

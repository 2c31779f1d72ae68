using System.Collections.Generic;
using UnityEngine;

[SDKScriptAttribute( Full = true )]
public static class SpawnUtilities {

	/// <summary>
	/// The eight neighbours of a grid cell plus the cell itself, at indices 0–8, with the centre
	/// last.
	/// </summary>
	private static readonly Vector3[] OffsetCache = {
														new Vector3( 1, 0, 1 ),
														new Vector3( 0, 0, 1 ),
														new Vector3( -1, 0, 1 ),
														new Vector3( -1, 0, 0 ),
														new Vector3( -1, 0, -1 ),
														new Vector3( 0, 0, -1 ),
														new Vector3( 1, 0, -1 ),
														new Vector3( 1, 0, 0 ),
														new Vector3( 0, 0, 0 )
													};

	private const int CrawlOrderCacheSize = 200;

	/// <summary>
	/// 200 shuffled orderings of the offset indices, built once and shared.
	/// </summary>
	private static List<int[]> _randomCrawlOrders = new List<int[]>();

	private static bool _isInitialised = false;

	/// <summary>
	/// Runs once per process; after the first call it returns immediately.
	/// </summary>
	private static void TryInitialise() {
		if ( _isInitialised ) {
			return;
		}
		_isInitialised = true;

		var hash = new HashSet<int>();
		var length = OffsetCache.Length;

		for ( int x = 0; x < CrawlOrderCacheSize; x++ ) {
			hash.Clear();
			int[] order = new int[length];
			// Rejection sampling: indices already drawn are skipped. Each new one goes into the
			// next free slot, because hash.Count has just grown by one. The result is a
			// permutation of 0–8, for example 4,0,8,2,…
			while ( hash.Count < length ) {
				int n = Random.Range( 0, length );
				if ( hash.Contains( n ) ) {
					continue;
				}
				hash.Add( n );
				order[hash.Count - 1] = n;
			}
			_randomCrawlOrders.Add( order );
		}
	}

	public static Vector3 GetRandomGridOffset() {
		TryInitialise();
		return OffsetCache[Random.Range( 0, OffsetCache.Length )];
	}

	/// <summary>
	/// Index must be 0–8.
	/// </summary>
	public static Vector3 GetGridOffset( int index ) {
		TryInitialise();
		return OffsetCache[index];
	}

	/// <summary>
	/// Returns one of the cached arrays itself, shared with every other caller.
	/// </summary>
	public static int[] GetRandomCrawlIndices() {
		TryInitialise();
		return _randomCrawlOrders.Random();
	}

	public static int PackInitialData( ushort level, ushort seed ) {
		// Example: level 3, seed 2 gives 3 | 131072 = 131075. A seed of 0x8000 or more sets the
		// sign bit, so the packed int becomes negative.
		return ( level | seed << 16 );
	}

	public static void UnpackInitialData( int data, out ushort level, out ushort seed ) {
		level = (ushort)( data & 0xFFFF );
		// The mask after the shift removes the sign bits carried in by the arithmetic shift, so
		// negative packed values still unpack to the original seed.
		seed = (ushort)( ( data >> 16 ) & 0xFFFF );
	}

}

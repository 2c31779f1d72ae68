using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;

/// <summary>
/// A grouping node.  On Roll it takes all its children, takes one out and rolls that one.
/// Formerly "roll family"
/// </summary>
[System.Serializable]
public class LootTreeNodeRollGroup :  LootTreeNodeBase
{
	public string Note; // designer only
	public int RollCount = 1;
	public bool RollAll = false;
	public bool RollWithoutReplacement = true;

	[AllowDerived]
	public List<LootTreeNodeBase> Children = new List<LootTreeNodeBase>();
	/// <summary>
	/// Cached by Validate and read on the weighted path, so Validate must run before rolling or
	/// that path has zero weight to draw against.
	/// </summary>
	private float _childrenWeightSum = 0;

	
	public override void Validate()
	{
		base.Validate();
		_childrenWeightSum = GetTotalWeightSum();
	}

	/// <summary>
	/// Sums sibling weights, skipping null children with a warning, and validates each child on the
	/// way.
	/// </summary>
	public float GetTotalWeightSum()
	{
		float childrenWeightSum = 0;

		for( int index = 0; index < Children.Count; index++ )
		{
			LootTreeNodeBase child = Children[index];
			if( child == null )
			{
				Debug.LogWarning( "Null reference in loot tree: " + Note );
				continue;
			}

			childrenWeightSum += child.GetSiblingProbability();

			child.Validate();
		}

		return childrenWeightSum;
	}

	public override void ExecuteLootRoll( HurtRandom random, List<LootConfigSimple> items, SpawnEventSourceData sourceData )
	{
		if( Children.Count == 0 )
		{
			return;
		}

		if( RollAll )
		{
			// Overwrites the serialized RollCount, so the count stays at the child count after the
			// first roll.
			RollCount = Children.Count;
		}

		// Success chance gates the whole group: at 0.25 about three rolls in four yield nothing.
		if( GetSuccessChance() < random.NextF( 1 ) )
		{
			return;
		}

		HashSet<int> rolledIndexes = Singleton<ClassInstancePool>.Instance.GetNewInstance<HashSet<int>>();
		rolledIndexes.Clear();

		// Without replacement a child can be drawn only once, so more rolls than children would
		// find nothing; clamp.
		if( RollWithoutReplacement && RollCount > Children.Count )
		{
			RollCount = Children.Count;
		}

		//optimized path.  roll count == children count and we roll without replacement
		// basically we dont need to use the rest of this function at all if this is the case
		if( RollCount == Children.Count && RollWithoutReplacement )
		{
			for( int forced = 0; forced < Children.Count; forced++ )
			{
				if( Children[forced] == null )
				{
					Debug.LogError( "LootTree child was null!" );
					continue;
				}

				Children[forced].ExecuteLootRoll( random, items, sourceData );
			}
		}
		//default path.  handle repeated rolls
		else
		{
			// Starts from the cached sum, not a fresh one, so weights changed after Validate are
			// not reflected.
			float runningWeight = _childrenWeightSum;

			// If we dont rollall max count confirmed earlier to roll count amount, so keep as is
			for( int roll = 0; roll < RollCount; roll++ )
			{
				// Picks a point in the remaining weight range, then walks the children subtracting
				// weights. With weights 2, 3, 5 and a draw of 4.1, the walk skips 2 (left 2.1),
				// lands in 3.
				double random_num = random.Double() * runningWeight;
				for( int childIndex = 0; childIndex < Children.Count; childIndex++ )
				{
					// if we are rolling without replacement and we have previously pulled from this index, continue, we already got it
					if( RollWithoutReplacement && rolledIndexes.Contains( childIndex ) )
					{
						continue;
					}

					LootTreeNodeBase child = Children[childIndex];

					if( child == null )
					{
						Debug.LogError( "LootTree child was null!" );
						continue;
					}

					float weight = child.GetSiblingProbability();
					if( random_num < weight )
					{
						//remove child from pool, if slot has been used
						if( RollWithoutReplacement )
						{
							// Removing the picked weight keeps later draws inside the weight of
							// the children still in the pool.
							runningWeight -= weight;
							rolledIndexes.Add( childIndex );
						}

						child.ExecuteLootRoll( random, items, sourceData );
						break;
					}

					random_num -= weight;
				}
			}
		}

		// Cleanup our instance. To the pool!
		rolledIndexes.Clear();
		// The set is pooled, so it is cleared before release to keep stale indexes out of the next
		// user.
		Singleton<ClassInstancePool>.Instance.ReleaseInstanceExplicit( rolledIndexes );
	}
}

/// <summary>
/// During the one-time search, adds every registered SpawnerTag whose SpawnTypeName equals Tag to
/// SpawnedList, so those objects count toward the population.
/// </summary>
public class MultiSpawnerTag : MultiSpawner
{
	public string Tag;

	protected override void FindObjects()
	{
		HasSearched = true;

		var iter = SpawnerTag.GetEnumerator();
		while (iter.MoveNext())
		{
			if (iter.Current.Value.SpawnTypeName == Tag)
			{
				SpawnedList.Add(iter.Current.Value.gameObject);
			}
		}
	}
}

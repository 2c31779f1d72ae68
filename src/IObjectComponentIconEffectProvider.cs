/*
 * Fills a buffer with icon effects for a given item component object.
 */
using System.Collections.Generic;

public interface IObjectComponentIconEffectProvider
{
	void GetEffects(IItemComponentObject itemComponentObject, List<IIconEffect> buffer);
}

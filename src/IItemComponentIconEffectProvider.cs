/*
 * Fills a caller-supplied list with icon effects.
 */
using System.Collections.Generic;

public interface IItemComponentIconEffectProvider
{
	void GetEffects(List<IIconEffect> buffer);
}

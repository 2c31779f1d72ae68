/*
 * Callback type that receives a list of ItemDisplayData as its result.
 */
using System.Collections.Generic;

public delegate void BakeResultDelegate(List<ItemDisplayData> result);

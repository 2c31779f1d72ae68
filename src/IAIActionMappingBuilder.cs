/*
 * Returns type-to-type mappings for an AI entity, taking its root intentions list by reference.
 */
using System.Collections.Generic;

[SDKScript]
public interface IAIActionMappingBuilder
{
    Dictionary<System.Type, System.Type> GetMappings(AIEntity entity, ref List<IAIRootIntention> rootIntentions);
}

// Token: 0x02000508 RID: 1288
public interface IRelationshipBuilder
{
	// Token: 0x06001EE7 RID: 7911
	AIIRelationship GenerateRelationship(ITrackedObject uid);
}

using UnityEngine;

// Token: 0x0200053F RID: 1343
public interface IWindContributor
{
	// Token: 0x06001FBF RID: 8127
	Vector3 GetPlayerWind();
}

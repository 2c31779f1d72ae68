using UnityEngine;

// Token: 0x020004C6 RID: 1222
public interface IItemDragActionable
{
	// Token: 0x06001E55 RID: 7765
	bool ShouldExecuteOnServer();
}

using UnityEngine;

// Token: 0x020004CB RID: 1227
public interface IItemIconOverlay
{
	// Token: 0x06001E5E RID: 7774
	bool IconOverlayIsEnabled(ItemObject parent);

	// Token: 0x06001E5F RID: 7775
	Sprite GetIconOverlayImage();
}

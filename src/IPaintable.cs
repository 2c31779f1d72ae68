using System.Collections.Generic;

// Token: 0x020004EF RID: 1263
[SDKScript(Full = true)]
public interface IPaintable
{
	// Token: 0x170003FA RID: 1018
	// (get) Token: 0x06001EC0 RID: 7872
	// (set) Token: 0x06001EC1 RID: 7873
	bool Dirty { get; set; }

	// Token: 0x06001EC2 RID: 7874
	void SetValue(int cell, float val);

	// Token: 0x06001EC3 RID: 7875
	float GetValue(int cell);

	// Token: 0x06001EC4 RID: 7876
	IEnumerator<KeyValuePair<int, float>> AllValues();

	// Token: 0x06001EC5 RID: 7877
	void RemoveCell(int cell);
}

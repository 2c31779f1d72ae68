// Token: 0x02000564 RID: 1380
// (Invoke) Token: 0x06002108 RID: 8456
public delegate string StringAction();

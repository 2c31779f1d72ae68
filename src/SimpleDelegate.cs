// Token: 0x02000559 RID: 1369
// (Invoke) Token: 0x06002100 RID: 8448
public delegate void SimpleDelegate();

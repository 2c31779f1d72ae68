// Token: 0x02000588 RID: 1416
// (Invoke) Token: 0x0600211C RID: 8476
public delegate void TargetKilledEvent();

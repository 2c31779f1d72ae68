// Token: 0x0200055D RID: 1373
public struct SkyboxModifierContainer<T>
{
	// Token: 0x04001B9B RID: 7067
	public SkyboxModifier<T> Modifier;

	// Token: 0x04001B9C RID: 7068
	public float Weight;
}

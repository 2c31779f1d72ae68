using System;
using System.Reflection;

// Token: 0x02000492 RID: 1170
public interface IFieldSerializerCodeGenerator
{
	// Token: 0x06001D8E RID: 7566
	void GenerateWrite(FieldInfo field, AOTTemplate generator, bool cast = false);

	// Token: 0x06001D8F RID: 7567
	void GenerateRead(FieldInfo field, AOTTemplate generator);

	// Token: 0x06001D90 RID: 7568
	Type GetHandledType();
}

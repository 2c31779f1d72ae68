// Stand-in for NodeCanvas/ParadoxNotion (behaviour-graph library): ParadoxNotion.StringUtils and the ReflectionTools helper the task wrappers use.
using System;

namespace ParadoxNotion
{
	public static class StringUtils
	{
		///Readable text of any value ("NULL" for null).
		public static string ToStringAdvanced(object o) { return o == null ? "NULL" : o.ToString(); }
	}

	public static class ReflectionTools
	{
		public static Type RTMakeGenericType(this Type type, params Type[] typeArgs) { return type.MakeGenericType(typeArgs); }
	}
}

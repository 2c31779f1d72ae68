using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Type queries over the loaded assemblies, used by reflection at start.
/// </summary>
public static class TypeExtensions
{
	public static IEnumerable<Type> GetAllTypesWithAttribute<TAttr>() where TAttr : Attribute
	{
		foreach (Type type in GetLoadedTypes(null))
		{
			if (type.IsDefined(typeof(TAttr), true))
			{
				yield return type;
			}
		}
	}

	/// <summary>
	/// The concrete classes implementing the interface, from the given assembly or, when it is
	/// null, from every loaded one.
	/// </summary>
	public static List<Type> GetAllTypesImplementingInterface(Type interfaceType, Assembly assembly)
	{
		List<Type> result = new List<Type>();
		foreach (Type type in GetLoadedTypes(assembly))
		{
			if (type.IsClass && !type.IsAbstract && interfaceType.IsAssignableFrom(type))
			{
				result.Add(type);
			}
		}
		return result;
	}

	/// <summary>
	/// True when toCheck derives from a construction of the open generic type.
	/// </summary>
	public static bool IsSubclassOfRawGeneric(this Type generic, Type toCheck)
	{
		for (Type t = toCheck; t != null && t != typeof(object); t = t.BaseType)
		{
			Type current = t.IsGenericType ? t.GetGenericTypeDefinition() : t;
			if (current == generic)
			{
				return true;
			}
		}
		return false;
	}

	private static IEnumerable<Type> GetLoadedTypes(Assembly only)
	{
		Assembly[] assemblies = only != null ? new[] { only } : AppDomain.CurrentDomain.GetAssemblies();
		foreach (Assembly assembly in assemblies)
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types;
			}
			foreach (Type type in types)
			{
				if (type != null)
				{
					yield return type;
				}
			}
		}
	}

	/// <summary>
	/// True when type is baseType or derives from or implements it.
	/// </summary>
	public static bool TypeInheritsFrom(this Type type, Type baseType)
	{
		return baseType.IsAssignableFrom(type);
	}

	/// <summary>
	/// The method's C# declaration line for generated code, e.g.
	/// "public System.Int32 Add(System.Int32 a, System.Int32 b)".
	/// </summary>
	public static string GetSignature(this MethodInfo method)
	{
		var sb = new System.Text.StringBuilder();
		sb.Append(method.IsPublic ? "public" : method.IsFamily ? "protected" : method.IsAssembly ? "internal" : "private");
		if (method.IsStatic)
		{
			sb.Append(" static");
		}
		sb.Append(' ').Append(method.ReturnType == typeof(void) ? "void" : method.ReturnType.FullName);
		sb.Append(' ').Append(method.Name).Append('(');
		ParameterInfo[] parameters = method.GetParameters();
		for (int i = 0; i < parameters.Length; i++)
		{
			if (i > 0)
			{
				sb.Append(", ");
			}
			sb.Append(parameters[i].ParameterType.FullName).Append(' ').Append(parameters[i].Name);
		}
		sb.Append(')');
		return sb.ToString();
	}
}

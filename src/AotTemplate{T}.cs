/*
 * Builds C# source text for a partial declaration of T, one line at a time, into a shared
 * StringBuilder, and indents each line by a running level. A subclass is expected to drive it in
 * order: optional AddUsing lines, then GenerateStartNamespace, GenerateStartObjectString, pairs of
 * BeginFunction and EndFunction with body lines between them, then GenerateEndObjectString and
 * GenerateEndNamespace, and finally WriteToFile. The type-name helpers turn reflection Types into
 * fully qualified C# spellings for those signatures. The ignore lists and the serializability
 * check let generated members skip types that should not be emitted.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

public class AotTemplate<T>
{
    /// <summary>
    /// Number of four-space steps put before each appended line. Openers raise it and closers lower
    /// it, so they must pair up for the output to line up.
    /// </summary>
    int _indentLevel;

    /// <summary>
    /// Only filled here. Each entry is matched by IsIgnoredType as a substring of a type's name,
    /// not as an exact name.
    /// </summary>
    protected Dictionary<string, string> Aliases;
    protected List<string> IgnoredTypes;
    protected bool IgnoreInterfaceInheritance;
    protected List<string> IgnoredMethodNames;

    StringBuilder _stringBuilder;

    /// <summary>
    /// Unity types accepted by IsSerializableType before any other check runs.
    /// </summary>
    protected static HashSet<Type> UnitySerializableTypes = new HashSet<Type>()
                                                    {
                                                        typeof (Vector2), typeof (Vector3), typeof (Vector4), typeof (Bounds), typeof (Quaternion),
                                                        typeof (Color), typeof (Color32), typeof (Gradient), typeof (UnityEngine.Events.UnityEvent), typeof (LayerMask), typeof (Matrix4x4), typeof (Rect), typeof (SortingLayer)
                                                    };

    public AotTemplate()
    {
        _stringBuilder = new StringBuilder();
        _indentLevel = 0;
        Aliases = new Dictionary<string, string>();
        IgnoredTypes = new List<string>();
        IgnoredMethodNames = new List<string>();
    }

    protected virtual void RebuildGeneratedPartialClass()
    {

    }

    protected string GetBuilderString()
    {
        return _stringBuilder.ToString();
    }

    /// <summary>
    /// An empty builder is logged and skipped, so no empty file is written. Otherwise
    /// File.WriteAllText replaces any existing file at path.
    /// </summary>
    protected void WriteToFile(string path)
    {
        var text = GetBuilderString();
        if (string.IsNullOrEmpty(text))
        {
            Debug.Log("Attempted to write an empty class!");
            return;
        }

        System.IO.File.WriteAllText(path, text);
    }

    /// <summary>
    /// Opens a namespace block only when T has a namespace. The indent level is not raised, so the
    /// class inside stays at the outer level.
    /// </summary>
    protected void GenerateStartNamespace()
    {
        var nameSpace = typeof(T).Namespace;
        if (!string.IsNullOrEmpty(nameSpace))
        {
            Append("namespace " + nameSpace + " {");
        }
    }

    /// <summary>
    /// Must match GenerateStartNamespace, since the same namespace test decides whether a closing
    /// brace is written.
    /// </summary>
    protected void GenerateEndNamespace()
    {
        var nameSpace = typeof(T).Namespace;
        if (!string.IsNullOrEmpty(nameSpace))
        {
            Append("}");
        }
    }

    /// <summary>
    /// Writes a caution header and then the declaration line for T, then opens the body and raises
    /// the indent level.
    /// </summary>
    protected void GenerateStartObjectString(string[] inheritanceOverride = null)
    {
        Append("// ===CAUTION===");
        Append("// ===THE FOLLOWING CLASS IS GENERATED===");
        Append("// ===EDIT AT YOUR PERIL===");

        Type objectType = typeof(T);

        string className = typeof(T).Name;

        // Enum is tested before IsValueType because enums are value types too. Otherwise they
        // would be emitted as partial structs.
        if (objectType.IsClass)
        {
            string abstractString = string.Empty;
            if (objectType.IsAbstract)
            {
                abstractString = "abstract ";
            }

            Append(string.Format("public {1}partial class {0}", className, abstractString));
            // Only classes get an inheritance list. Each entry goes on its own line, with ":"
            // before the first and "," before the rest, which is still valid C#.
            if (inheritanceOverride != null)
            {
                for (int i = 0; i < inheritanceOverride.Length; i++)
                {
                    var str = inheritanceOverride[i];

                    if (i == 0)
                    {
                        Append(string.Format(" : {0}", str));
                    }
                    else
                    {
                        Append(string.Format(" , {0}", str));
                    }
                }
            }
        }
        else if (objectType.IsInterface)
        {
            Append(string.Format("public interface {0}", className));
        }
        else if (objectType.IsEnum)
        {
            Append(string.Format("public enum {0}", className));
        }
        else if (objectType.IsValueType)
        {
            Append(string.Format("public partial struct {0}", className));
        }

        Append("{");
        _indentLevel++;
    }

    /// <summary>
    /// Collects t's base type and interfaces, drops System.Object, and appends each one that is
    /// kept as an inheritance clause. An ignored type is skipped, and so is an interface when
    /// IgnoreInterfaceInheritance is set. Any generic base is written as MonoBehaviour.
    /// </summary>
    private void AppendInheritanceTypes(Type t, List<Type> inheritedTypes)
    {
        var baseType = t.BaseType;
        if (baseType != null) inheritedTypes.Add(baseType);
        inheritedTypes.AddRange(t.GetInterfaces());
        inheritedTypes.Remove(typeof(object));

        for (int i = 0; i < inheritedTypes.Count; i++)
        {
            Type inheritedType = inheritedTypes[i];

            //check for ignores
            if (IsIgnoredType(inheritedType))
            {
                continue;
            }

            if (inheritedType.IsInterface && IgnoreInterfaceInheritance)
            {
                continue;
            }

            if (inheritedType.IsGenericType)
            {
                inheritedType = typeof(MonoBehaviour);
            }

            var prefix = ":";
            // The separator depends on the position in the full list, not on how many entries were
            // actually written.
            if (i > 0) prefix = ",";

            Append(string.Format(" {0} {1} ", prefix, GetNiceTypeName(inheritedType)));
        }
    }

    /// <summary>
    /// Spells a closed generic type as Namespace.Name&lt;Args&gt;, with each argument resolved
    /// through GetNiceTypeName. For example, List&lt;int&gt; becomes
    /// "System.Collections.Generic.List&lt;System.Int32&gt; " with a trailing space. Throws for
    /// non-generic types.
    /// </summary>
    protected string GetNiceGenericTypeDefinition(Type genericType)
    {
        if (!genericType.IsGenericType)
        {
            throw new Exception(string.Format("{0} is not a generic type!", genericType));
        }

        var genericArguments = genericType.GetGenericArguments();

        StringBuilder argsBuilder = new StringBuilder(string.Empty);
        for (int i = 0; i < genericArguments.Length; i++)
        {
            var type = genericArguments[i];
            argsBuilder.Append(GetNiceTypeName(type));
            if (i < genericArguments.Length - 1)
            {
                argsBuilder.Append(", ");
            }
        }

        string typeDefinitionName = genericType.Name;
        // Reflection names carry an arity suffix after a backtick, such as "List`1". It is cut off
        // here.
        var indexOfTick = typeDefinitionName.IndexOf('`');
        if (indexOfTick > 0)
        {
            typeDefinitionName = typeDefinitionName.Substring(0, indexOfTick);
        }

        string typeNamespace = genericType.Namespace;
        if (!string.IsNullOrEmpty(typeNamespace))
        {
            typeNamespace += ".";
        }

        return string.Format("{0}{1}<{2}> ", typeNamespace, typeDefinitionName, argsBuilder);
    }

    /// <summary>
    /// Returns the namespace-qualified name of t. Generic types go to GetNiceGenericTypeDefinition.
    /// Nested types are prefixed with their declaring type's nice name, found recursively, instead
    /// of the namespace. By-ref types lose their trailing "&amp;" and gain a "ref " prefix.
    /// </summary>
    protected virtual string GetNiceTypeName(Type t)
    {
        var niceTypeName = t.Name;

        if (t.IsGenericType)
        {
            return GetNiceGenericTypeDefinition(t);
        }

        //fix up nested types to C# style (from reflection style)
        niceTypeName = niceTypeName.Replace("+", ".");

        //remove reference
        niceTypeName = niceTypeName.Replace("&", string.Empty);

        var nameSpace = t.Namespace;
        if (!string.IsNullOrEmpty(nameSpace) && !t.IsNested)
        {
            niceTypeName = string.Format("{0}.{1}", nameSpace, niceTypeName);
        }

        if (t.IsNested)
        {
            niceTypeName = string.Format("{0}.{1}", GetNiceTypeName(t.DeclaringType), niceTypeName);
        }

        if (t.IsByRef)
        {
            return string.Format("ref {0}", niceTypeName);
        }
        else
        {
            return niceTypeName;
        }
    }

    protected virtual void GeneratePartialClass()
    {
    }

    protected void GenerateEndObjectString()
    {
        DeindentAndAppend("}");
    }

    /// <summary>
    /// Turns each parameter into "Type name" text and passes it on to the string overload.
    /// </summary>
    protected void BeginFunction(string functionname, Type returnType = null, string scope = "public", ParameterInfo[] args = null, bool isInterface = false)
    {
        string[] argStrings = null;
        if (args != null)
        {
            argStrings = new string[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                var p = args[i];

                argStrings[i] = string.Format("{0} {1}", GetNiceTypeName(p.ParameterType), p.Name);
            }
        }

        BeginFunction(functionname, returnType, scope, argStrings, isInterface);
    }

    /// <summary>
    /// Maps void to the keyword "void", because GetNiceTypeName would give "System.Void". Generic
    /// return types use the generic spelling.
    /// </summary>
    protected void BeginFunction(string functionname, Type returnType = null, string scope = "public", string[] args = null, bool isInterface = false)
    {
        if (returnType == null)
        {
            returnType = typeof(void);
        }

        var niceReturnType = returnType == typeof(void) ? "void" : GetNiceTypeName(returnType);
        if (returnType.IsGenericType)
        {
            niceReturnType = GetNiceGenericTypeDefinition(returnType);
        }

        if (string.IsNullOrEmpty(niceReturnType))
        {
            Debug.Log("Couldn't seem to make a nice string for type " + returnType);
        }

        BeginFunction(functionname, niceReturnType, scope, args, isInterface);
    }

    /// <summary>
    /// Writes "scope returnType name(args)". An interface member ends with ";" and gets no body, so
    /// EndFunction must not follow it. Otherwise a brace is opened and the indent level is raised,
    /// and EndFunction is needed to close it.
    /// </summary>
    protected void BeginFunction(string functionname, string returnType = "void", string scope = "public", string[] args = null, bool isInterface = false)
    {
        StringBuilder arguments = new StringBuilder();
        if (args != null)
        {
            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];

                if (i > 0)
                {
                    arguments.Append(", ");
                }
                arguments.Append(arg);
            }
        }
        
        Append(string.Format("{0} {1} {2}({3}){4}", scope, returnType, functionname, arguments, !isInterface ? string.Empty : ";"));
        if (!isInterface)
        {
            Append("{");
            _indentLevel++;
        }
    }

    /// <summary>
    /// The level is lowered before the brace is written, so the brace lines up with its signature.
    /// </summary>
    protected void EndFunction()
    {
        _indentLevel--;
        Append("}");
    }

    protected void AddUsing(string namespaceName)
    {
        Append(string.Format("using {0};", namespaceName));
    }

    protected void Append(string line)
    {
        _stringBuilder.AppendLine(GetTabs() + line);
    }

    /// <summary>
    /// Raises the level first, so this line is already indented one step further.
    /// </summary>
    protected void IndentAndAppend(string line)
    {
        _indentLevel++;
        Append(line);
    }

    protected void Indent()
    {
        _indentLevel++;
    }

    protected void Deindent()
    {
        _indentLevel--;
    }

    /// <summary>
    /// Lowers the level first, so a closing brace lines up with its opener.
    /// </summary>
    protected void DeindentAndAppend(string line)
    {
        _indentLevel--;
        Append(line);
    }

    /// <summary>
    /// A negative level is clamped to zero and stored, so unbalanced closers cannot give negative
    /// padding. For example, level 2 gives 8 spaces.
    /// </summary>
    protected string GetTabs()
    {
        if (_indentLevel < 0)
        {
            _indentLevel = 0;
        }

        return string.Empty.PadRight(_indentLevel * 4, ' ');
    }

    /// <summary>
    /// Checks in order: Unity whitelist, then rejects interfaces, generics and delegates, then
    /// accepts [Serializable] types. Anything left counts only if it derives from
    /// UnityEngine.Object.
    /// </summary>
    public static bool IsSerializableType(Type fieldType)
    {
        if (UnitySerializableTypes.Contains(fieldType))
        {
            return true;
        }

        if (fieldType.IsInterface || fieldType.IsGenericType)
        {
            return false;
        }

        if (fieldType.TypeInheritsFrom(typeof(Delegate)))
        {
            return false;
        }

        if (fieldType.IsValueType && fieldType.IsSerializable)
        {
            return true;
        }

        if (fieldType.IsSerializable)
        {
            return true;
        }

        return fieldType.TypeInheritsFrom(typeof(UnityEngine.Object));
    }

    /// <summary>
    /// Builds a comparable name: the bare name for generic parameters, the generic spelling for
    /// generic types, and FullName otherwise. It reports true if any ignore entry occurs anywhere
    /// in that name.
    /// </summary>
    protected bool IsIgnoredType(Type fieldType)
    {
        var typeToString = string.Empty;
        if (fieldType.IsGenericParameter)
        {
            typeToString = fieldType.Name;
        }
        else if (fieldType.IsGenericType)
        {
            typeToString = GetNiceGenericTypeDefinition(fieldType);
        }
        else
        {
            typeToString = fieldType.FullName;
        }

        bool foundIgnore = false;
        foreach (var ignoredType in IgnoredTypes)
        {
            if (typeToString.Contains(ignoredType))
            {
                foundIgnore = true;
                break;
            }
        }

        return foundIgnore;
    }

    public void SetIgnoreInterfaceInheritance(bool ignore)
    {
        IgnoreInterfaceInheritance = ignore;
    }

    /// <summary>
    /// Stores the caller's list itself, so later changes the caller makes to it are seen here.
    /// </summary>
    public void SetIgnoredMethodNames(List<string> ignoredMethodNames)
    {
        IgnoredMethodNames = ignoredMethodNames;
    }
}

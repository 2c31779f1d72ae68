/*
 * Builds C# source text for one target type in a StringBuilder and writes it to a read-only .cs
 * file. SetTargetType must run first: it stores the type and its attributes, takes the first
 * attribute as FocusedAttribute, and clears the buffer and indent. Rebuild derives the output
 * path, then calls the virtual hooks GeneratePreClassString, GenerateStartClassString,
 * GeneratePartialClass and GenerateEndClassString in that order, optionally inside an #if block.
 * Each Append prefixes four spaces per indent level, which BeginFunction, EndFunction and the
 * Indent helpers raise and lower.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;

public class AOTTemplate
{
	private readonly StringBuilder _stringBuilder = new StringBuilder();
	private int _indentLevel;
	protected Type _type;
	protected object[] _bindingAttributes;
	/// <summary>
	/// SetTargetType sets this only when attributes are present, so an empty array leaves the
	/// previous value in place.
	/// </summary>
	public Attribute FocusedAttribute;
	/// <summary>
	/// When non-null, Rebuild writes this text instead of the built buffer.
	/// </summary>
	protected string _textOverride;
	protected string _outputPath;

	public AOTTemplate()
	{
	}

	public virtual string PreProcessorBlock()
	{
		return null;
	}

	/// <summary>
	/// Names the output subfolder, and becomes part of the file name when PostfixClass returns
	/// true.
	/// </summary>
	protected virtual string GetPostFix()
	{
		return "BASE";
	}

	public void SetTargetType( Type type, object[] bindingAttributes )
	{
		// bindingAttributes must not be null, since its Length is read below.
		_type = type;
		_bindingAttributes = bindingAttributes;
		if ( _bindingAttributes.Length > 0 )
		{
			FocusedAttribute = (Attribute)_bindingAttributes[0];
		}
		Reset();
	}

	protected virtual void Reset()
	{
		_stringBuilder.Length = 0;
		_indentLevel = 0;
	}

	/// <summary>
	/// Rebuilds the generated file for the target type
	/// </summary>
	public virtual void Rebuild( string outputPathBase )
	{
		_stringBuilder.Length = 0;
		var classPostFix = GetPostFix();


		// Paths are joined by plain concatenation, so outputPathBase needs its own trailing
		// separator; CreateDirectory does nothing if the folder already exists.
		Directory.CreateDirectory( $"{outputPathBase}{classPostFix}/" );

		if ( PostfixClass() )
		{
			// Example: base "Gen/", type Foo and postfix BASE give Gen/BASE/Foo_BASE_GEN.cs, while
			// the else branch gives Gen/BASE/Foo.cs.
			_outputPath = string.Format( "{0}{2}/{1}_{2}_GEN", outputPathBase, GetNameTrimmed(), classPostFix );
		}
		else
		{
			_outputPath = string.Format( "{0}{2}/{1}", outputPathBase, GetNameTrimmed(), classPostFix );
		}
		_outputPath += ".cs";

		_indentLevel = 0;

		var preProcesssorBlock = PreProcessorBlock();
		if ( preProcesssorBlock != null )
		{
			_stringBuilder.AppendLine( "#if " + preProcesssorBlock );
		}

		GeneratePreClassString();
		GenerateStartClassString();
		_indentLevel++;
		{
			GeneratePartialClass();
		}
		_indentLevel--;
		GenerateEndClassString();

		if ( preProcesssorBlock != null )
		{
			_stringBuilder.AppendLine( "#endif" );
		}

		var result = _textOverride ?? _stringBuilder.ToString();

		if ( String.IsNullOrEmpty( result ) )
		{
			Debug.Log( "GeneratePartialClass() returned nothing!" );
			return;
		}

		try
		{
			// An earlier Rebuild left the file read-only, so the attribute is cleared first, or
			// File.WriteAllText would throw.
			if ( File.Exists( _outputPath ) )
			{
				File.SetAttributes( _outputPath, FileAttributes.Normal );
			}
			File.WriteAllText( _outputPath, result );
			File.SetAttributes( _outputPath, FileAttributes.ReadOnly );
		}
		catch ( Exception error )
		{
			Debug.LogException( error );
			Debug.Log( "Path: " + _outputPath );
			Debug.Log( "Path: " + result );
		}
	}

	protected virtual void GeneratePreClassString()
	{
	}

	protected virtual void GenerateStartClassString()
	{
		GenerateWarningString();
		// The keyword is interface for interfaces, struct for value types and class otherwise, so
		// a struct Foo yields "public partial struct Foo".
		Append( "public partial {1} {0}", _type.Name, (_type.IsInterface == false ? (_type.IsValueType ? "struct" : "class") : "interface") );
		Append( "{" );
	}

	protected void GenerateWarningString()
	{
		Append( "// ===CAUTION===" );
		Append( "// ===THE FOLLOWING CLASS IS GENERATED===" );
		Append( "// ===EDIT AT YOUR PERIL===" );
	}

	/// <summary>
	/// Generates the partial class to hold all the editable bits
	/// </summary>
	protected virtual void GeneratePartialClass()
	{
	}


	/// <summary>
	/// Searches only the assembly that defines type; IsSubclassOf also matches indirect subclasses,
	/// but never type itself.
	/// </summary>
	public static List<Type> GetAllChildTypes( Type type )
	{
		var types = new List<Type>();
		var a = Assembly.GetAssembly( type );
		var assemblyTypes = a.GetTypes();
		for ( var j = 0; j < assemblyTypes.Length; j++ )
		{
			if ( assemblyTypes[j].IsSubclassOf( type ) )
			{
				types.Add( assemblyTypes[j] );
			}
		}
		return types;
	}

	protected virtual void GenerateEndClassString()
	{
		DeindentAndAppend( "}" );
	}

	public void BeginFunction( MethodInfo info )
	{
		var signature = info.GetSignature();
		Append( signature );
		Append( "{" );
		_indentLevel++;
	}

	/// <summary>
	/// Marks the header override when the base type declares a matching virtual method, and in that
	/// case uses the base return type so the signatures agree.
	/// </summary>
	public void BeginFunction( string functionname, Type returnType, string scope = "public", Type[] argTypes = null, string[] argNames = null )
	{
		var emitOverride = false;
		var overriddenReturnType = returnType;

		if ( _type.BaseType != null )
		{
			// Picks the first base method with this name and, when argTypes is given, the same
			// parameter count.
			var baseType = Array.Find( _type.BaseType.GetMethods( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance ), m => m.Name == functionname && ( argTypes == null || m.GetParameters().Length == argTypes.Length ) );


			if ( argTypes != null && baseType != null )
			{
				var originalArgTypes = baseType.GetParameters();
				for ( var j = 0; j < argTypes.Length && j < originalArgTypes.Length; j++ )
				{
					var arg = argTypes[j];

					//if we are overriding a method that takes our base Type where we pass our own Type,
					//then we are okay to still override the correct prototype by changing the type
					if ( arg == _type && originalArgTypes[j].ParameterType == _type.BaseType )
					{
						// This writes into the caller's argTypes array, so the substituted type is
						// also used for the exact lookup and for the header text below.
						argTypes[j] = _type.BaseType;
					}
				}
			}

			// With argTypes null, only a parameterless base method can match.
			var methodInfo = argTypes != null ? _type.BaseType.GetMethod( functionname, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, argTypes, null ) : _type.BaseType.GetMethod( functionname, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null );
			if ( methodInfo != null && methodInfo.IsVirtual )
			{
				emitOverride = true;
				overriddenReturnType = methodInfo.ReturnType;
			}
		}

		var sb = new StringBuilder();
		if ( argTypes != null && argNames != null )
		{
			for ( var j = 0; j < argTypes.Length; j++ )
			{
				string str;
				// Uses Type.ToString, giving text such as "System.Int32 count"; argNames needs at
				// least as many entries as argTypes.
				str = argTypes[j] + " " + argNames[j];
				if ( j > 0 )
				{
					sb.Append( ", " );
				}
				sb.Append( str );
			}
		}

		// Example: "Save", void, one Stream argument named s and a virtual Save on the base give
		// "public override void Save(System.IO.Stream s)", written one level deeper.
		IndentAndAppend( string.Format( "{0}{1} {2} {3}({4})", scope, (emitOverride == false) ? string.Empty : " override", (overriddenReturnType != typeof( void )) ? overriddenReturnType.FullName : "void", functionname, sb ) );
		Append( "{" );
		_indentLevel++;
	}

	public void EndFunction()
	{
		_indentLevel--;
		Append( "}" );
		Append( string.Empty );
	}

	public void AddUsing( string namespaceName )
	{
		Append( string.Format( "using {0};", namespaceName ) );
	}

	/// <summary>
	/// No formatting is applied, so lone braces such as "{" are kept as they are; overload
	/// resolution picks this method when no args follow.
	/// </summary>
	public void Append( string line )
	{
		_stringBuilder.AppendLine( GetTabs() + line );
	}

	[StringFormatMethod( "line" )]
	public void Append( string line, params object[] args )
	{
		_stringBuilder.AppendLine( GetTabs() + string.Format( line, args ) );
	}

	public void Indent()
	{
		_indentLevel++;
	}

	public void DeIndent()
	{
		_indentLevel--;
	}

	public void IndentAndAppend( string line )
	{
		_indentLevel++;
		Append( line );
	}

	public void DeindentAndAppend( string line )
	{
		_indentLevel--;
		Append( line );
	}

	protected string GetTabs()
	{
		if ( _indentLevel < 0 )
		{
			_indentLevel = 0;
		}
		return string.Empty.PadRight( _indentLevel * 4, ' ' );
	}

	public virtual bool PostfixClass()
	{
		return true;
	}

	public virtual bool IncludeAbstract()
	{
		return false;
	}

	/// <summary>
	/// Scans every loaded assembly for types carrying generatorConfig, counting inherited
	/// attributes; the set keeps each type once.
	/// </summary>
	public virtual HashSet<Type> SelectTypes( Type generatorConfig )
	{
		var types = new HashSet<Type>();

		var assemblies = AppDomain.CurrentDomain.GetAssemblies();
		foreach ( var asm in assemblies )
		{
			foreach ( var type in asm.GetTypes() )
			{
				var customAttributes = type.GetCustomAttributes( generatorConfig, true );
				if ( customAttributes.Length > 0 )
				{
					if ( type.IsAbstract && IncludeAbstract() == false )
					{
						continue;
					}
					// Skips generic types, enums and names with invalid file-name characters,
					// since the type name becomes the output file name.
					if ( type.IsGenericType || type.IsEnum || type.Name.IndexOfAny( Path.GetInvalidFileNameChars() ) >= 0 )
					{
						continue;
					}

					types.Add( type );
				}
			}
		}
		return types;
	}

	protected virtual string GetNameTrimmed()
	{
		var name = _type.Name;
		// Cuts the generic arity suffix, so List`1 becomes List.
		if ( _type.IsGenericType )
		{
			name = _type.Name.Substring( 0, _type.Name.IndexOf( '`' ) );
		}
		return name;
	}
}

/*
 * Adds clone option flags to the base attribute: DoCopy defaults to true, the other flags to
 * false.
 */
using System;

[SDKScript( InheritOveride = "System.Attribute" )]
public class AOTCloneAttribute : AOTBaseAttribute
{
	[SDKForceInclude]
	public Type TypeOverride;
	public bool DoCopy = true;
	public bool PublicOnly;
	public bool RecursiveClone;
	public bool ForceOverride;
}

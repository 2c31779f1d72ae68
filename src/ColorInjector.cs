/*
 * Before each render, writes Color1 and Color2 into the renderer's _Color1 and _Color2 properties
 * through a property block, leaving the shared material itself untouched.
 */
using UnityEngine;

[ExecuteInEditMode]
[SDKScriptAttribute(Full = true)]
public class ColorInjector : MonoBehaviour
{
	public Color Color1 = Color.white;
	public Color Color2 = Color.white;

	private Renderer _renderer;
	/// <summary>
	/// Shared by every instance; both colors are set again before each apply.
	/// </summary>
	private static MaterialPropertyBlock _propertyBlock;
	
	public void OnWillRenderObject()
	{
		if (_renderer == null)
			_renderer = GetComponent<Renderer>();
		if (_propertyBlock == null)
			_propertyBlock = new MaterialPropertyBlock();
		_propertyBlock.SetColor("_Color1", Color1);
		_propertyBlock.SetColor("_Color2", Color2);
		_renderer.SetPropertyBlock(_propertyBlock);
	}
}

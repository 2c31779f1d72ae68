// Stand-in for Unity Standard Assets UnityStandardAssets.ImageEffects.ImageEffectBase (camera image effect base):
// holds the shader and builds the material from it; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class ImageEffectBase : MonoBehaviour
	{
		public Shader shader;
		private Material m_Material;

		protected Material material
		{
			get
			{
				if (m_Material == null && shader != null)
				{
					m_Material = new Material(shader);
					m_Material.hideFlags = HideFlags.HideAndDontSave;
				}
				return m_Material;
			}
		}

		protected virtual void OnDisable()
		{
			if (m_Material != null)
			{
				DestroyImmediate(m_Material);
			}
		}
	}
}

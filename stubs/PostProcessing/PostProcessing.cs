// Stand-in for Unity Post Processing Stack v1 (UnityEngine.PostProcessing): the behaviour and profile keep their
// settings; nothing is drawn.
using System;
using UnityEngine;

namespace UnityEngine.PostProcessing
{
	[Serializable]
	public class PostProcessingModel
	{
		public bool enabled;
	}

	[Serializable]
	public class AmbientOcclusionModel : PostProcessingModel { }

	[Serializable]
	public class AntialiasingModel : PostProcessingModel { }

	[Serializable]
	public class EyeAdaptationModel : PostProcessingModel { }

	public class PostProcessingProfile : ScriptableObject
	{
		public AmbientOcclusionModel ambientOcclusion = new AmbientOcclusionModel();
		public AntialiasingModel antialiasing = new AntialiasingModel();
		public EyeAdaptationModel eyeAdaptation = new EyeAdaptationModel();
	}

	public class PostProcessingBehaviour : MonoBehaviour
	{
		public PostProcessingProfile profile;
	}
}

using UnityEngine;

public static class AnimatorExtensions
{
	/// <summary>
	/// Copies the current float, int and bool parameter values of source onto the parameters of
	/// the same name in target (triggers are one-shot and are not copied).
	/// </summary>
	public static void CopyParameters(this Animator target, Animator source)
	{
		foreach (AnimatorControllerParameter parameter in source.parameters)
		{
			switch (parameter.type)
			{
				case AnimatorControllerParameterType.Float:
					target.SetFloat(parameter.nameHash, source.GetFloat(parameter.nameHash));
					break;
				case AnimatorControllerParameterType.Int:
					target.SetInteger(parameter.nameHash, source.GetInteger(parameter.nameHash));
					break;
				case AnimatorControllerParameterType.Bool:
					target.SetBool(parameter.nameHash, source.GetBool(parameter.nameHash));
					break;
			}
		}
	}
}

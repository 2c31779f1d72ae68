/*
 * On entering an animator state, switches between the two skinned mesh renderers under the
 * animated object. EntryTransition true shows the first and hides the second; false does the
 * reverse.
 */
using UnityEngine;

public class MeshSwap : StateMachineBehaviour
{
    public bool EntryTransition;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Inactive renderers are included, so one that was hidden earlier is still found; any
        // count other than two leaves everything as it was.
        var renderers = animator.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);

        if (renderers.Length != 2)
        {
            return;
        }

        renderers[0].gameObject.SetActive(EntryTransition);
        renderers[1].gameObject.SetActive(!EntryTransition);
    }
}

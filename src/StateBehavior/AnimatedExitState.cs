/*
 * Disables the Animator when this state exits, which stops further animation updates.
 */
using UnityEngine;

public class AnimatedExitState : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.enabled = false;
    }
}

/*
 * Animator state behaviour whose enter and exit callbacks are empty, so attaching it changes
 * nothing.
 */
using UnityEngine;

public class PressedState : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {

    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}

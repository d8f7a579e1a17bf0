/*
 * Turns off the Animator once the drop state exits.
 */
using UnityEngine;

public class DropState : StateMachineBehaviour

{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {        
        animator.enabled = false;
    }    
}

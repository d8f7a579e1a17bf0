/*
 * Broadcasts the JumpStart event through UnityEventManager as soon as the jump state begins.
 */
using UnityEngine;

public class JumpState : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        UnityEventManager.TriggerEvent("JumpStart");
    }
}

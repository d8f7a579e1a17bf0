/*
 * When the state exits, returns the object's HPBlock, if it has one, to its normal look through
 * Normal().
 */
using UnityEngine;

public class ExplodeState : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        HPBlock gemHP = animator.GetComponent<HPBlock>();
        if (gemHP != null)
        {
            gemHP.Normal();
        }
    }
}

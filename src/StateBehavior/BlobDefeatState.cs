/*
 * On entering the state, waits one second, eases the object down to local Y -3 over one second,
 * and then deactivates it.
 */
using UnityEngine;
using DG.Tweening;

public class BlobDefeatState : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Transform objTrans = animator.gameObject.transform;

        objTrans.DOLocalMoveY(-3, 1.0f).SetDelay(1.0f).SetEase(Ease.InQuad).OnComplete(() => 
        {
            objTrans.gameObject.SetActive(false);
        });
    }
}

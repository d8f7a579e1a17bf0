/*
 * When the intro state exits, turns on the opponent creature's appear effect, but only if a
 * PlayStage exists in the scene.
 */
using UnityEngine;

public class IntroState : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (SceneSingleton<PlayStage>.Instance != null)
        {
            SceneSingleton<PlayStage>.Instance.fxOppCreatureApear.SetActive(true);    
        }
    }
}

/*
 * A state machine behaviour that overrides no callbacks, so it adds no behaviour.
 */
using UnityEngine;

public class bat_DamagedState : StateMachineBehaviour
{
}

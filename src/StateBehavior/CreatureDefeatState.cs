/*
 * A state machine behaviour that overrides no callbacks, so attaching it adds no behaviour.
 */
using UnityEngine;
using DG.Tweening;

public class CreatureDefeatState : StateMachineBehaviour
{
}

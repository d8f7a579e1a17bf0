using UnityEngine.UI;

// The game's button: a Button whose press look comes from its Animator.
public class AnimatedButton : Button
{
}

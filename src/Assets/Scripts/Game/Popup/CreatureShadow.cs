using UnityEngine;

// The ground shadow of a creature model; the popups that show a model close up turn it off.
public class CreatureShadow : MonoBehaviour
{
    public bool activated = true;
}

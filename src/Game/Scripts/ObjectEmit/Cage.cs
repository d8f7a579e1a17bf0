/*
 * Holds only a cage type value, settable in the Inspector.
 */
using UnityEngine;

public class Cage : MonoBehaviour {
    public CAGE_TYPE type;
}

using UnityEngine;

// Turns a creature model about its up axis as the pointer drags across it, while interactable.
public class Rotate3D : MonoBehaviour
{
    public bool interactable = false;
    public float degreesPerPixel = 0.5f;

    Vector3 _lastMouse;

    void OnMouseDown()
    {
        _lastMouse = Input.mousePosition;
    }

    void OnMouseDrag()
    {
        if (interactable == false)
        {
            return;
        }

        float dx = Input.mousePosition.x - _lastMouse.x;
        _lastMouse = Input.mousePosition;
        transform.RotateAround(transform.position, Vector3.up, -dx * degreesPerPixel);
    }
}

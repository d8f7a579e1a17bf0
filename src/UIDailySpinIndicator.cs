/*
 * Pushes its 2D rigidbody with a fixed torque of 100 each time a collision ends while
 * DailySpinPopup.WheelActive is true, and also unconditionally on a test button press.
 */
using UnityEngine;

public class UIDailySpinIndicator : MonoBehaviour
{
    Rigidbody2D _myRigidBody;
    private void Awake()
    {
        _myRigidBody = GetComponent<Rigidbody2D>();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        if ( DailySpinPopup.WheelActive && _myRigidBody)
        {
            _myRigidBody.AddTorque(100);
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        Debug.Log("TriggerEnter!");
    }

    public void OnTestButton()
    {
        _myRigidBody.AddTorque(100);
    }
}

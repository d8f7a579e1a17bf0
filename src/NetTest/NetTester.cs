/*
 * Marks the app as offline through CheckInternet when a connection attempt reports failure.
 */
using UnityEngine;

public class NetTester : MonoBehaviour
{
    public void OnConnectFailed()
    {
        CheckInternet.SetOffLine();
    }
}

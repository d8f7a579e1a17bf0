/*
 * Converts the assigned path transforms into an array of their world positions, kept in array
 * order, for a path effect.
 */
using UnityEngine;

/// <summary>
/// 可傳送出路經點陣列場景用戶資訊, 用於X Path 特效產生
/// </summary>
public class CoinPath : MonoBehaviour
{
    [Header("[ Path Transforms ]")]
    public Transform[] paths;

    public Vector3[] GetVectors()
    {
        var arrVectors = new System.Collections.Generic.List<Vector3>();
        foreach (var path in paths)
        {
            arrVectors.Add(path.position);
        }
        return arrVectors.ToArray();
    }
}

using UnityEngine;

// The obstacle that flies onto a node when it turns into an obstacle (Node/ANode.ChangeToObstacle).
public class FlyingObstacle : MonoBehaviour
{
    /// <summary>
    /// Called on each take from the pool, replacing the previous obstacle's sprite.
    /// </summary>
    public void SetType(ITEM_TYPE type)
    {
        GetComponent<SpriteRenderer>().sprite = Configure.ObstacleSprite(type);
    }
}

using UnityEngine;

// The power-up icon that flies from a gem to its charged power-up slot.
public class FlyingPowerup : MonoBehaviour
{
    public void SetData(PowerUpData data)
    {
        GetComponent<SpriteRenderer>().sprite = Configure.AbilitySprite(data);
    }
}

using UnityEngine;

// The trail behind a collected item flying to its objective, in the item's colour.
public class FlyingTrailer : MonoBehaviour
{
    public void SetTrailer(Color color)
    {
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
        {
            var main = ps.main;
            main.startColor = color;
        }
    }
}

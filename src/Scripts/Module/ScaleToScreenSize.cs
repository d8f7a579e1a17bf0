/*
 * Stretches this sprite to fill the main orthographic camera's view, scaling width and height
 * independently.
 */
using UnityEngine;

public class ScaleToScreenSize : MonoBehaviour {
    void Start()
    {
        var foo = GetComponent<SpriteRenderer>();
        if (foo == null) return;

        var bgWidth = this.GetComponent<SpriteRenderer>().sprite.bounds.size.x;
        var bgHeight = this.GetComponent<SpriteRenderer>().sprite.bounds.size.y;

        transform.localScale = new Vector3(1, 1, 1);

        var worldHeight = Camera.main.orthographicSize * 2f;

        // Example: orthographic size 5 on a 1080x1920 screen gives 10 by 5.625 world units.
        var worldWidth = worldHeight / Screen.height * Screen.width;

        var rescaledX = worldWidth / bgWidth;
        var rescaledY = worldHeight / bgHeight;

        transform.localScale = new Vector3(rescaledX, rescaledY, 1);
    }
}

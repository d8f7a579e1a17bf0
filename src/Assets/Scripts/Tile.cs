using UnityEngine;

// The board cell under a node: its kind from the board file's "Layout" layer, and the place where the node's item stands.
public class Tile : MonoBehaviour
{
    public TILE_TYPE type;

    /// <summary>
    /// Write-only. ItemPos reads the world position instead, so it also moves with any parent.
    /// </summary>
    public Vector3 LocalPos
    {
        set { transform.localPosition = value; }
    }

    public Vector3 ItemPos
    {
        get { return transform.position; }
    }

    // Only the cells that hold items are drawn.
    public void SetBorder()
    {
        gameObject.SetActive(type == TILE_TYPE.LIGHT_TILE || type == TILE_TYPE.DARK_TILE);
    }

    // The edges against blocked cells are art only: nothing in the match reads them.
    public void SetBlockedBorder()
    {
    }
}

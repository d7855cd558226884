using UnityEngine;

/// <summary>
/// A tile of the gridworld, roughly will constitute pieces of land that become part of game world.
/// </summary>
public class Tile : MonoBehaviour
{
    /// <summary>
    /// Shown only while the mouse is over the tile.
    /// </summary>
    public Transform Highlight;
    public GridManager Manager;
    // We could hypothetically recreate coordinates of the tile on first place after deserialization
    public int X;
    public int Y;

    // Start is called before the first frame update
    void Start()
    {
    }

    private void Update()
    {
        
    }

    public void Lit(bool light)
    {
        Highlight.gameObject.SetActive(light);
    }

    private void OnMouseEnter()
    {
        Lit(true);
        // Reports this tile's grid position to the manager on hover; leaving only removes the
        // highlight.
        Manager.OnMouseHit(X, Y);
    }

    private void OnMouseExit()
    {
        Lit(false);
    }
}

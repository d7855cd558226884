using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A node unit of the network that produces energy for itself or as tribute lower node units that belong to the same
/// network.
/// </summary>
public class ResourceUnit : NodeUnit
{
    public SpriteRenderer Glow;
    public TextMeshProUGUI Text;
    private float rate = 0.2f;

    void Start()
    {
    }

    void Update()
    {
        if (Energy < Capacity())
        {
            // Growth slows as energy nears capacity: at 0 it gains 2 per second, at 9 only 0.2, so
            // capacity is approached but not exceeded.
            Energy += Time.deltaTime * rate * (Capacity() - Energy);
        }

        Text.text = Mathf.Round(Energy).ToString();
    }

    public override List<Vector2Int> RelativeCovers()
    {
        // Covers its own tile plus the six neighbours.
        return GridManager.HexCircle(0).Concat(GridManager.HexCircle(1)).ToList();
    }

    public override bool DestroysOnDisconnect()
    {
        return false;
    }

    protected override void UpdateColor(Color col)
    {
        Glow.color = col;
        Text.color = col;
    }

    public override bool EnergyBuildUsable()
    {
        return false;
    }

    public override int Capacity()
    {
        return 10;
    }
}

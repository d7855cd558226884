/*
 * Base unit that redraws its rounded energy as text every frame, tints its glow and that text
 * together, can pay for building, answers false to DestroysOnDisconnect and holds up to 60 energy.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BaseUnit : NodeUnit
{
    public SpriteRenderer Glow;
    public TextMeshProUGUI Text;

    void Start()
    {
    }

    void Update()
    {
        Text.text = Mathf.Round(Energy).ToString();
    }

    public override List<Vector2Int> RelativeCovers()
    {
        // Rings 0, 1 and 2 give 1 + 6 + 12 = 19 offsets, the full hex of radius two around the
        // unit's tile.
        return GridManager.HexCircle(0).Concat(GridManager.HexCircle(1)).Concat(GridManager.HexCircle(2)).ToList();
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
        return true;
    }

    public override int Capacity()
    {
        return 60;
    }
}

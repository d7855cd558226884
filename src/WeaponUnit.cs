/*
 * Each frame the weapon counts down its fire cooldown and beam time, and while owned with more
 * than 5 energy it tries to shoot. A shot takes, for each enemy network from the grid, its
 * connected node nearest this tile; the first within distance 10 is damaged and lit by the ray for
 * 0.2 seconds, costing 5 energy.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Destroys a field of node units of a different network if they are in distance
/// at a cost of energy and cooldown.
/// </summary>
public class WeaponUnit : NodeUnit
{
    public SpriteRenderer Glow;
    public TextMeshProUGUI Text;
    public LineRenderer Ray;

    private float cooldown;

    private float shine;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        Text.text = Mathf.Round(Energy).ToString();
        if (cooldown > 0)
        {
            cooldown -= Time.deltaTime;
        }

        if (shine > 0)
        {
            shine -= Time.deltaTime;
        }

        if (shine <= 0)
        {
            Ray.gameObject.SetActive(false);
        }
        
        // Energy is spent only when TryFire reports a hit, so 5.5 energy becomes 0.5 and blocks
        // shots while it stays at or below 5.
        if (Energy > 5 && Owner != null && cooldown <= 0 && TryFire())
        {
            Energy -= 5;
        }
    }

    private bool TryFire()
    {
        float range = 10;
        // Set before the search, so a miss also waits 2 seconds instead of rescanning every frame.
        cooldown = 2;
        foreach (var otherNetwork in Grid.GetEnemyNetwork(Owner))
        {
            var nearest = otherNetwork.NearestConnected(PlaceTile);
            if (nearest != null && Grid.Distance(PlaceTile, nearest) < range)
            {
                Ray.gameObject.SetActive(true);
                // The end point is the target's offset from this unit, not its world position.
                Ray.SetPosition(1, nearest.transform.position - transform.position);
                shine = 0.2f;
                otherNetwork.TryDamage(nearest);
                return true;
            }
        }

        return false;
    }

    public override List<Vector2Int> RelativeCovers()
    {
        List<Vector2Int> res = new List<Vector2Int>();
        res.Add(new Vector2Int(0, 0));
        res.Add(new Vector2Int(1, 0));
        res.Add(new Vector2Int(-1, 1));
        res.Add(new Vector2Int(0, -1));
        return res;
    }

    public override bool DestroysOnDisconnect()
    {
        return true;
    }

    protected override void UpdateColor(Color col)
    {
        Glow.color = col;
        Text.color = col;
        Ray.startColor = col;
        Ray.endColor = col;
    }

    public override bool EnergyBuildUsable()
    {
        return false;
    }

    public override int Capacity()
    {
        return 15;
    }
}

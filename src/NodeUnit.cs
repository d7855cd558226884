using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Base class for all nodes for the graph that constitutes network, grows autonomously from energy surplus, can be
/// destroyed in amanner defined by the perks of the releavant modules.
/// </summary>
public abstract class NodeUnit : MonoBehaviour
{
    // Units itself
    public Tile PlaceTile;
    public Network Owner;
    public GridManager Grid;

    /// <summary>
    /// Set by ConnectInfluence when a different network touches an owned unit; cleared on every
    /// ownership change.
    /// </summary>
    private Network Interloper;
    public float Energy;

    public abstract List<Vector2Int> RelativeCovers();
    public abstract bool DestroysOnDisconnect();
    public abstract int Capacity();
    public abstract bool EnergyBuildUsable();

    protected abstract void UpdateColor(Color col);

    void Start()
    {
    }

    void FixedUpdate()
    {
        float rate = 1.0f;
        float drainFactor = 5.0f;
        float threshold = 0.1f;
        if (Interloper != null)
        {
            bool gotPayed = false;
            float energyAmount = rate * Time.fixedDeltaTime;

            // Pulse speed scales with drained energy, e.g. Capacity 10, Energy 10 gives no pulse;
            // Energy 2 gives frequency 3.2 rad/s.
            UpdateColor(Color.Lerp(Owner.Col, Interloper.Col,
                (Mathf.Sin(Time.time * 4.0f * ((Capacity() - Energy) / Capacity()))  + 1) / 2));

            // Each fixed step the interloper pays rate*dt from its build energy near this tile;
            // the unit loses five times that, e.g. 0.02 paid drains 0.1.
            if (Interloper.TryDrawBuildEnergy(energyAmount, PlaceTile))
            {
                Energy -= energyAmount * drainFactor;
                gotPayed = true;
            }

            // Takeover needs a payment this step and energy under 10% of capacity, so a unit
            // already low is only taken while drain continues.
            if (gotPayed && Energy < Capacity() * threshold)
            {
                ForceOwner(Interloper);
            }
        }
    }

    /// <summary>
    /// Change the ownership over the unit, if the unit has no owner. Otherwise do an eager invasion.
    /// </summary>
    public void ConnectInfluence(Network inf)
    {
        // An unowned unit is claimed at once; the current owner reconnecting changes nothing.
        if (Owner == null)
        {
            ForceOwner(inf);
        } else if (inf != Owner)
        {
            Interloper = inf;
        }
    }

    public void ClearOwner()
    {
        Owner = null;
        Interloper = null;
        UpdateColor(Color.white);
    }

    public void ForceOwner(Network net)
    {
        Network prev = Owner;
        // Before handing over, the previous owner damages every tile within hex radius 2 of each
        // covered tile, so a captured unit leaves a ring of damage behind.
        if (Owner != null)
        {
            foreach (var localPos in RelativeCovers())
            {
                foreach (var otherPos in GridManager.HexCircle(0).Concat(GridManager.HexCircle(1)).Concat(GridManager.HexCircle(2)))
                {
                    prev.TryDamage(Grid.GetTile(PlaceTile.X + localPos.x + otherPos.x, PlaceTile.Y + localPos.y + otherPos.y));
                }
            }
        }
        
        Owner = net;
        if (net == null)
        {
            UpdateColor(Color.white);
        }
        else
        {
            // Owner is assigned before ConnectUnit so the network sees itself as owner when it
            // registers the unit.
            net.ConnectUnit(this);
            UpdateColor(net.Col);
        }
        // Cleared last so a takeover from FixedUpdate stops the drain on the next step.
        Interloper = null;
    }
}

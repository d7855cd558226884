/*
 * Grows a coloured tree of vertices over board tiles, each new vertex joined to one existing
 * neighbour by a link, and shares energy among the units attached to it. Vertices start at
 * PlaceRootVertex and are added through TryPlaceVertex, which may charge build energy through
 * TryDrawBuildEnergy; each new vertex calls GridManager.NewConnect so units covering that tile
 * receive ConnectInfluence. FixedUpdate moves energy toward an equal fill ratio across units, and
 * TryDamage cuts a vertex with everything grown from it, then drops units no longer covered.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Network : MonoBehaviour
{
    [SerializeField]
    public GameObject VertexPrefab;
    [SerializeField]
    public GameObject LinkPrefab;
    [SerializeField]
    public GameObject DeathParticlePrefab;

    public GridManager Grid;

    public Color Col;

    private float transferRate = 3f;

    private List<(Tile, Transform)> vertices;
    /// <summary>
    /// Each link holds its sprite, the parent vertex's tile and the child tile it was made for.
    /// </summary>
    private List<(Transform, Tile, Tile)> links;
    private List<NodeUnit> units;

    private void Awake()
    {
        vertices = new List<(Tile, Transform)>();
        links = new List<(Transform, Tile, Tile)>();
        units = new List<NodeUnit>();
    }

    /// <summary>
    /// Fill ratio is energy / (capacity + 0.2); each unit moves by (average ratio - own ratio) x 3
    /// per second. The gaps sum to zero, so total energy is kept. For two 60-capacity units at 60
    /// and 0, ratios are about 0.997 and 0, so each moves about 1.5 energy per second. With no
    /// units the loop does not run.
    /// </summary>
    private void FixedUpdate()
    {
        List<float> rates = units.Select((unit) => unit.Energy / (unit.Capacity() + 0.2f)).ToList();
        float avg = rates.Sum()/rates.Count;

        for(int i = 0; i < units.Count; i++)
        {
            units[i].Energy += (avg - rates[i]) * transferRate * Time.fixedDeltaTime;
        }
    }

    public bool TileInNetwork(Tile t)
    {
        return TileInNetwork(t, out _);
    }

    /// <summary>
    /// Linear search; index is 0 on a miss, so read it only when the result is true.
    /// </summary>
    public bool TileInNetwork(Tile t, out int index)
    {
        for (int i = 0; i < vertices.Count; i++)
        {
            if (vertices[i].Item1 == t)
            {
                index = i;
                return true;
            }
        }
        index = 0;
        return false;
    }
    public bool CurrentlyDead()
    {
        return vertices.Count == 0;
    }

    /// <summary>
    /// A new vertex must touch one or two of this network's vertices and none of a rival's; with
    /// three or more own neighbours it is refused. Energy is drawn last, so a refused tile costs
    /// nothing.
    /// </summary>
    public void TryPlaceVertex(Tile t, bool costs)
    {
        if (TileInNetwork(t))
        {
            return;
        }
        foreach (Network n in Grid.GetEnemyNetwork(this))
        {
            if (n.TileInNetwork(t))
            {
                return;
            }
        }


        List<int> candidates = new List<int>();
        foreach (Tile n in Grid.Neighbours(t))
        {
            if (TileInNetwork(n, out int i))
            {
                candidates.Add(i);
            }
        }
        if (candidates.Count == 0)
        {
            return;
        }
        if (candidates.Count >= 3)
        {
            return;
        }
        if (costs && !TryDrawBuildEnergy(1, t))
        {
            return;
        }

        SpawnVertex(t);
        // Linked only to the first adjacent vertex found, so each vertex has one parent and the
        // network stays a tree; Count - 1 is the vertex just appended.
        SpawnLink(candidates[0], vertices.Count - 1);
    }

    public void PlaceRootVertex(Tile t)
    {
        SpawnVertex(t);
    }

    public void ConnectUnit(NodeUnit unit)
    {
        units.Add(unit);
    }

    /// <summary>
    /// Returns null when the network has no vertices; on equal distances the earlier vertex wins.
    /// </summary>
    public Tile NearestConnected(Tile t)
    {
        float minDist = float.MaxValue;
        Tile returnTile = null;
        foreach((Tile, Transform) p in vertices)
        {
            Tile vertex = p.Item1;
            float d = Grid.Distance(t, vertex);
            if (d < minDist)
            {
                minDist = d;
                returnTile = vertex;
            }
        }
        return returnTile;
    }

    /// <summary>
    /// Walks links breadth first from the hit vertex, collecting each child and the link to it,
    /// plus the hit vertex's own parent link; hitting the root removes the whole network.
    /// </summary>
    public void TryDamage(Tile t)
    {
        if (TileInNetwork(t, out int i))
        {

            //Find all vertices for network death
            List<int> affectedVertices = new List<int> { i };

            List<int> affectedLinks = new List<int>();

            List<Tile> fringe = new List<Tile>();
            fringe.Add(vertices[i].Item1);

            while (fringe.Count > 0)
            {
                Tile current = fringe[0];
                fringe.RemoveAt(0);
                for (int j = 0; j < links.Count; j++)
                {
                    if (vertices[i].Item1 == links[j].Item3)
                    {
                        affectedLinks.Add(j);
                    }
                    if (current == links[j].Item2)
                    {
                        fringe.Add(links[j].Item3);
                        TileInNetwork(links[j].Item3, out int childIndex);
                        affectedVertices.Add(childIndex);
                        affectedLinks.Add(j);
                    }
                }
            }


            // Removes from the highest index down, so indices collected above still point at the
            // same vertices.
            for (int j = vertices.Count - 1; j >= 0; j--)
            {
                if (affectedVertices.Contains(j))
                {
                    Destroy(vertices[j].Item2.gameObject);
                    vertices.RemoveAt(j);
                }
            }


            // A unit stays only if at least one of its covered tiles is still a vertex; off-board
            // cover tiles come back as null and never match.
            for (int j = units.Count - 1; j >= 0; j--)
            {
                NodeUnit u = units[j];
                bool alive = false;
                foreach (Vector2Int p in u.RelativeCovers())
                {
                    if (TileInNetwork(Grid.GetTile(u.PlaceTile.X + p.x, u.PlaceTile.Y + p.y)))
                    {
                        alive = true;
                    }
                }
                if (!alive)
                {
                    u.ClearOwner();
                    units.RemoveAt(j);
                }
            }


            for (int j = links.Count - 1; j >= 0; j--)
            {
                if (affectedLinks.Contains(j))
                {
                    var main = Instantiate(DeathParticlePrefab, links[j].Item1.transform.position, links[j].Item1.transform.rotation).GetComponent<ParticleSystem>().main;
                    main.startColor = Col;
                    Destroy(links[j].Item1.gameObject);
                    links.RemoveAt(j);
                }
            }
        }
    }

    /// <summary>
    /// The nearest usable unit holding at least amount pays all of it; the cost is never split
    /// across units, and nothing is charged on false.
    /// </summary>
    public bool TryDrawBuildEnergy(float amount, Tile place)
    {
        List<NodeUnit> energyUnits = units.OrderBy((unit) => Grid.Distance(place, unit.PlaceTile)).Where((unit) => unit.EnergyBuildUsable() && unit.Energy >= amount).ToList();
        if (energyUnits.Count == 0)
        {
            return false;
        }
        energyUnits[0].Energy -= amount;
        return true;
    }

    private void SpawnLink(int a, int b)
    {
        Vector3 start = vertices[a].Item1.transform.position;
        Vector3 pos = start + (vertices[b].Item1.transform.position - start) * 0.5f;
        // Placed at the midpoint of the two vertices and rotated about z so it points from a to b.
        GameObject linkObj = Instantiate(LinkPrefab, pos, Quaternion.Euler(0, 0, Vector3.SignedAngle(Vector3.right, pos - start, Vector3.forward)));
        linkObj.transform.parent = transform;
        links.Add((linkObj.transform, vertices[a].Item1, vertices[b].Item1));

        linkObj.transform.GetComponent<SpriteRenderer>().color = Col;
    }

    private void SpawnVertex(Tile t)
    {
        // Set one unit along negative z from the tile, then NewConnect lets units covering this
        // tile attach.
        GameObject vertexObj = Instantiate(VertexPrefab, t.transform.position - Vector3.forward, Quaternion.identity);
        vertexObj.transform.parent = transform;
        vertices.Add((t, vertexObj.transform));

        vertexObj.transform.GetComponent<SpriteRenderer>().color = Col;

        Grid.NewConnect(t.X, t.Y, this);
    }
}

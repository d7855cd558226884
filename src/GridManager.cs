/*
 * Builds a hex board of tiles addressed by axial coordinates and offers a colour menu. Once a
 * colour is picked, it generates the level: the player's network at the centre, a first rival
 * network, randomly placed rival networks with bases, resources and weapons, and scattered
 * resources. The tiles array and the units and networks lists are shared by all placement and
 * range checks, and every unit and network is made through SpawnUnit or PlaceStartingNetwork so
 * those lists stay complete. Start must run before OnColorPicked, because generation indexes tiles
 * made by SpawnTiles. Mouse input then extends ReportingNetwork by clicking or dragging, or builds
 * a weapon while Left Shift is held.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class GridManager : MonoBehaviour
{
    [SerializeField]
    public int HorizontalSpan;
    [SerializeField]
    public int VerticalSpan;
    [SerializeField]
    public GameObject TilePrefab;
    [SerializeField]
    public GameObject NetworkPrefab;
    [SerializeField]
    public GameObject ResourcePrefab;
    [SerializeField]
    public GameObject BasePrefab;
    [SerializeField]
    public GameObject WeaponPrefab;

    /// <summary>
    /// Index into Colors, set by OnColorPicked; the player's network takes Colors[PlayerColor].
    /// </summary>
    public int PlayerColor;
    [SerializeField]
    public List<Color> Colors;
    [SerializeField]
    public Transform Tutorial;
    [SerializeField]
    public List<TutorialBanner> TutorialPoints;
    [SerializeField]
    public CameraControl Camera;

    [SerializeField]
    public Transform Menu;
    [SerializeField]
    public GameObject ColorButtonPrefab;

    /// <summary>
    /// The player's network, null until GenerateLevel runs, so clicks do nothing while the menu is
    /// shown.
    /// </summary>
    public Network ReportingNetwork;
    public Transform FocusCursor;

    /// <summary>
    /// Cells outside the InBounds shape stay null, so index it only with coordinates that pass
    /// InBounds.
    /// </summary>
    private Tile[,] tiles;
    private List<NodeUnit> units;
    private List<Network> networks;

    /// <summary>
    /// Last tile reported through OnMouseHit; it is not cleared when the pointer leaves the board.
    /// </summary>
    private Tile mouseTile;
    private bool mouseDown;
    private bool mouseFocus;

    void Start()
    {
        tiles = new Tile[HorizontalSpan, VerticalSpan];
        units = new List<NodeUnit>();
        networks = new List<Network>();
        mouseTile = null;
        mouseDown = false;
        mouseFocus = false;

        FocusCursor.gameObject.SetActive(false);

        SpawnTiles();
        SetColorMenu();
    }

    void Update()
    {
        // The press acts on the tile under the pointer at once; while the button stays down,
        // OnMouseHit acts on each further tile, so dragging paints a path.
        if (Input.GetMouseButtonDown(0))
        {
            mouseDown = true;
            if (mouseTile != null)
            {
                MouseActivate(mouseTile.X, mouseTile.Y);
            }
        }
        if (Input.GetMouseButtonUp(0))
        {
            mouseDown = false;
        }

        // Holding Left Shift switches clicks from placing vertices to building weapons and shows
        // the focus cursor.
        if (Input.GetKeyDown(KeyCode.LeftShift))
        {
            mouseFocus = true;
            FocusCursor.gameObject.SetActive(true);
            if (mouseTile != null)
            {
                FocusCursor.position = mouseTile.transform.position - Vector3.forward;
            }
        }
        if (Input.GetKeyUp(KeyCode.LeftShift))
        {
            mouseFocus = false;
            FocusCursor.gameObject.SetActive(false);
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// Lays buttons on a grid 3 units apart, wrapping after Colors.Count / 2 per row; six colours
    /// give two rows of three, and with one colour Count / 2 is 0, so each button starts a new row.
    /// </summary>
    public void SetColorMenu()
    {
        int hSpan = 3;
        int vSpan = 3;
        int currentH = 0;
        int currentV = 0;

        foreach (Color col in Colors)
        {
            GameObject colorButtonObj = Instantiate(ColorButtonPrefab, Menu.position + new Vector3(currentH * hSpan, -currentV * vSpan, 0), Quaternion.identity);
            colorButtonObj.GetComponent<Image>().color = col;
            // The lambda looks the colour up again by IndexOf, so duplicate colours in the list
            // all pick the first matching index.
            colorButtonObj.GetComponent<Button>().onClick.AddListener(() => OnColorPicked(Colors.IndexOf(col)));
            colorButtonObj.transform.parent = Menu;
            currentH++;

            if(currentH >= Colors.Count/2)
            {
                currentH = 0;
                currentV++;
            }
        }
    }

    /// <summary>
    /// Level generation happens here rather than in Start, so nothing but tiles exists until a
    /// colour is chosen.
    /// </summary>
    public void OnColorPicked(int colorIndex)
    {
        PlayerColor = colorIndex;
        Tutorial.gameObject.SetActive(true);
        Menu.gameObject.SetActive(false);
        Camera.Movable = true;
        GenerateLevel();
    }

    /// <summary>
    /// Returns null for coordinates outside the board shape instead of indexing the array.
    /// </summary>
    public Tile GetTile(int x, int y)
    {
        return InBounds(x, y) ? tiles[x, y] : null;
    }

    /// <summary>
    /// Every registered network except self, including ones whose vertices have all been destroyed.
    /// </summary>
    public List<Network> GetEnemyNetwork(Network self)
    {
        return networks.Where((n) => n != self).ToList();
    }

    /// <summary>
    /// Expects coordinates of an existing tile, since tiles is indexed with no bounds check.
    /// </summary>
    public void OnMouseHit(int x, int y)
    {

        mouseTile = tiles[x, y];
        if (mouseDown)
        {
            MouseActivate(x, y);
        }

        if (mouseFocus)
        {

            FocusCursor.position = tiles[x, y].transform.position - Vector3.forward;
            // Transparent when a unit lies within 3 world units (no building there), opaque white
            // on a tile of the player's network, half transparent elsewhere.
            FocusCursor.GetComponent<SpriteRenderer>().color = InRangeOfUnits(x,y, 3f) ? new Color(1, 1, 1, 0) : (ReportingNetwork != null && ReportingNetwork.TileInNetwork(tiles[x, y]) ? Color.white : new Color(1, 1, 1, 0.5f));
        }
        
    }

    /// <summary>
    /// In focus mode a weapon is built only if the tile is in the player's network and clear of
    /// units; energy is drawn last, so a failed check costs nothing. Otherwise one vertex is added,
    /// paying build energy.
    /// </summary>
    private void MouseActivate(int x, int y)
    {
        if (ReportingNetwork != null)
        {
            if (mouseFocus)
            {
                if (ReportingNetwork.TileInNetwork(tiles[x, y]) && !InRangeOfUnits(x, y, 3f) && ReportingNetwork.TryDrawBuildEnergy(10f, tiles[x, y]))
                {
                    SpawnUnit(WeaponPrefab, x, y).ForceOwner(ReportingNetwork);
                }
            }
            else
            {
                ReportingNetwork.TryPlaceVertex(tiles[x, y], true);
            }
        }
    }

    /// <summary>
    /// Lets every network try to cut itself at this tile; only a network owning a vertex there is
    /// affected.
    /// </summary>
    private void DamageEvent(int x, int y)
    {
        foreach(Network n in networks)
        {
            n.TryDamage(tiles[x, y]);
        }

    }

    /// <summary>
    /// World distance between tile centres; the layout puts all six neighbours exactly 1 apart, for
    /// example (1,-1) sits at offset (0.5, -0.866), so thresholds like 3f mean about three hex
    /// steps.
    /// </summary>
    public float Distance(Tile a, Tile b)
    {
        return Vector3.Distance(a.transform.position, b.transform.position);
    }

    public List<Tile> Neighbours(Tile t)
    {
        return Neighbours(t.X, t.Y);
    }

    /// <summary>
    /// A rectangle with two opposite corners cut off by the x + y limits; with both spans 10, x + y
    /// must lie in 5..15, so (0,0) and (9,9) are out and (0,5) is in.
    /// </summary>
    public bool InBounds(int x, int y)
    {
        return x >= 0 && y >= 0 && x < HorizontalSpan && y < VerticalSpan && x + y >= HorizontalSpan/2 && x + y <= HorizontalSpan + VerticalSpan/2;
    }


    /// <summary>
    /// The six axial neighbours, with any outside the board dropped, so edge tiles return fewer.
    /// </summary>
    public List<Tile> Neighbours(int x, int y)
    {
        List<Vector2Int> neighbours = new List<Vector2Int>();
        neighbours.Add(new Vector2Int(x + 1, y));
        neighbours.Add(new Vector2Int(x - 1, y));
        neighbours.Add(new Vector2Int(x, y + 1));
        neighbours.Add(new Vector2Int(x, y - 1));
        neighbours.Add(new Vector2Int(x + 1, y - 1));
        neighbours.Add(new Vector2Int(x - 1, y + 1));

        return neighbours.Where((p) => InBounds(p.x, p.y)).Select((p) => tiles[p.x, p.y]).ToList();
    }

    /// <summary>
    /// Offsets at hex distance r: 1 for r 0, the 6 neighbours for r 1 and all 12 distance-two
    /// offsets for r 2. Larger odd r scales the 6 neighbours by r; larger even r scales the 12 by r
    /// / 2, so r 14 gives 12 points such as (14,0) and (7,7), not the whole ring.
    /// </summary>
    public static List<Vector2Int> HexCircle(int r)
    {
        List<Vector2Int> adjacency = new List<Vector2Int>{
            new Vector2Int(1, 0), new Vector2Int(-1, 0), new Vector2Int(0, 1), new Vector2Int(0, -1), new Vector2Int(1, -1), new Vector2Int(-1, 1)
        };

        List<Vector2Int> nextcircle = new List<Vector2Int>{
            new Vector2Int(2, 0), new Vector2Int(1, 1), new Vector2Int(0, 2), new Vector2Int(-2, 0), new Vector2Int(-1, -1), new Vector2Int(0, -2),
            new Vector2Int(2, -1), new Vector2Int(2, -2), new Vector2Int(1, -2), new Vector2Int(-2, 1), new Vector2Int(-2, 2), new Vector2Int(-1, 2)
        };

        if(r == 0)
        {
            return new List<Vector2Int> { new Vector2Int(0, 0) };
        } else if(r == 1)
        {
            return adjacency;
        } else if(r == 2)
        {
            return nextcircle;
        }

        return r % 2 == 1 ? adjacency.Select((s) => s * r).ToList() : nextcircle.Select((s) => s * (r/2)).ToList();
    }

    /// <summary>
    /// Picks one offset from HexCircle(r) and adds one drawn from rings 0 to span pooled together,
    /// so each pooled entry is equally likely and the result lies between r - span and r + span hex
    /// steps from the origin.
    /// </summary>
    public static Vector2Int RandomInAnnulus(int r, int span)
    {
        List<Vector2Int> rcircle = HexCircle(r);
        List<Vector2Int> innerCircles = new List<Vector2Int>();
        for(int i = 0; i <= span; i++)
        {
            innerCircles.AddRange(HexCircle(i));
        }

        Vector2Int pr = rcircle[Random.Range(0, rcircle.Count)];
        Vector2Int ps = innerCircles[Random.Range(0, innerCircles.Count)];

        return pr + ps;
    }

    /// <summary>
    /// Called for each new vertex; every unit whose covered offsets, added to its tile, hit (x, y)
    /// gets ConnectInfluence once per matching offset.
    /// </summary>
    public void NewConnect(int x, int y, Network net)
    {
        foreach (NodeUnit unit in units)
        {
            foreach(Vector2Int p in unit.RelativeCovers())
            {
                if(unit.PlaceTile.X + p.x == x && unit.PlaceTile.Y + p.y == y)
                {
                    unit.ConnectInfluence(net);
                }
            }
        }
    }

    /// <summary>
    /// Registers the unit in units before returning, so later InRangeOfUnits checks see it at once;
    /// PlaceTile and Grid are assigned after Instantiate, so the unit's Awake runs before they are
    /// set.
    /// </summary>
    private NodeUnit SpawnUnit(GameObject unitPrefab, int x, int y)
    {
        GameObject unit = Instantiate(unitPrefab, tiles[x, y].transform.position + Vector3.forward * -2, Quaternion.identity);
        unit.transform.parent = transform;
        NodeUnit nodeUnit = unit.GetComponent<NodeUnit>();
        nodeUnit.PlaceTile = tiles[x, y];
        units.Add(nodeUnit);
        nodeUnit.Grid = this;
        return nodeUnit;
    }

    /// <summary>
    /// Tile (i, j) goes at (i + j cos 60°, j sin 60°), and rootPos shifts the whole parallelogram
    /// so its centre lands on this object; the shape test matches InBounds, so a tile exists
    /// exactly where InBounds is true.
    /// </summary>
    private void SpawnTiles()
    {
        float xoff = Mathf.Cos(Mathf.PI / 3);
        float yoff = Mathf.Sin(Mathf.PI / 3);

        Vector3 rootPos = transform.position - new Vector3((HorizontalSpan - 1) / 2f + xoff * (VerticalSpan - 1) / 2f, yoff * (VerticalSpan - 1) / 2f, 0);

        for (int i = 0; i < HorizontalSpan; i++)
        {
            for (int j = 0; j < VerticalSpan; j++)
            {
                if (i + j >= HorizontalSpan/2 && i + j <= HorizontalSpan + VerticalSpan / 2)
                {
                    GameObject tileObj = Instantiate(TilePrefab, rootPos + new Vector3(i + xoff * j, yoff * j, 0), Quaternion.identity);
                    tileObj.transform.parent = transform;
                    tiles[i, j] = tileObj.GetComponent<Tile>();
                    tiles[i, j].Manager = this;
                    tiles[i, j].X = i;
                    tiles[i, j].Y = j;
                }
            }
        }
    }

    /// <summary>
    /// Uses fixed offsets from the board centre, so the spans must be large enough for them, and
    /// TutorialPoints needs at least three entries.
    /// </summary>
    private void GenerateLevel()
    {
        ReportingNetwork = PlaceStartingNetwork(HorizontalSpan / 2, VerticalSpan / 2, Colors[PlayerColor], true);
        NodeUnit resource1 = SpawnUnit(ResourcePrefab, HorizontalSpan / 2 - 8, VerticalSpan / 2 + 12);

        TutorialPoints[0].Unit = resource1;
        TutorialPoints[0].Net = ReportingNetwork;

        // Assumes six colours; otherCols holds the five indices the player did not pick, and
        // colCursor cycles through them.
        List<int> otherCols = Enumerable.Range(0, 6).Where((n) => n != PlayerColor).ToList();
        int colCursor = 0;
        Network netB = PlaceStartingNetwork(HorizontalSpan / 2 + 25, VerticalSpan / 2 + 14, Colors[otherCols[colCursor]], false);
        NodeUnit resource2 = SpawnUnit(ResourcePrefab, HorizontalSpan / 2 + 15, VerticalSpan / 2 + 11);
        SpawnExtension(netB, tiles[HorizontalSpan / 2 + 25, VerticalSpan / 2 + 14], resource2.PlaceTile);

        TutorialPoints[1].Unit = resource2;
        TutorialPoints[1].Net = ReportingNetwork;
        TutorialPoints[2].Net = netB;

        //Network gen
        int networkSafeRange = 30;
        for (int i = 0; i < 100; i++)
        {
            // Random.Range with ints excludes the upper bound, so sites fall in 10..HorizontalSpan
            // - 21 and 10..VerticalSpan - 21.
            int xr = Random.Range(10, HorizontalSpan - 20);
            int yr = Random.Range(10, VerticalSpan - 20);
            if (InBounds(xr, yr) && !InRangeOfUnits(xr, yr, networkSafeRange))
            {
                Network currentNet = PlaceStartingNetwork(xr, yr, Colors[otherCols[colCursor]], false);
                colCursor++;
                if (colCursor >= otherCols.Count)
                {
                    colCursor = 0;
                }

                // Random.Range(0, 3) gives 0 to 2 extra bases; 100 tries bound the loop when sites
                // keep failing.
                int bases = Random.Range(0, 3);
                List<Tile> basePlace = new List<Tile> { tiles[xr, yr] };
                for (int j = 0; j < 100; j++)
                {
                    if(bases == 0)
                    {
                        break;
                    }

                    Vector2Int pr = new Vector2Int(xr, yr) + RandomInAnnulus(15, 10);
                    // The annulus puts a base 5 to 25 steps from the root, always within 30 world
                    // units of the root's own base, so that tile is whitelisted or the root would
                    // block every placement.
                    if (InBounds(pr.x, pr.y) && !InRangeOfUnits(pr.x, pr.y, networkSafeRange, new List<Tile> { tiles[xr, yr] }))
                    {
                        NodeUnit newBase = SpawnUnit(BasePrefab, pr.x, pr.y);
                        SpawnExtension(currentNet, tiles[xr, yr], newBase.PlaceTile);
                        basePlace.Add(tiles[pr.x, pr.y]);
                        bases--;
                    }
                }

                // basePlace begins with the root tile, so the network's starting base also gets
                // resources and weapons.
                foreach(Tile base_t in basePlace)
                {
                    int resources = Random.Range(1, 4);
                    List<Tile> unitPlace = new List<Tile>();
                    for (int j = 0; j < 100; j++)
                    {
                        if (resources == 0)
                        {
                            break;
                        }

                        Vector2Int pr = new Vector2Int(base_t.X, base_t.Y) + RandomInAnnulus(14, 4);
                        // Resources go 10 to 18 steps from their base and at least 12 world units
                        // from any unit, weapons 5 to 11 steps out and at least 5 away; counts are
                        // 1 to 3 and 1 to 2.
                        if (InBounds(pr.x, pr.y) && !InRangeOfUnits(pr.x, pr.y, 12f))
                        {
                            NodeUnit newResource = SpawnUnit(ResourcePrefab, pr.x, pr.y);
                            unitPlace.Add(newResource.PlaceTile);
                            resources--;
                        }
                    }

                    int weapons = Random.Range(1, 3);
                    for (int j = 0; j < 100; j++)
                    {
                        if (weapons == 0)
                        {
                            break;
                        }

                        Vector2Int pr = new Vector2Int(base_t.X, base_t.Y) + RandomInAnnulus(8, 3);
                        if (InBounds(pr.x, pr.y) && !InRangeOfUnits(pr.x, pr.y, 5f))
                        {
                            NodeUnit newWeapon = SpawnUnit(WeaponPrefab, pr.x, pr.y);
                            unitPlace.Add(newWeapon.PlaceTile);
                            weapons--;
                        }
                    }

                    // Links every resource and weapon placed for this base to it with a random
                    // path of vertices.
                    foreach(Tile unit_t in unitPlace)
                    {
                        SpawnExtension(currentNet, base_t, unit_t);
                    }
                }
                
                
            }
        }

        // Last, up to 100 lone resources anywhere on the board, each at least 12 world units from
        // every unit.
        for (int i = 0; i < 100; i++)
        {
            int xr = Random.Range(0, HorizontalSpan);
            int yr = Random.Range(0, VerticalSpan);
            if (InBounds(xr, yr) && !InRangeOfUnits(xr, yr, 12f))
            {
                SpawnUnit(ResourcePrefab, xr, yr);
            }
        }
    }

    /// <summary>
    /// True as soon as any unit not standing on a whitelisted tile is strictly closer than distance
    /// in world units.
    /// </summary>
    private bool InRangeOfUnits(int x, int y, float distance, List<Tile> whitelist = null)
    {
        if(whitelist == null)
        {
            whitelist = new List<Tile>();
        }

        Tile t = tiles[x, y];
        bool outcome = false;
        foreach (NodeUnit u in units)
        {
            if (Distance(t, u.PlaceTile) < distance && !whitelist.Contains(u.PlaceTile))
            {
                outcome = true;
                break;
            }
        }

        return outcome;
    }

    private Network PlaceStartingNetwork(int x, int y, Color col, bool basicNet)
    {


        // Added to networks before any vertex is placed, so rival networks already see its tiles
        // as taken.
        Network network = Instantiate(NetworkPrefab, tiles[x, y].transform.position, Quaternion.identity).GetComponent<Network>();
        network.Grid = this;
        networks.Add(network);

        // Col must be set before the root vertex, since SpawnVertex tints the vertex with it.
        network.Col = col;
        network.PlaceRootVertex(tiles[x, y]);

        if (basicNet)
        {
            // Three straight arms of five vertices along three of the six axial directions, placed
            // free of cost; each arm runs outward so every new vertex touches the one before it.
            List<Vector2Int> basic = new List<Vector2Int>();
            basic.Add(new Vector2Int(1, 0));
            basic.Add(new Vector2Int(2, 0));
            basic.Add(new Vector2Int(3, 0));
            basic.Add(new Vector2Int(4, 0));
            basic.Add(new Vector2Int(5, 0));

            basic.Add(new Vector2Int(0, -1));
            basic.Add(new Vector2Int(0, -2));
            basic.Add(new Vector2Int(0, -3));
            basic.Add(new Vector2Int(0, -4));
            basic.Add(new Vector2Int(0, -5));

            basic.Add(new Vector2Int(-1, 1));
            basic.Add(new Vector2Int(-2, 2));
            basic.Add(new Vector2Int(-3, 3));
            basic.Add(new Vector2Int(-4, 4));
            basic.Add(new Vector2Int(-5, 5));

            foreach(Vector2Int b in basic)
            {
                network.TryPlaceVertex(tiles[x + b.x, y + b.y], false);
            }
        }

        // The base is spawned after the vertices, so NewConnect calls made while placing them do
        // not include it.
        NodeUnit baseUnit = SpawnUnit(BasePrefab, x, y);
        baseUnit.Energy = 40;
        baseUnit.ForceOwner(network);

        return network;
    }

    /// <summary>
    /// Repeats random walks from `from` toward `to`, each step to a random neighbour strictly
    /// closer in world distance, placing vertices as it goes; placements can fail, so walks repeat
    /// until `to` joins the network or 100 walks pass, each at most 100 steps.
    /// </summary>
    private void SpawnExtension(Network network, Tile from, Tile to)
    {
        for (int j = 0; !network.TileInNetwork(to) && j < 100; j++)
        {
            Tile cursor = from;
            for (int i = 0; cursor != to && i < 100; i++)
            {
                List<Tile> candidates = Neighbours(cursor).Where((t) => InBounds(t.X, t.Y) && Distance(t, to) < Distance(cursor, to)).ToList();
                cursor = candidates[Random.Range(0, candidates.Count)];
                network.TryPlaceVertex(cursor, false);
            }
        }
    }

    
}

/*
 * Plays the game end to end through the same text commands the program accepts, such as pointer
 * moves, mouse and key presses, colour buttons and frame waits, and then inspects the scene
 * objects to check the results. Each test gets a new instance, so the constructor resets the
 * engine, seeds the random generator and rebuilds the scene every time. The helpers turn grid
 * coordinates into world positions taken from the tiles' transforms, and they query the engine's
 * live objects to find units, sprites and banners. Engine is reached through static calls, so the
 * assembly attribute keeps tests from running in parallel and sharing that state.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the scene as the program does, with a seeded level, and plays it through the
/// program's own commands. In this level resource 1 is at (42, 62), resource 2 at (65, 61), net B's
/// root at (75, 64) and its vertices next to resource 2 at (65, 61) and (66, 61).
/// </summary>
public class GameTests
{
    /// <summary>
    /// Drag path from (45, 56) up to (43, 61); its last tile touches resource 1, because (43, 61)
    /// plus the neighbour offset (-1, +1) gives (42, 62).
    /// </summary>
    private static readonly (int X, int Y)[] ToResource1 = { (45, 56), (45, 57), (45, 58), (45, 59), (45, 60), (44, 61), (43, 61) };
    // Up from the right arm's end, then along row 59 to (67, 59), near net B's (66, 61) and clear
    // of resource 2's cover.
    private static readonly (int X, int Y)[] TowardNetB = Line(55, 51, 0, 1, 9).Concat(Line(56, 59, 1, 0, 12)).ToArray();

    /// <summary>
    /// The grid built by this test's own constructor run; no other test shares it.
    /// </summary>
    private readonly GridManager grid;

    /// <summary>
    /// The order matters: the engine is reset before anything is built, and the seed is set before
    /// Build, so every test gets the same level. The single frame after Build lets the tests start
    /// from the scene as it stands after its first frame.
    /// </summary>
    public GameTests()
    {
        Engine.Reset();
        Random.InitState(7);
        grid = Scene.Build();
        Engine.Frame();
    }

    /// <summary>
    /// Tutorial points 0, 1 and 2 stand for resource 1, resource 2 and net B, in that order.
    /// </summary>
    private NodeUnit Resource1 => grid.TutorialPoints[0].Unit;
    private NodeUnit Resource2 => grid.TutorialPoints[1].Unit;
    private Network NetB => grid.TutorialPoints[2].Net;

    /// <summary>
    /// Returns n tiles from (x, y), moving by (dx, dy) at each step. For example, Line(52, 50, 1,
    /// 0, 4) gives (52, 50) through (55, 50), and n of 0 gives an empty array.
    /// </summary>
    private static (int X, int Y)[] Line(int x, int y, int dx, int dy, int n)
    {
        return Enumerable.Range(0, n).Select((i) => (x + dx * i, y + dy * i)).ToArray();
    }

    /// <summary>
    /// Runs the commands one by one in the order given, and throws away their printed output.
    /// </summary>
    private static void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            Program.Execute(line, TextWriter.Null);
        }
    }

    /// <summary>
    /// Aims the pointer at the centre of the tile in world units. The invariant culture makes sure
    /// the numbers are written with a '.' decimal point whatever the machine's culture.
    /// </summary>
    private string Point(int x, int y)
    {
        Vector3 p = grid.GetTile(x, y).transform.position;
        return string.Format(CultureInfo.InvariantCulture, "point {0} {1}", p.x, p.y);
    }

    /// <summary>
    /// Presses on the first tile, moves through the rest with the button held, then releases. An
    /// empty sequence makes First throw.
    /// </summary>
    private void Drag(IEnumerable<(int X, int Y)> tiles)
    {
        Do(Point(tiles.First().X, tiles.First().Y), "down mouse");
        foreach ((int x, int y) in tiles.Skip(1))
        {
            Do(Point(x, y));
        }
        Do("up mouse");
    }

    private void Click(int x, int y)
    {
        Do(Point(x, y), "down mouse", "up mouse");
    }

    /// <summary>
    /// Holds shift around the click, which turns the click into a weapon build.
    /// </summary>
    private void BuildWeapon(int x, int y)
    {
        Do(Point(x, y), "down shift", "down mouse", "up mouse", "up shift");
    }

    private bool InNetwork(Network net, int x, int y)
    {
        return net.TileInNetwork(grid.GetTile(x, y));
    }

    private NodeUnit UnitAt(int x, int y)
    {
        // Returns the first live unit placed on that tile, or null if there is none. Units that
        // have lost their owner stay live and can still be found here.
        return Engine.LiveObjects().Select((o) => o.GetComponent<NodeUnit>()).FirstOrDefault((u) => u != null && u.PlaceTile == grid.GetTile(x, y));
    }

    private static int Sprites(string name, Color color)
    {
        // Matches the colour exactly, so one network's vertices can be told apart from another's
        // by colour alone.
        return Engine.LiveObjects().Count((o) => o.name == name && o.GetComponent<SpriteRenderer>().color.Equals(color));
    }

    private static bool Shown(Component c)
    {
        return Engine.LiveObjects().Contains(c.gameObject);
    }

    [Fact]
    public void StartLaysOutTheGridAndTheColourMenu()
    {
        for (int x = -1; x <= 100; x++)
        {
            for (int y = -1; y <= 100; y++)
            {
                Tile t = grid.GetTile(x, y);
                Assert.Equal(grid.InBounds(x, y), t != null);
                Assert.True(t == null || (t.X, t.Y) == (x, y));
            }
        }
        // The bounds are not a rectangle: (50, 0) is inside but (49, 0) is not, and (99, 51) is
        // inside but (99, 52) is not.
        Assert.True(grid.InBounds(50, 0) && grid.InBounds(99, 51));
        Assert.False(grid.InBounds(49, 0) || grid.InBounds(99, 52));
        Assert.Equal(0.75f, grid.GetTile(50, 50).transform.position.x, 2);
        Assert.Equal(0.43f, grid.GetTile(50, 50).transform.position.y, 2);

        List<Vector3> buttons = Engine.LiveObjects().Where((o) => o.GetComponent<Button>() != null).Select((o) => o.transform.position).ToList();
        // The colour menu's buttons fall into two rows of three.
        Assert.Equal(new[] { 3, 3 }, buttons.GroupBy((p) => p.y).Select((row) => row.Count()));
    }

    [Fact]
    public void PickingAColourGeneratesTheLevel()
    {
        // Picks colour index 2, which gives the player's base, its text and its 16 vertices that
        // colour.
        Do("button 2");

        Assert.Equal(2, grid.PlayerColor);
        Assert.False(grid.Menu.gameObject.activeInHierarchy);
        Assert.True(grid.Tutorial.gameObject.activeInHierarchy);
        Assert.True(grid.Camera.Movable);
        NodeUnit playerBase = UnitAt(50, 50);
        Assert.Equal(grid.ReportingNetwork, playerBase.Owner);
        Assert.Equal(40, playerBase.Energy);
        Assert.Equal("40", playerBase.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(grid.Colors[2], playerBase.GetComponent<SpriteRenderer>().color);
        Assert.Equal(16, Sprites("Vertex", grid.Colors[2]));
        Assert.Null(Resource1.Owner);
        Assert.Equal(NetB, Resource2.Owner);
    }

    [Fact]
    public void HoverLightsTheTileUnderThePointer()
    {
        Tile first = grid.GetTile(50, 50);
        Tile second = grid.GetTile(51, 50);
        Do(Point(50, 50));
        Assert.True(first.Highlight.gameObject.activeInHierarchy);
        Do(Point(51, 50));
        Assert.False(first.Highlight.gameObject.activeInHierarchy);
        Assert.True(second.Highlight.gameObject.activeInHierarchy);
    }

    [Fact]
    public void ClickingAndDraggingGrowTheNetwork()
    {
        Do("button 0");
        NodeUnit playerBase = UnitAt(50, 50);
        // One vertex costs 1 energy, so the base goes from 40 to 39, and a Link appears halfway
        // between (55, 50) and (56, 50).
        Do(Point(56, 50), "down mouse");
        Assert.True(InNetwork(grid.ReportingNetwork, 56, 50));
        Assert.Equal(39, playerBase.Energy);
        Vector3 middle = (grid.GetTile(55, 50).transform.position + grid.GetTile(56, 50).transform.position) * 0.5f;
        Assert.Contains(Engine.LiveObjects(), (o) => o.name == "Link" && Vector3.Distance(o.transform.position, middle) < 0.01f);

        // Moves made after "up mouse" no longer build, so (59, 50) stays out, and the two dragged
        // tiles bring the energy to 37.
        Do(Point(57, 50), Point(58, 50), "up mouse", Point(59, 50));
        Assert.True(InNetwork(grid.ReportingNetwork, 57, 50) && InNetwork(grid.ReportingNetwork, 58, 50));
        Assert.False(InNetwork(grid.ReportingNetwork, 59, 50));
        Assert.Equal(37, playerBase.Energy);
    }

    [Fact]
    public void ShiftShowsTheCursorAndAClickBuildsAWeapon()
    {
        Do("button 0", Point(55, 50), "down shift");
        Assert.True(grid.FocusCursor.gameObject.activeInHierarchy);
        Assert.Equal(grid.GetTile(55, 50).transform.position.x, grid.FocusCursor.position.x);

        Do("down mouse");
        NodeUnit weapon = UnitAt(55, 50);
        Assert.IsType<WeaponUnit>(weapon);
        Assert.Equal(grid.ReportingNetwork, weapon.Owner);
        // Building the weapon took 10 energy from the base, which drops from 40 to 30.
        Assert.Equal(30, UnitAt(50, 50).Energy);
        Do("up mouse", "up shift");
        Assert.False(grid.FocusCursor.gameObject.activeInHierarchy);
    }

    [Fact]
    public void ShiftBeforeAnyPointingPutsTheCursorOnTheNextTile()
    {
        Do("button 0", "down shift", Point(55, 50));
        Assert.True(grid.FocusCursor.gameObject.activeInHierarchy);
        Assert.Equal(grid.GetTile(55, 50).transform.position.y, grid.FocusCursor.position.y);
    }

    [Fact]
    public void WasdPansTheCameraOnlyOnceAColourIsPicked()
    {
        Transform camera = grid.Camera.transform;
        Do("down w", "wait 49", "up w");
        // Before a colour is picked, holding w does not move the camera.
        Assert.Equal(0, camera.position.y);

        Do("button 0", "down w", "wait 49", "up w", "down a", "wait 49", "up a");
        // Holding w for "wait 49" moves the camera 15 up. Later, holding s for "wait 99" moves it
        // 30, from 15 down to -15.
        Assert.Equal(15, camera.position.y, 3);
        Assert.Equal(-15, camera.position.x, 3);
        Do("down s", "wait 99", "up s", "down d", "wait 99", "up d");
        Assert.Equal(-15, camera.position.y, 3);
        Assert.Equal(15, camera.position.x, 3);
    }

    [Fact]
    public void EscapeQuits()
    {
        Do("down escape");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void TouchTakesNeutralUnitsAndDrainsEnemyOnes()
    {
        Do("button 0");
        Drag(ToResource1);
        Assert.Equal(grid.ReportingNetwork, Resource1.Owner);

        Drag(TowardNetB);
        // (65, 60) is next to (66, 59) on the dragged row and next to resource 2 at (65, 61), so
        // clicking there connects to net B's unit.
        Do("wait 100", Point(65, 60), "down mouse", "up mouse");
        float energy = Resource2.Energy;
        Do("wait 10");
        Assert.Equal(NetB, Resource2.Owner);
        Assert.True(Resource2.Energy < energy);

        // The wait is capped at 300 frames, so a drain that never finishes fails the assert below
        // instead of hanging.
        for (int i = 0; i < 300 && Resource2.Owner == NetB; i++)
        {
            Do("wait 1");
        }
        Assert.Equal(grid.ReportingNetwork, Resource2.Owner);
        Assert.InRange(Resource2.Energy, 0.8f, 1.1f);
        Assert.False(InNetwork(NetB, 66, 61));
        Assert.True(InNetwork(NetB, 75, 64));
    }

    [Fact]
    public void ADrainedUnitCutOffFromItsOwnerIsLeftUnowned()
    {
        Do("button 0");
        Drag(TowardNetB);
        Do("wait 100", Point(65, 60), "down mouse", "up mouse", "wait 5");
        Assert.Equal(NetB, Resource2.Owner);

        // Damaging net B's root while its unit is being drained cuts the unit off, and it ends up
        // with no owner.
        NetB.TryDamage(grid.GetTile(75, 64));
        Do("wait 5");
        Assert.Null(Resource2.Owner);
    }

    [Fact]
    public void ResourcesGrowAndNetworksEvenOutTheirEnergy()
    {
        Do("button 0", "wait 50");
        // Resource 1 grows toward 10 by a factor of 0.996 for each of 51 frames: 0.996^51 is about
        // 0.815, which gives about 1.85, shown rounded as "2".
        Assert.Equal(10 * (1 - (float)System.Math.Pow(0.996, 51)), Resource1.Energy, 3);
        Assert.Equal("2", Resource1.GetComponent<TextMeshProUGUI>().text);

        BuildWeapon(55, 50);
        NodeUnit playerBase = UnitAt(50, 50);
        NodeUnit weapon = UnitAt(55, 50);
        Do("wait 50");
        Assert.True(weapon.Energy > 0 && playerBase.Energy < 30);
        // The weapon has drawn energy from the base, but the pair still holds the 30 left after
        // the build.
        Assert.Equal(30, weapon.Energy + playerBase.Energy, 3);
        Assert.Equal(Mathf.Round(weapon.Energy).ToString(), weapon.GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void AWeaponShootsTheNearestEnemyVertexInRange()
    {
        Do("button 0");
        Drag(ToResource1);
        Drag(Line(55, 51, 0, 1, 8).Concat(Line(56, 58, 1, 0, 3)));
        BuildWeapon(58, 58);
        WeaponUnit weapon = (WeaponUnit)UnitAt(58, 58);

        float energy = 0;
        // The weapon's energy is recorded before every frame, so once the vertex at (65, 61)
        // falls, energy holds the value from just before the shot, which cost about 5.
        for (int i = 0; i < 2000 && InNetwork(NetB, 65, 61); i++)
        {
            energy = weapon.Energy;
            Do("wait 1");
        }
        Assert.False(InNetwork(NetB, 65, 61));
        Assert.InRange(weapon.Energy, energy - 5.1f, energy - 4.9f);
        Assert.True(weapon.Ray.gameObject.activeInHierarchy);
        // The ray's second point is the target's position relative to the weapon.
        Assert.Equal(0, Vector3.Distance(grid.GetTile(65, 61).transform.position - weapon.transform.position, weapon.Ray.GetPosition(1)), 3);
        Do("wait 11");
        Assert.False(weapon.Ray.gameObject.activeInHierarchy);

        // With energy to spare, the next vertex in range waits out the two seconds.
        weapon.Energy = 20;
        Do("wait 87");
        Assert.True(InNetwork(NetB, 66, 61));
        Do("wait 4");
        Assert.False(InNetwork(NetB, 66, 61));
    }

    [Fact]
    public void DamageTakesTheHitVertexAndAllThatHangsFromIt()
    {
        Do("button 0");
        BuildWeapon(55, 50);
        Network net = grid.ReportingNetwork;
        NodeUnit playerBase = UnitAt(50, 50);

        // Hitting (52, 50) removes it and the chain out to (55, 50). Four vertices go (16 down to
        // 12), each leaving one particle object, and the weapon at (55, 50) loses its owner.
        net.TryDamage(grid.GetTile(52, 50));
        Do("wait 1");
        Assert.True(InNetwork(net, 51, 50) && InNetwork(net, 50, 45) && InNetwork(net, 45, 55));
        Assert.DoesNotContain(Line(52, 50, 1, 0, 4), (t) => InNetwork(net, t.X, t.Y));
        Assert.Equal(12, Sprites("Vertex", grid.Colors[0]));
        Assert.Equal(4, Engine.LiveObjects().Count((o) => o.name == "DeathParticles" && o.GetComponent<ParticleSystem>().main.startColor.Equals(grid.Colors[0])));
        Assert.Null(UnitAt(55, 50).Owner);
        Assert.Equal(net, playerBase.Owner);

        // Hitting the base's own tile kills the whole network at once, with no frame needed.
        net.TryDamage(grid.GetTile(50, 50));
        Assert.True(net.CurrentlyDead());
        Assert.Null(playerBase.Owner);
    }

    [Fact]
    public void TutorialBannersGoTwoSecondsAfterTheirGoal()
    {
        Do("button 0");
        Drag(ToResource1);
        // This meets the goals of banners 0 and 2; banner 1's goal, taking resource 2, is left
        // undone.
        NetB.TryDamage(grid.GetTile(75, 64));
        Do("wait 98");
        Assert.True(grid.TutorialPoints.All(Shown));
        Do("wait 5");
        // The banners are still up after 98 frames but gone after 103, while banner 1 stays.
        Assert.False(Shown(grid.TutorialPoints[0]) || Shown(grid.TutorialPoints[2]));
        Assert.True(Shown(grid.TutorialPoints[1]));
    }

    [Fact]
    public void TryPlaceVertexRefusesWithoutSpending()
    {
        Do("button 0");
        Drag(TowardNetB);
        // Extends the network to (67, 60), next to (67, 59), so that (66, 61) lies on the border
        // with net B.
        Click(67, 60);
        NodeUnit playerBase = UnitAt(50, 50);
        float energy = playerBase.Energy;
        int vertices = Sprites("Vertex", grid.Colors[0]);

        // Not next to the network, already its own, another network's, next to three own vertices.
        foreach ((int x, int y) in new[] { (60, 65), (55, 50), (66, 61), (50, 51) })
        {
            Click(x, y);
        }
        Assert.False(InNetwork(grid.ReportingNetwork, 60, 65) || InNetwork(grid.ReportingNetwork, 66, 61) || InNetwork(grid.ReportingNetwork, 50, 51));
        Assert.True(InNetwork(NetB, 66, 61));
        Assert.Equal(vertices, Sprites("Vertex", grid.Colors[0]));
        Assert.Equal(energy, playerBase.Energy);

        // 0.5 energy is less than the 1 a vertex costs, so the click must fail and leave the
        // energy untouched.
        playerBase.Energy = 0.5f;
        Click(56, 50);
        Assert.False(InNetwork(grid.ReportingNetwork, 56, 50));
        Assert.Equal(0.5f, playerBase.Energy);
    }

    [Fact]
    public void AWeaponIsRefusedOffTheNetworkOrNearAUnit()
    {
        Do("button 0");
        // (56, 50) is off the network and (51, 50) is next to the base, so both builds are refused
        // and nothing is spent.
        BuildWeapon(56, 50);
        BuildWeapon(51, 50);
        Assert.DoesNotContain(Engine.LiveObjects(), (o) => o.GetComponent<WeaponUnit>()?.Owner == grid.ReportingNetwork);
        Assert.Equal(40, UnitAt(50, 50).Energy);
    }

    [Fact]
    public void BuildEnergyComesFromTheNearestBaseHoldingTheWholeAmount()
    {
        Do("button 0");
        NodeUnit near = UnitAt(29, 32);
        NodeUnit far = UnitAt(22, 43);
        Network net = near.Owner;
        near.Energy = 20;
        far.Energy = 40;

        // Draws go to the nearest base that can pay the whole amount: 15 comes from near (20 to
        // 5); 10 is more than near's 5, so it comes from far (40 to 30); 31 fits in neither, so it
        // fails and takes nothing.
        Assert.True(net.TryDrawBuildEnergy(15, near.PlaceTile));
        Assert.True(net.TryDrawBuildEnergy(10, near.PlaceTile));
        Assert.False(net.TryDrawBuildEnergy(31, near.PlaceTile));
        Assert.Equal(5, near.Energy);
        Assert.Equal(30, far.Energy);
    }

    [Fact]
    public void NeighboursStopAtTheEdgeAndHexCirclesKeepTheirRadius()
    {
        // At the edge tile (50, 0) only three of the six offsets stay in bounds.
        Assert.Equal(new[] { (51, 0), (50, 1), (49, 1) }, grid.Neighbours(50, 0).Select((t) => (t.X, t.Y)));
        Assert.Equal(6, grid.Neighbours(50, 50).Count);

        int[] sizes = { 1, 6, 12, 6, 12 };
        for (int r = 0; r < sizes.Length; r++)
        {
            List<Vector2Int> ring = GridManager.HexCircle(r);
            Assert.Equal(sizes[r], ring.Distinct().Count());
            // Every point of ring r has hex distance r, computed as (|x| + |y| + |x + y|) / 2; the
            // ring sizes are checked separately against the list above.
            Assert.All(ring, (p) => Assert.Equal(r, (System.Math.Abs(p.x) + System.Math.Abs(p.y) + System.Math.Abs(p.x + p.y)) / 2));
        }
    }
}

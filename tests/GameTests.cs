using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the scene as the program does, with a seeded level, and plays it through the
/// program's own commands.
/// </summary>
public class GameTests
{
    private readonly GridManager grid;

    public GameTests()
    {
        Engine.Reset();
        Random.InitState(7);
        grid = Scene.Build();
        Engine.Frame();
    }

    private static void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            Program.Execute(line, TextWriter.Null);
        }
    }

    private string Point(int x, int y)
    {
        Vector3 p = grid.GetTile(x, y).transform.position;
        return string.Format(CultureInfo.InvariantCulture, "point {0} {1}", p.x, p.y);
    }

    private NodeUnit UnitAt(int x, int y)
    {
        return Engine.LiveObjects().Select((o) => o.GetComponent<NodeUnit>()).First((u) => u != null && u.PlaceTile == grid.GetTile(x, y));
    }

    [Fact]
    public void PickingAColourGeneratesTheLevel()
    {
        Do("button 0");

        Assert.Equal(0, grid.PlayerColor);
        Assert.False(grid.Menu.gameObject.activeInHierarchy);
        Assert.True(grid.Tutorial.gameObject.activeInHierarchy);
        Assert.True(grid.Camera.Movable);
        NodeUnit playerBase = UnitAt(50, 50);
        Assert.Equal(grid.ReportingNetwork, playerBase.Owner);
        Assert.Equal(40, playerBase.Energy);
        Assert.Equal(grid.Colors[0], playerBase.GetComponent<SpriteRenderer>().color);
        Assert.Equal(16, Engine.LiveObjects().Count((o) => o.name == "Vertex" && o.GetComponent<SpriteRenderer>().color.Equals(grid.Colors[0])));
        Assert.Null(grid.TutorialPoints[0].Unit.Owner);
        Assert.Equal(grid.TutorialPoints[2].Net, grid.TutorialPoints[1].Unit.Owner);
    }
}

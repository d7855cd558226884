// The scene that Unity would load, built in code: the prefabs, the camera, the colour menu, the
// tutorial banners, the focus cursor and the grid with every reference. Art is blank: a sprite is
// only a colour. The program and the tests both start from Build.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// The colours the grid is given, in this order, and the names that Program prints in place of
    /// any colour equal to one of them.
    /// </summary>
    public static readonly (string Name, Color Color)[] Palette =
    {
        ("red", new Color(1, 0, 0, 1)),
        ("green", new Color(0, 1, 0, 1)),
        ("blue", new Color(0, 0, 1, 1)),
        ("yellow", new Color(1, 1, 0, 1)),
        ("cyan", new Color(0, 1, 1, 1)),
        ("magenta", new Color(1, 0, 1, 1))
    };

    public static GridManager Build()
    {
        // A prefab is not live, and neither is any child under it, since activeInHierarchy walks
        // up to the root; so none of the scripts added to these prefabs gets a message until a
        // copy is made.
        GameObject tilePrefab = Engine.Prefab("Tile");
        GameObject highlight = Child(tilePrefab, "Highlight");
        highlight.AddComponent<SpriteRenderer>();
        // Copies keep this inactive flag, so each tile's highlight starts hidden.
        highlight.SetActive(false);
        // This points at the prefab's own child, and Instantiate maps it onto the new tile's
        // child.
        tilePrefab.AddComponent<Tile>().Highlight = highlight.transform;

        GameObject networkPrefab = Engine.Prefab("Network");
        Network network = networkPrefab.AddComponent<Network>();
        network.VertexPrefab = Engine.Prefab("Vertex");
        network.VertexPrefab.AddComponent<SpriteRenderer>();
        network.LinkPrefab = Engine.Prefab("Link");
        network.LinkPrefab.AddComponent<SpriteRenderer>();
        network.DeathParticlePrefab = Engine.Prefab("DeathParticles");
        // These prefabs are referenced, not parented, so a copied Network still points at the same
        // prefabs, which CopyValue leaves unmapped.
        network.DeathParticlePrefab.AddComponent<ParticleSystem>();

        GameObject basePrefab = Engine.Prefab("Base");
        BaseUnit baseUnit = basePrefab.AddComponent<BaseUnit>();
        baseUnit.Glow = basePrefab.AddComponent<SpriteRenderer>();
        baseUnit.Text = basePrefab.AddComponent<TextMeshProUGUI>();

        GameObject resourcePrefab = Engine.Prefab("Resource");
        ResourceUnit resource = resourcePrefab.AddComponent<ResourceUnit>();
        resource.Glow = resourcePrefab.AddComponent<SpriteRenderer>();
        resource.Text = resourcePrefab.AddComponent<TextMeshProUGUI>();

        GameObject weaponPrefab = Engine.Prefab("Weapon");
        WeaponUnit weapon = weaponPrefab.AddComponent<WeaponUnit>();
        weapon.Glow = weaponPrefab.AddComponent<SpriteRenderer>();
        weapon.Text = weaponPrefab.AddComponent<TextMeshProUGUI>();
        GameObject ray = Child(weaponPrefab, "Ray");
        weapon.Ray = ray.AddComponent<LineRenderer>();
        ray.SetActive(false);

        GameObject buttonPrefab = Engine.Prefab("ColorButton");
        buttonPrefab.AddComponent<Image>();
        buttonPrefab.AddComponent<Button>();

        GameObject camera = new GameObject("Camera");
        camera.transform.position = new Vector3(0, 0, -10);
        CameraControl cameraControl = camera.AddComponent<CameraControl>();

        // Two rows of three 3 units apart, centred on the origin.
        GameObject menu = new GameObject("Menu");
        menu.transform.position = new Vector3(-3, 1.5f, -5);

        GameObject tutorial = new GameObject("Tutorial");
        tutorial.transform.position = new Vector3(0, 8, -5);
        // Banners made under this inactive object are not live: they get Awake only in the first
        // Frame that finds the tutorial switched on, and Show leaves them out until then.
        tutorial.SetActive(false);
        List<TutorialBanner> banners = new List<TutorialBanner>();
        for (int i = 0; i < 3; i++)
        {
            GameObject banner = Child(tutorial, "Banner" + i);
            // The position is set after parenting, so each banner keeps this world position, y 8,
            // 7 and 6 for banners 0, 1 and 2, and moves with the tutorial from then on.
            banner.transform.position = tutorial.transform.position + Vector3.down * i;
            banner.AddComponent<Image>();
            TutorialBanner tutorialBanner = banner.AddComponent<TutorialBanner>();
            tutorialBanner.Mode = i < 2 ? TutorialBanner.DestroyMode.UnitTaken : TutorialBanner.DestroyMode.NetDown;
            banners.Add(tutorialBanner);
        }

        GameObject focusCursor = new GameObject("FocusCursor");
        focusCursor.AddComponent<SpriteRenderer>();

        // AddComponent on a live object sends Awake at once, so any Awake of CameraControl or
        // GridManager runs before the fields below are set; Start, sent by the first Frame, comes
        // after them all.
        GridManager grid = new GameObject("Grid").AddComponent<GridManager>();
        grid.HorizontalSpan = 100;
        grid.VerticalSpan = 100;
        grid.TilePrefab = tilePrefab;
        grid.NetworkPrefab = networkPrefab;
        grid.ResourcePrefab = resourcePrefab;
        grid.BasePrefab = basePrefab;
        grid.WeaponPrefab = weaponPrefab;
        grid.Colors = Palette.Select((p) => p.Color).ToList();
        grid.Tutorial = tutorial.transform;
        grid.TutorialPoints = banners;
        grid.Camera = cameraControl;
        grid.Menu = menu.transform;
        grid.ColorButtonPrefab = buttonPrefab;
        grid.FocusCursor = focusCursor.transform;
        return grid;
    }

    /// <summary>
    /// The child is created at the origin and parenting keeps that world position, so each child
    /// made here sits at (0, 0) until it is moved, as the prefabs do.
    /// </summary>
    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }
}

/*
 * Build makes every object through New, which parents it first and then sets the given position as
 * local, so each position is an offset from its parent. The main scripts stay in the static fields
 * for use after building. Figure and Sound give the local player and the remote-player template
 * the same child layout. With the engine shown here, Awake and Start wait for the next Step, so
 * every field set in Build is in place before any script starts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds in code the objects that the scripts expect, joined as the game's scene joins them.
/// The sprites are blank placeholders that carry only a name.
/// </summary>
public static class Scene
{
    public static PlayerScript Player;
    public static BGManager Background;
    public static MPConsent Consent;
    public static MPRenderer Remotes;

    /// <summary>
    /// One array is shared by every figure: the player and the remote-player template both get it
    /// as PlayerFaces, and index 0 is the face each starts with.
    /// </summary>
    private static readonly Sprite[] faces =
    {
        new Sprite { name = "face-normal" }, new Sprite { name = "face-rising" },
        new Sprite { name = "face-falling" }, new Sprite { name = "face-emote" },
    };

    public static void Build()
    {
        // Background becomes a child of this camera, so its world position is the camera's (0,
        // 4.5, -10) plus its own offset.
        Camera camera = New("Main Camera", null, new Vector3(0, 4.5f, -10)).AddComponent<Camera>();

        Level level = New("Level", null, new Vector3(0, 0)).AddComponent<Level>();
        level.Spawnpoint = New("Spawnpoint", level.transform, new Vector3(0, 3)).transform;
        // The floor's top is y = 0 and its right edge x = 10, beyond which the player falls.
        New("Floor", level.transform, new Vector3(0, -0.5f)).AddComponent<BoxCollider2D>().size = new Vector2(20, 1);

        // The player starts level with the spawnpoint at (0, 3). Its collider keeps the default 1
        // by 1 size, so its bottom sits at 2.5, half a unit above the floor.
        GameObject player = New("Player", null, new Vector3(0, 3));
        player.layer = 2; // Ignore Raycast, so that the player's own rays pass it
        player.AddComponent<BoxCollider2D>();
        Player = player.AddComponent<PlayerScript>();
        // Each sound is its own child holding one AudioSource, so the stub's Play prints paths
        // such as Player/Jump.
        Player.Effects = new[] { Sound("Jump", player), Sound("Land", player), Sound("Death", player) };
        Player.animator = Figure(player);

        Background = New("Background", camera.transform, new Vector3(0, 0)).AddComponent<BGManager>();
        Background.Music = Sound("Music", Background.gameObject);
        Background.Music.Play(); // as play-on-awake does
        Background.Rays = New("Rays", Background.transform, new Vector3(0, 0)).transform;
        Background.Sun = New("Sun", Background.transform, new Vector3(0, 0)).transform;
        Background.SunFace = New("SunFace", Background.Sun, new Vector3(0, 0)).transform;

        Fadeout fadeout = New("Fadeout", null, new Vector3(0, 0)).AddComponent<Fadeout>();
        fadeout.BGImages = new[] { New("Black", fadeout.transform, new Vector3(0, 0)).AddComponent<Image>() };
        fadeout.WhiteBG = New("White", fadeout.transform, new Vector3(0, 0)).AddComponent<Image>();
        fadeout.BGImages[0].color = new Color(0, 0, 0, 0);
        fadeout.WhiteBG.color = new Color(1, 1, 1, 0);

        TextMeshProUGUI debugText = New("MPDebug", null, new Vector3(0, 0)).AddComponent<TextMeshProUGUI>();
        // This label starts inactive, and the same one is given both to Multiplayer and to the
        // consent panel.
        debugText.gameObject.SetActive(false);

        GameObject multiplayer = New("Multiplayer", null, new Vector3(0, 0));
        multiplayer.AddComponent<Multiplayer>().dbg = debugText;
        Remotes = multiplayer.AddComponent<MPRenderer>();
        Remotes.visualOutput = New("RemotePlayers", null, new Vector3(0, 0)).transform;
        // The remote-player prefab sits under an inactive holder, as an asset sits outside the scene.
        GameObject prefabs = New("Prefabs", null, new Vector3(0, 0));
        prefabs.SetActive(false);
        // The template itself stays active, so a copy that Instantiate places under an active
        // parent runs, while the template under Prefabs gets no Awake or Update.
        GameObject visual = New("RemotePlayer", prefabs.transform, new Vector3(0, 0));
        Figure(visual).MPUsername = New("Username", visual.transform, new Vector3(0, 1)).AddComponent<TextMeshProUGUI>();
        visual.AddComponent<MPSFX>().Sounds = new[] { Sound("Jump", visual), Sound("Land", visual) };
        // Instantiate remaps fields that point inside the copied tree, so each clone's animator
        // drives its own Body, Face and Username rather than the template's.
        Remotes.visual = visual;

        Consent = New("MPConsent", null, new Vector3(0, 0)).AddComponent<MPConsent>();
        Consent.Info = New("Info", Consent.transform, new Vector3(0, 1)).AddComponent<TextMeshProUGUI>();
        Consent.Accept = New("Accept", Consent.transform, new Vector3(-1, 0)).AddComponent<Button>();
        Consent.Deny = New("Deny", Consent.transform, new Vector3(1, 0)).AddComponent<Button>();
        Consent.MPDebug = debugText;
    }

    /// <summary>The body (child 0, a square), the face and four outlines, and their animator.</summary>
    private static PlayerAnimator Figure(GameObject root)
    {
        GameObject body = New("Body", root.transform, new Vector3(0, 0));
        body.AddComponent<SpriteRenderer>().sprite = new Sprite { name = "square" };
        PlayerAnimator animator = root.AddComponent<PlayerAnimator>();
        animator.PlayerBody = body.transform;
        // Face is a sibling of Body, while the outlines are Body's children, so moving Body
        // carries the outlines but not the face.
        animator.PlayerFace = New("Face", root.transform, new Vector3(0, 0)).AddComponent<SpriteRenderer>();
        animator.PlayerFace.sprite = faces[0];
        animator.PlayerFaces = faces;
        animator.PlayerOutlines = new Transform[4];
        for (int i = 0; i < 4; i++)
            animator.PlayerOutlines[i] = New("Outline" + i, body.transform, new Vector3(0, 0)).transform;
        return animator;
    }

    private static AudioSource Sound(string name, GameObject parent) =>
        New(name, parent.transform, new Vector3(0, 0)).AddComponent<AudioSource>();

    private static GameObject New(string name, Transform parent, Vector3 localPosition)
    {
        var obj = new GameObject(name);
        // Parenting comes before the position so the position is read as local; a null parent
        // leaves the object among the roots.
        obj.transform.SetParent(parent, false);
        obj.transform.localPosition = localPosition;
        return obj;
    }
}

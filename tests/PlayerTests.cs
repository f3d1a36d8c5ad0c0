/*
 * Plays the player scene through simulated frames and held keys, checking landing, walking,
 * jumping, death and respawn, the squash-and-stretch animation, the pulsing background and the
 * consent panel. Each test starts from a freshly built scene, steps it at 1/60 second, and reads
 * sound and connection events from the captured console output through Count.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class PlayerTests : SceneTest
{
    private static PlayerScript Player => Scene.Player;
    private static PlayerAnimator Animator => Scene.Player.animator;

    [Fact]
    public void Falls_lands_once_walks_and_the_camera_follows()
    {
        // Two seconds is enough to fall onto the floor, and the landing sound must play once.
        Frames(120);
        Assert.False(Player.Airborne);
        Assert.Equal(0.5f, Player.transform.position.y);
        Assert.Equal(1, Count("Sound: Player/Land"));

        Hold(KeyCode.RightArrow, 30);
        // Thirty frames is half a second of walking from x = 0, so x is WalkSpeed times 0.5.
        Assert.Equal(Player.WalkSpeed * 0.5f, Player.transform.position.x, 3);
        Frames(300);
        Vector3 camera = Camera.main.transform.position;
        Assert.InRange(camera.x, 2.5f, 3.01f);
        // The camera sits CamVertOffset above the player's landed height of 0.5.
        Assert.Equal(0.5f + Player.CamVertOffset, camera.y, 1);
    }

    [Fact]
    public void Standing_on_a_floor_at_another_height_stays_grounded()
    {
        Frames(1);
        // One frame runs first so the colliders exist; then the first box that isn't the player's
        // moves to y = -0.4.
        Engine.FindAll<BoxCollider2D>().First(box => box != Player.GetComponent<BoxCollider2D>()).transform.position = new Vector3(0, -0.4f);
        Frames(120);
        Assert.False(Player.Airborne);
        // One landing sound shows that the player settled on the moved floor without being seen as
        // falling again.
        Assert.Equal(1, Count("Sound: Player/Land"));
    }

    [Fact]
    public void Jump_rises_and_lands_with_pitched_sounds()
    {
        Frames(60);
        // One frame of Space is enough to leave the ground.
        Hold(KeyCode.Space, 1);
        Assert.True(Player.Airborne);
        Frames(10);
        Assert.True(Player.transform.position.y > 0.5f);
        Frames(60);
        Assert.False(Player.Airborne);
        Assert.Equal(0.5f, Player.transform.position.y);

        Assert.Equal(1, Count("Sound: Player/Jump"));
        // Two landings: the first fall and the return from the jump.
        Assert.Equal(2, Count("Sound: Player/Land"));
        // Every pitch logged for Jump and Land has to fall between 0.9 and 1.1.
        foreach (Match sound in Regex.Matches(output.ToString(), @"Player/(Jump|Land) \(pitch ([\d.]+)\)"))
            Assert.InRange(float.Parse(sound.Groups[2].Value), 0.9f, 1.1f);
    }

    [Fact]
    public void G_on_the_ground_shows_the_emote_face_and_walking_the_normal_one()
    {
        Frames(60);
        // Face 3 is the emote face, and one frame of walking switches back to face 0.
        Hold(KeyCode.G, 2);
        Assert.True(Player.hasEmoted);
        Assert.Same(Animator.PlayerFaces[3], Animator.PlayerFace.sprite);
        Hold(KeyCode.RightArrow, 1);
        Assert.Same(Animator.PlayerFaces[0], Animator.PlayerFace.sprite);
    }

    [Fact]
    public void Body_squashes_on_landing_and_stretches_rising()
    {
        Transform body = Animator.PlayerBody;
        Until(() => !Player.Airborne);
        // A fresh landing: height 1.25, width 0.8, and the outlines keep their thickness.
        Assert.Equal(1.25f, body.localScale.x, 4);
        Assert.Equal(0.8f, body.localScale.y, 4);
        Assert.Equal(-0.1f, body.localPosition.y, 4);
        Assert.Equal(body.localPosition, Animator.PlayerFace.transform.localPosition);
        Assert.Equal(0.45f, Animator.PlayerOutlines[0].localPosition.y, 4);
        // The outline offsets are checked against the squashed body so the outlines keep their
        // thickness.
        Assert.Equal(-0.421875f, Animator.PlayerOutlines[1].localPosition.x, 4);

        Frames(6);
        // Six frames after landing the body has returned to full scale.
        Assert.Equal(1f, body.localScale.x, 4);
        Hold(KeyCode.Space, 1);
        Assert.Equal(0.9f, body.localScale.x, 4); // rising at JumpPower 5
        Assert.Same(Animator.PlayerFaces[1], Animator.PlayerFace.sprite);
        Frames(60);
        Hold(KeyCode.LeftArrow, 1);
        // Walking left mirrors the face, whose scale then has x = -2.
        Assert.Equal(-2f, Animator.PlayerFace.transform.localScale.x);
    }

    [Fact]
    public void Falling_off_the_edge_dies_once_fades_and_respawns()
    {
        Frames(60);
        // The key stays down until the player walks off the floor's edge, which lies past x =
        // 10.5.
        Engine.Keys.Add(KeyCode.RightArrow);
        Until(() => Player.Airborne);
        Engine.Keys.Clear();
        Assert.True(Player.transform.position.x > 10.5f);

        Until(() => Player.dying);
        Frames(20);
        Assert.Equal(1, Count("Sound: Player/Death"));
        Until(() => Fadeout.instance.WhiteBG.color.a == 1);
        // Once the white layer is opaque, the fadeout's scale and background image opacity are
        // checked.
        Assert.Equal(0.4f, Fadeout.instance.transform.localScale.x, 4);
        Assert.Equal(1f, Fadeout.instance.BGImages[0].color.a);

        // The player was far below, so rising above -10 marks the respawn.
        Until(() => Player.transform.position.y > -10);
        Assert.Equal(Level.instance.Spawnpoint.position, Player.transform.position);
        // The camera snaps straight to the respawned player.
        Assert.Equal(Player.transform.position + new Vector3(0, Player.CamVertOffset), Camera.main.transform.position);
        Until(() => !Player.dying);
        Assert.False(Fadeout.instance.gameObject.activeSelf);
        // Still one death sound after the respawn, so the death didn't repeat.
        Assert.Equal(1, Count("Sound: Player/Death"));
    }

    [Fact]
    public void The_sun_sits_at_the_right_edge_the_rays_spin_and_both_pulse_with_the_beat()
    {
        BGManager background = Scene.Background;
        Frames(1);
        float aspect = 1280f / 720f;
        // The sun's x is orthographicSize times the aspect minus one, plus 2.5, for a 1280 by 720
        // screen.
        Assert.Equal(Camera.main.orthographicSize * (aspect - 1) + 2.5f, background.Sun.localPosition.x, 4);
        float spin = background.Rays.eulerAngles.z;
        Frames(1);
        // One frame turns the rays back by RaySpinSpeed / 60 degrees; adding 360 before the modulo
        // keeps the angle in 0 to 360.
        Assert.Equal((spin - background.RaySpinSpeed / 60 + 360) % 360, background.Rays.eulerAngles.z, 3);

        // Over two seconds at 132 BPM the face drops back at 4 beats and the sun grows back at 2.
        int faceDrops = 0, sunGrowths = 0;
        for (int i = 0; i < 120; i++)
        {
            float face = background.SunFace.localPosition.y, sun = background.Sun.localScale.x;
            Frames(1);
            // The thresholds count sudden jumps once each and ignore the gradual easing between
            // beats; 132 BPM is 4.4 beats in two seconds.
            faceDrops += background.SunFace.localPosition.y < face - 0.05f ? 1 : 0;
            sunGrowths += background.Sun.localScale.x > sun + 0.03f ? 1 : 0;
        }
        Assert.Equal(4, faceDrops);
        Assert.Equal(2, sunGrowths);
    }

    [Fact]
    public void Consent_shows_the_name_and_deny_hides_it_without_connecting()
    {
        Frames(1);
        // The consent text names the OS user.
        Assert.Equal("Connect to global multiplayer?\nYou will appear as " + Environment.UserName, Scene.Consent.Info.text);
        Scene.Consent.Deny.onClick.Invoke();
        Frames(10);
        Assert.False(Scene.Consent.gameObject.activeSelf);
        Assert.False(Scene.Consent.MPDebug.gameObject.activeSelf);
        Assert.False(Multiplayer.instance.Connected);
        // Denying logs nothing containing "Connect", so no connection was tried.
        Assert.DoesNotContain("Connect", output.ToString());
    }

    [Fact]
    public void Accept_without_a_server_shows_the_debug_text_and_the_game_goes_on()
    {
        Frames(1);
        Scene.Consent.Accept.onClick.Invoke();
        Assert.False(Scene.Consent.gameObject.activeSelf);
        Assert.True(Scene.Consent.MPDebug.gameObject.activeSelf);
        // The failed connection shows up as a logged exception, yet the player keeps landing
        // normally afterwards.
        Until(() => output.ToString().Contains("Error: Exception:"));
        Frames(60);
        Assert.StartsWith("Connected: False", Scene.Consent.MPDebug.text);
        Assert.False(Scene.Player.Airborne);
    }
}

/*
 * Drives the game's multiplayer client over loopback TCP on port 6062, with a RelayServer from
 * Serve, or in one test a bare TcpListener, taking the game's connection, and Peer objects acting
 * as other games on that port. Each test presses the consent button through Accept, then steps the
 * engine with Frames and Until so socket callbacks get processed between frames. It checks the
 * static Multiplayer.clientNames, the remote player visuals and the debug text. Peers write frames
 * with a one-byte length prefix but read frames with a four-byte one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// The start's scene against the stand-in server; a plain socket plays the other game by the
/// protocol.
/// </summary>
public class MultiplayerTests : SceneTest
{
    /// <summary>
    /// Stays null unless Serve runs; the split-packet test never sets it.
    /// </summary>
    private RelayServer server;

    private void Serve(int maxGames = 8)
    {
        server = new RelayServer(maxGames);
        server.Start();
    }

    /// <summary>
    /// The base quits the engine before the server stops, and the null check covers tests that
    /// never started a server.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        server?.Stop();
    }

    /// <summary>
    /// The consent button's listeners are what start the game's connection attempt, after one frame
    /// has been stepped.
    /// </summary>
    private void Accept()
    {
        Frames(1);
        Scene.Consent.Accept.onClick.Invoke();
    }

    /// <summary>
    /// First throws when no entry has the name, so callers wait for the name with Until before
    /// calling this.
    /// </summary>
    private static string IdOf(string name) => Multiplayer.clientNames.First(pair => pair.Value == name).Key;
    /// <summary>
    /// Byte 1 gives the UTF-8 length of the id that starts at byte 2; a body of type, 3, 'a', 'b',
    /// 'c' yields "abc".
    /// </summary>
    private static string IdIn(byte[] body) => Encoding.UTF8.GetString(body, 2, body[1]);
    private static string Debug => Scene.Consent.MPDebug.text;

    private sealed class Peer : IDisposable
    {
        /// <summary>
        /// The connection opens in the field initializer, so a Peer can only be built once
        /// something listens on 6062.
        /// </summary>
        private readonly TcpClient client = new("127.0.0.1", 6062);

        /// <summary>
        /// Each step waits for the reply's type byte before the next send, so a constructed Peer
        /// has finished the exchange the handshake test relies on.
        /// </summary>
        public Peer(string name)
        {
            // A missing reply then fails the test after five seconds instead of blocking forever.
            client.GetStream().ReadTimeout = 5000;
            Send(0xCC, 0x02);
            Assert.Equal(0xCD, Receive()[0]);
            Send(new byte[] { 0xCD, (byte)name.Length }.Concat(Encoding.UTF8.GetBytes(name)).ToArray());
            Assert.Equal(0xCF, Receive()[0]);
        }

        /// <summary>
        /// The single prefix byte is the body length, so bodies are limited to 255 bytes;
        /// SendState's 17-byte body goes out as 18 bytes starting with 17.
        /// </summary>
        public void Send(params byte[] body) => client.GetStream().Write(body.Prepend((byte)body.Length).ToArray());

        /// <summary>
        /// Layout: type byte, x, y and velocityY as four-byte floats in BitConverter order, then
        /// four flag bytes: airborne, landed, an always-zero byte, jumped.
        /// </summary>
        public void SendState(float x, float y, float velocityY, bool airborne, bool landed = false, bool jumped = false)
        {
            var body = new List<byte> { 0x72 };
            body.AddRange(BitConverter.GetBytes(x).Concat(BitConverter.GetBytes(y)).Concat(BitConverter.GetBytes(velocityY)));
            body.AddRange(new[] { airborne, landed, false, jumped }.Select(flag => (byte)(flag ? 1 : 0)));
            Send(body.ToArray());
        }

        /// <summary>
        /// ReadExactly keeps reading across partial reads until the four-byte length, then the
        /// whole body, has arrived.
        /// </summary>
        public byte[] Receive()
        {
            var length = new byte[4];
            client.GetStream().ReadExactly(length);
            var body = new byte[BitConverter.ToInt32(length)];
            client.GetStream().ReadExactly(body);
            return body;
        }

        /// <summary>
        /// Bytes already buffered on the socket, so a drain loop can stop without blocking on
        /// Receive.
        /// </summary>
        public int Available => client.Available;

        /// <summary>
        /// Frames of other types are discarded; if none of this type comes, Receive's timeout ends
        /// the wait.
        /// </summary>
        public byte[] ReceiveType(byte type)
        {
            byte[] body;
            while ((body = Receive())[0] != type) { }
            return body;
        }

        public void Dispose() => client.Dispose();
    }

    [Fact]
    public void Handshake_connects_and_fills_the_names_from_the_list_and_the_broadcast()
    {
        Serve();
        using var first = new Peer("first");
        // The peer joined before the game, so the game's list already holds one name.
        Accept();
        Until(() => Multiplayer.clientNames.ContainsValue("first"));
        Assert.Contains("Received 1 connected username.", output.ToString());
        // The game's own join frame, as the first peer sees it, ends with the OS user name.
        byte[] joined = first.ReceiveType(0xCA);
        Assert.EndsWith(Environment.UserName, Encoding.UTF8.GetString(joined));

        // This peer joins after the game, so its name can only reach the game by a later message.
        using var second = new Peer("second");
        Until(() => Multiplayer.clientNames.ContainsValue("second"));
        Assert.StartsWith("Connected: True", Debug);
    }

    [Fact]
    public void A_packet_split_across_two_reads_is_put_back_together()
    {
        // The test listens on the port itself so that it controls how the bytes are split.
        var listener = new TcpListener(IPAddress.Loopback, 6062);
        listener.Start();
        Accept();
        using TcpClient game = listener.AcceptTcpClient();
        // Stopping the listener ends new accepts only; the accepted connection stays open.
        listener.Stop();
        // A four-byte length of 13 followed by 13 body bytes, 17 in all.
        byte[] list = new byte[] { 13, 0, 0, 0, 0xCF, 1, 0, 0, 0, 1, (byte)'7', 5 }.Concat(Encoding.UTF8.GetBytes("split")).ToArray();
        // The first write stops six bytes in, inside the body, so the game must keep the partial
        // read and join it with the rest.
        game.GetStream().Write(list, 0, 6);
        Frames(10);
        game.GetStream().Write(list, 6, list.Length - 6);
        Until(() => Multiplayer.clientNames.ContainsValue("split"));
    }

    [Fact]
    public void The_state_goes_out_at_UpdateRate_with_one_shot_flags()
    {
        Serve();
        using var peer = new Peer("watcher");
        Frames(60); // landed, so hasLanded waits to be sent
        // Ten frames a second means 60 frames at 1/60 second should yield about ten states.
        Accept();
        Until(() => Multiplayer.clientNames.ContainsValue("watcher"));
        Frames(60);
        // Lets the last frames arrive before the buffered data is drained.
        System.Threading.Thread.Sleep(200);
        var states = new List<byte[]>();
        while (peer.Available > 0)
            states.Add(peer.Receive());
        states.RemoveAll(body => body[0] != 0x3D);

        Assert.InRange(states.Count, 8, 11); // 10 a second, in whole frames
        // Type byte, id length byte, id, then three floats; with a two-byte id the flags begin at
        // 2 + 2 + 12 = 16.
        int flags = 2 + states[0][1] + 12;
        Assert.Equal(Scene.Player.transform.position.x, BitConverter.ToSingle(states[0], flags - 12));
        Assert.Equal(0.5f, BitConverter.ToSingle(states[0], flags - 8));
        // The landed flag is set only in the first state sent after the landing, and every later
        // state clears it.
        Assert.Equal(new byte[] { 0, 1, 0, 0 }, states[0][flags..]);
        Assert.All(states.Skip(1), body => Assert.Equal(new byte[] { 0, 0, 0, 0 }, body[flags..]));
    }

    [Fact]
    public void A_remote_player_appears_in_a_hue_moves_smoothly_animates_and_shows_its_name()
    {
        Serve();
        Accept();
        // Waiting for the empty list makes the peer join after the game has connected.
        Until(() => output.ToString().Contains("Received 0 connected usernames."));
        using var peer = new Peer("remote");
        peer.SendState(1, 2, 0, false);
        Until(() => Scene.Remotes.visualOutput.childCount == 1);
        Transform visual = Scene.Remotes.visualOutput.GetChild(0);
        // Each remote visual is named by the sender's id.
        Assert.Equal(IdOf("remote"), visual.name);
        Assert.Equal(new Vector3(1, 2), visual.position);
        Color hue = visual.GetChild(0).GetComponent<SpriteRenderer>().color;
        // Only the brightest and dimmest channels are pinned, so whichever hue the id gets, the
        // color has the same saturation and value.
        Assert.Equal(0.8f, Math.Max(hue.r, Math.Max(hue.g, hue.b)), 4);
        Assert.Equal(0.232f, Math.Min(hue.r, Math.Min(hue.g, hue.b)), 4);

        peer.SendState(2, 2, 0, false, landed: true);
        // One frame after the new state the visual is partway from 1 to 2, and after seven more it
        // sits on the target.
        Until(() => visual.position.x > 1);
        Assert.True(visual.position.x < 2);
        Frames(7);
        Assert.Equal(2f, visual.position.x);
        peer.SendState(8, 2, 5, true, jumped: true);
        // This state is expected to land on x = 8 in a single step, with no in-between positions.
        Until(() => visual.position.x > 2);
        Assert.Equal(8f, visual.position.x);

        PlayerAnimator animator = visual.GetComponent<PlayerAnimator>();
        Assert.Same(animator.PlayerFaces[1], animator.PlayerFace.sprite);
        Assert.Equal(1, Count($"Sound: RemotePlayers/{visual.name}/Land"));
        Assert.Equal(1, Count($"Sound: RemotePlayers/{visual.name}/Jump"));
        Assert.Equal("remote", animator.MPUsername.text);
        Assert.Equal("Connected: True\nConnected clients: 1", Debug);

        // Closing the socket must bring the renderer's client count back to zero.
        peer.Dispose();
        Until(() => MPRenderer.ClientCount == 0);
    }

    [Fact]
    public void A_leaving_player_is_removed_and_quitting_leaves_the_server()
    {
        Serve();
        using var watcher = new Peer("watcher");
        Accept();
        Until(() => Multiplayer.clientNames.ContainsValue("watcher"));
        // The id the game received, taken from its own join frame.
        string game = IdIn(watcher.ReceiveType(0xCA));
        // Not in a using, because the test closes it midway.
        var leaver = new Peer("leaver");
        leaver.SendState(3, 0.5f, 0, false);
        Until(() => Scene.Remotes.visualOutput.childCount == 1);

        leaver.Dispose();
        Until(() => Scene.Remotes.visualOutput.childCount == 0);
        Assert.False(Multiplayer.clientNames.ContainsValue("leaver"));
        // The debug text is refreshed by a frame, so one runs before reading it.
        Frames(1);
        Assert.EndsWith("Connected clients: 0", Debug);

        // Quitting makes the game leave, and the watcher sees a leave frame carrying the game's
        // id.
        Engine.Quit();
        while (IdIn(watcher.ReceiveType(0x4D)) != game) { } // the leaver's goes first
    }

    [Fact]
    public void A_full_server_is_logged_as_warnings_and_the_connection_closed()
    {
        // With one slot, taken by the first peer, the game's own join is refused.
        Serve(1);
        using var first = new Peer("first");
        Accept();
        // The game reports the refusal as two warnings and drops its connection.
        Until(() => !Multiplayer.instance.Connected && output.ToString().Contains("Server is not satisfied."));
        Assert.Contains("Warning: Server is not satisfied.\nWarning: The server is full.", output.ToString().ReplaceLineEndings("\n"));
    }
}

// Stand-in for the game's server: relays between the connected games on this machine's loopback
// port 6062, by the protocol that src/Multiplayer.cs speaks, and nothing more.
// Usage: dotnet run --project stubs/Server [maximum number of games, default 8]
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class RelayServer
{
    private class Game
    {
        public TcpClient Client;
        public string Id;
        public string Name;
    }

    private readonly int maxGames;
    private readonly TcpListener listener = new(IPAddress.Loopback, 6062);
    private readonly List<Game> games = new();
    private static int lastId;

    public RelayServer(int maxGames) => this.maxGames = maxGames;

    public static void Main(string[] args)
    {
        var server = new RelayServer(args.Length > 0 ? int.Parse(args[0]) : 8);
        server.Start();
        Console.WriteLine($"Server listening on 127.0.0.1:6062 for up to {server.maxGames} games.");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        listener.Start();
        _ = AcceptGames();
    }

    public void Stop()
    {
        listener.Stop();
        lock (games)
            games.ForEach(game => game.Client.Close());
    }

    private async Task AcceptGames()
    {
        try
        {
            while (true)
                _ = Serve(await listener.AcceptTcpClientAsync());
        }
        catch (Exception) { /* stopped */ }
    }

    /// <summary>Reads the stream by its length bytes: one length byte, then the body.</summary>
    private async Task Serve(TcpClient client)
    {
        var game = new Game { Client = client, Id = Interlocked.Increment(ref lastId).ToString() };
        var stream = client.GetStream();
        var length = new byte[1];
        try
        {
            while (true)
            {
                await stream.ReadExactlyAsync(length);
                var body = new byte[length[0]];
                await stream.ReadExactlyAsync(body);
                if (body.Length > 0)
                    Handle(game, body);
            }
        }
        catch (Exception) { /* the connection ended */ }
        client.Close();
        lock (games)
        {
            if (!games.Remove(game))
                return;
            Console.WriteLine($"Game {game.Id} left.");
            foreach (Game other in games)
                Send(other, Packet(0x4D, game.Id));
        }
    }

    private void Handle(Game game, byte[] body)
    {
        lock (games)
        {
            switch (body[0])
            {
                case 0xCC: // REQ_CONNECTION
                    if (games.Count >= maxGames)
                    {
                        Console.WriteLine($"Game {game.Id} refused: the server is full.");
                        Send(game, Packet(0x00, "The server is full."));
                        game.Client.Close();
                        return;
                    }
                    games.Add(game);
                    Console.WriteLine($"Game {game.Id} connected.");
                    Send(game, new byte[] { 0xCD });
                    break;
                case 0xCD when games.Contains(game): // the user's name
                    game.Name = Encoding.UTF8.GetString(body, 2, body[1]);
                    Console.WriteLine($"Game {game.Id} is {game.Name}.");
                    var named = games.Where(other => other != game && other.Name != null).ToList();
                    var list = new List<byte> { 0xCF };
                    var count = new byte[4];
                    BinaryPrimitives.WriteInt32LittleEndian(count, named.Count);
                    list.AddRange(count);
                    named.ForEach(other => list.AddRange(Packet(null, other.Id, other.Name)));
                    Send(game, list.ToArray());
                    foreach (Game other in games.Where(other => other != game))
                        Send(other, Packet(0xCA, game.Id, game.Name));
                    break;
                case 0x72 when game.Name != null: // the player's state
                    foreach (Game other in games.Where(other => other != game && other.Name != null))
                        Send(other, Packet(0x3D, game.Id).Concat(body.Skip(1)).ToArray());
                    break;
            }
        }
    }

    /// <summary>The type byte, if any, then each string after its length byte.</summary>
    private static byte[] Packet(byte? type, params string[] strings)
    {
        var packet = new List<byte>();
        if (type != null)
            packet.Add(type.Value);
        foreach (string text in strings)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            packet.Add((byte)bytes.Length);
            packet.AddRange(bytes);
        }
        return packet.ToArray();
    }

    /// <summary>A 4-byte little-endian length, then the body.</summary>
    private static void Send(Game game, byte[] body)
    {
        var packet = new byte[4 + body.Length];
        BinaryPrimitives.WriteInt32LittleEndian(packet, body.Length);
        body.CopyTo(packet, 4);
        try
        {
            game.Client.GetStream().Write(packet);
        }
        catch (Exception) { /* the game has gone; its reader cleans up */ }
    }
}

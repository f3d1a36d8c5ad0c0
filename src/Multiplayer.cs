/*
 * Connects to a TCP server, exchanges this player's state, and turns server messages into the
 * shared name table and remote player visuals. A background read loop copies raw reads into a
 * concurrent queue; Update drains it, joins partial frames, and dispatches each frame on its first
 * byte. The handshake sends a connection request, answers the server's username request, and waits
 * for the client list or a name broadcast to set the ready flag; after that Update sends position,
 * vertical velocity and event flags about UpdateRate times a second. Incoming frames carry a
 * 4-byte length prefix, outgoing ones a single length byte.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Multiplayer : MonoBehaviour
{
    public static Multiplayer instance;
    public string targetIP = "localhost";
    public TextMeshProUGUI dbg;
    private TcpClient client;
    private NetworkStream stream;
    private bool _connected = false;
    private bool _ready = false;
    public bool Connected => _connected;
    /// <summary>
    /// Reused by every read, so each read is copied out before being queued.
    /// </summary>
    private byte[] buffer = new byte[8192];
    /// <summary>
    /// Client identifier to username; PlayerAnimator reads it to label remote players, and TryAdd
    /// below keeps the first name stored for an id.
    /// </summary>
    public static Dictionary<string, string> clientNames = new();
    /// <summary>
    /// Sends per second; MPRenderer also uses it as its interpolation interval.
    /// </summary>
    public static int UpdateRate = 10;

    private readonly ConcurrentQueue<byte[]> receivedMessages = new ConcurrentQueue<byte[]>();
    private byte[] pending = new byte[0];
    public float lastUpdate;
    private void Awake()
    {
        instance = this;
    }
    public async void TryConnect()
    {
        await ConnectToServer();
    }
    /// <summary>
    /// Advances first, then reads, so it returns the count bytes after the current position.
    /// </summary>
    private static byte[] GetRangeFromEnumerator(ref System.Collections.IEnumerator enumerator, int count)
    {
        byte[] buf = new byte[count];
        for (int i = 0; i < count; i++)
        {
            enumerator.MoveNext();
            buf[i] = (byte)enumerator.Current;
        }
        return buf;
    }
    /// <summary>
    /// Starts with the current element, so it suits a header whose first byte the caller's MoveNext
    /// has already reached.
    /// </summary>
    private static byte[] GetRangeFromEnumeratorInclusive(ref System.Collections.IEnumerator enumerator, int count)
    {
        byte[] buf = new byte[count];
        buf[0] = (byte)enumerator.Current;
        for (int i = 0; i < count-1; i++)
        {
            enumerator.MoveNext();
            buf[i+1] = (byte)enumerator.Current;
        }
        return buf;
    }
    /// <summary>
    /// end is inclusive: GetRange(buf, 2, 5) returns the 4 bytes at indices 2 to 5.
    /// </summary>
    private static byte[] GetRange(ref byte[] arr, int start, int end)
    {
        int len = end - start + 1;
        byte[] buf = new byte[len];
        for (int i = 0; i < len; i++)
        {
            buf[i] = arr[start + i];
        }
        return buf;
    }
    /// <summary>
    /// Appends 16 bytes: x, y and vertical velocity as 4-byte floats, then airborne, landed, emoted
    /// and jumped as 0 or 1; the one-shot flags are cleared so each event goes out once.
    /// </summary>
    private static void InsertPlayerData(ref List<byte> msg)
    {
        Vector2 plrPos = PlayerScript.instance.transform.position;
        msg.AddRange(BitConverter.GetBytes(plrPos.x));
        msg.AddRange(BitConverter.GetBytes(plrPos.y));
        PlayerScript plr = PlayerScript.instance;
        msg.AddRange(BitConverter.GetBytes(plr.velocity.y));
        msg.Add((byte)(plr.Airborne ? 1 : 0));
        msg.Add((byte)(plr.hasLanded ? 1 : 0));
        msg.Add((byte)(plr.hasEmoted ? 1 : 0));
        msg.Add((byte)(plr.hasJumped ? 1 : 0));
        plr.hasEmoted = false; plr.hasLanded = false; plr.hasJumped = false;
    }
    private void Update()
    {
        while (receivedMessages.TryDequeue(out var chunk))
        {
            // A packet cut off at the end of one read is completed by the next.
            var data = pending.Concat(chunk).ToArray();
            pending = new byte[0];
            int start = 0;
            var enumerator = data.GetEnumerator();
            // Each pass starts with the enumerator on the first length byte of the next frame,
            // because the reads below consume exactly 4 + len bytes; start tracks the same offset
            // for the completeness check.
            while (enumerator.MoveNext())
            {
                // Keeps the rest for the next chunk when the header or payload is incomplete: with
                // 10 bytes left and a declared length of 8, 4 + 8 exceeds 10.
                if (data.Length - start < 4 || BitConverter.ToInt32(data, start) > data.Length - start - 4)
                {
                    pending = data.Skip(start).ToArray();
                    break;
                }
                var len = BitConverter.ToInt32(GetRangeFromEnumeratorInclusive(ref enumerator, 4));
                // A negative length ends parsing of that chunk.
                if (len < 0)
                {
                    break;
                }
                start += 4 + len;
                try
                {
                    // The completeness check guarantees the payload is present, so the enumerator
                    // is already past it if a handler below throws and the catch skips the frame.
                    var buffer = GetRangeFromEnumerator(ref enumerator, len);
                    switch (buffer[0])
                    {
                        // Payload: a length byte at index 1 and that many text bytes from index 2;
                        // the connection is closed afterward.
                        case 0: //IS_FULL (0x0)
                            {
                                Debug.LogWarning("Server is not satisfied.");
                                byte msgLength = buffer[1];
                                Debug.LogWarning(System.Text.Encoding.UTF8.GetString(GetRange(ref buffer, 2, msgLength+1)));
                                client.Close();
                                break;
                            }
                        case 0xCD: // REQ_USERNAME (0xCD)
                            {
                                Debug.Log("Server wants your username.");
                                List<byte> sendPkt = new();
                                var usr = Environment.UserName;
                                var usrBytes = System.Text.Encoding.UTF8.GetBytes(usr);
                                // Reply layout: total count, 0xCD, name length, name bytes; the
                                // count covers every byte after itself.
                                sendPkt.Add(0xCD); sendPkt.Add((byte)usrBytes.Length);
                                sendPkt.AddRange(usrBytes);
                                sendPkt.Insert(0, (byte)sendPkt.Count);
                                SendMessageToServer(sendPkt.ToArray());
                                break;
                            }
                        case 0xCF: // CONT_MSG (0xCF)
                            {
                                Debug.Log("Successfully connected!");
                                // Payload: entry count as a 4-byte int at indices 1 to 4, then
                                // entries of id length, id, name length and name starting at index
                                // 5.
                                int nClientNames = BitConverter.ToInt32(GetRange(ref buffer, 1, 4));
                                Debug.Log("Received " + nClientNames + " connected " + (nClientNames == 1 ? "username." : "usernames."));
                                int offset = 0;
                                for(int i = 0; i < nClientNames; i++)
                                {
                                    // Example: idLen 3 and usernameLen 4 put the id at 6 to 8, the
                                    // name length at 9 and the name at 10 to 13; offset becomes 9,
                                    // so the next entry starts at 14.
                                    byte clientIdLen = buffer[offset+5];
                                    string clientId = System.Text.Encoding.UTF8.GetString(GetRange(ref buffer, offset + 5 + 1, offset + 5 + clientIdLen));
                                    int startOfUsernameLen = offset + 5 + clientIdLen + 1;
                                    byte usernameLen = buffer[startOfUsernameLen];
                                    string clientUsername = System.Text.Encoding.UTF8.GetString(GetRange(ref buffer, startOfUsernameLen+1, startOfUsernameLen + usernameLen));
                                    offset += clientIdLen + usernameLen + 2;
                                    clientNames.TryAdd(clientId, clientUsername);
                                }
                                _ready = true;
                                break;
                            }
                        case 0xCA: // USERNAME_BC (0xCA)
                            {
                                Debug.Log("Received a new connected username.");
                                // Same layout as one entry of the list above, starting at index 1.
                                byte clientIdLen = buffer[1];
                                string clientId = System.Text.Encoding.UTF8.GetString(GetRange(ref buffer, 2, 1 + clientIdLen));
                                int startOfUsernameLen = 2 + clientIdLen;
                                byte usernameLen = buffer[startOfUsernameLen];
                                string clientUsername = System.Text.Encoding.UTF8.GetString(GetRange(ref buffer, startOfUsernameLen+1, startOfUsernameLen + usernameLen));
                                clientNames.TryAdd(clientId, clientUsername);
                                _ready = true;
                                break;
                            }
                        case 0x4D: // DISCONNECT (0x4D)
                            {
                                byte idLen = buffer[1];
                                var clientId = System.Text.Encoding.UTF8.GetString(GetRange(ref buffer, 2, idLen+1));
                                Debug.Log("Client ID " + clientId + " disconnected.");
                                // RemoveClient indexes its dictionary directly, so an id with no
                                // visual throws there and the catch below absorbs it after the
                                // name is gone.
                                clientNames.Remove(clientId);
                                MPRenderer.RemoveClient(clientId);
                                break;
                            }
                        // Payload: id length, id, then x, y and vertical velocity floats and four
                        // flag bytes that count only when exactly 1; with idLen 3, x sits at 5 to
                        // 8, y at 9 to 12, velocity at 13 to 16 and the flags at 17 to 20.
                        case 0x3D:
                            {
                                byte idLen = buffer[1];
                                var clientId = System.Text.Encoding.UTF8.GetString(GetRange(ref buffer, 2, idLen + 1));
                                var posX = BitConverter.ToSingle(GetRange(ref buffer, idLen + 2, idLen + 5));
                                var posY = BitConverter.ToSingle(GetRange(ref buffer, idLen + 6, idLen + 9));
                                var velY = BitConverter.ToSingle(GetRange(ref buffer, idLen + 10, idLen + 13));
                                var air = buffer[idLen + 14] == 1;
                                var land = buffer[idLen + 15] == 1;
                                var emote = buffer[idLen + 16] == 1;
                                var jump = buffer[idLen + 17] == 1;
                                MPRenderer.WriteData(clientId, new MPData
                                {
                                    position = new(posX, posY),
                                    velocityY = velY,
                                    airborne = air, landed = land, emoted = emote, jumped = jump
                                });
                                break;
                            }
                    }
                }
                catch (Exception)
                {
                    /* ignore, bad packet */
                }
            }
        }
        dbg.text = "Connected: " + _connected.ToString() + "\n" + "Connected clients: " + MPRenderer.ClientCount;
        // Sends no state until the client list or a broadcast has set _ready, then at most once
        // per 1/UpdateRate seconds, 0.1 s at the default 10.
        if (_ready && Time.realtimeSinceStartup - lastUpdate > (1 / (float)UpdateRate))
        {
            lastUpdate = Time.realtimeSinceStartup;
            List<byte> outpacket = new() { 0x72 };
            InsertPlayerData(ref outpacket);
            // Frame: length byte 17, tag 0x72, then the 16 data bytes.
            outpacket.Insert(0, (byte)outpacket.Count);
            SendMessageToServer(outpacket.ToArray());
        }
        
    }
    private async Task ConnectToServer()
    {
        try
        {
            client = new TcpClient();
            // Failure to connect is caught below and logged, leaving _connected false.
            await client.ConnectAsync(targetIP, 6062);
            stream = client.GetStream();
            _connected = true;
            Debug.Log("Connected to Server!");

            // Start listening for data
            _ = ReceivePacketsAsync();
            // The read loop is already running when this request goes out, so the server's reply
            // is collected; the first byte 0x02 counts the two bytes after it.
            SendMessageToServer(new byte[] { 0x02, 0xCC, 0x02 }); // REQ_CONNECTION
        }
        catch (Exception e)
        {
            Debug.LogError($"Exception: {e.Message}");
        }
    }
    private static byte[] GetRangeFromEnumerator(ref IEnumerator<byte> enumerator, int count)
    {
        byte[] buf = new byte[count];
        for (int i = 0; i < count; i++)
        {
            enumerator.MoveNext();
            buf[i] = enumerator.Current;
        }
        return buf;
    }

    /// <summary>
    /// Runs until the server closes the connection, a read fails or _connected is cleared; read
    /// boundaries need not match frame boundaries, which Update handles through pending.
    /// </summary>
    private async Task ReceivePacketsAsync()
    {
        try
        {
            while (_connected)
            {
                int bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length);
                // A zero-byte read means the server closed its end.
                if (bytesRead == 0)
                {
                    Debug.Log("Server has disconnected.");
                    _connected = false;
                    break;
                }

                byte[] data = new byte[bytesRead];
                System.Buffer.BlockCopy(buffer, 0, data, 0, bytesRead);

                receivedMessages.Enqueue(data);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Exception in receiving data: {e.Message}");
            _connected = false;
        }
    }

    // Method to send a message to the server
    public async void SendMessageToServer(byte[] data)
    {
        // Data sent before connecting, or after disconnecting, is dropped with a warning.
        if (!_connected)
        {
            Debug.LogWarning("Not connected to the server.");
            return;
        }
        try
        {
            await stream.WriteAsync(data, 0, data.Length);
        }
        catch (Exception e)
        {
            Debug.LogError($"Exception in sending data: {e.Message}");
        }
    }
    private void OnApplicationQuit()
    {
        if (client != null)
        {
            // Clearing _connected first keeps the receive loop from starting another read.
            _connected = false;
            stream?.Close();
            client.Close();
        }
    }
}

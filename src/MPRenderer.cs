/*
 * Keeps one visual per remote client, keyed by identifier in two static dictionaries that must
 * stay in step. Multiplayer feeds each received state through WriteData, which creates the visual
 * the first time an identifier appears, and Update then moves and animates every visual each
 * frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MPRenderer : MonoBehaviour
{
    public static MPRenderer instance;
    public GameObject visual;
    public Transform visualOutput;
    static Dictionary<string, GameObject> clients = new();
    static Dictionary<string, MPData> clientData = new();
    public static int ClientCount = 0;
    private void Awake()
    {
        instance = this;
    }
    public static void AddClient(string ident, MPData dat)
    {
        Debug.Log("Connected client " + ident);
        // WriteData checks for an existing entry before calling this, since Dictionary.Add throws
        // on a repeated identifier.
        GameObject player = Instantiate(instance.visual, instance.visualOutput);
        // Random hue with saturation 0.71 and value 0.8, applied to the first child's sprite.
        player.transform.GetChild(0).GetComponent<SpriteRenderer>().color = Essentials.ColorFromHSV(UnityEngine.Random.Range(0f, 360f), 0.71f, 0.8f);
        player.name = ident;
        player.transform.position = dat.position;
        clients.Add(ident, player);
        dat.lastPosition = clients[ident].transform.position;
        dat.creationTime = Time.realtimeSinceStartup;
        clientData.Add(ident, dat);
        ClientCount++;
    }
    public static void RemoveClient(string ident)
    {
        DestroyImmediate(clients[ident]);
        clients.Remove(ident);
        clientData.Remove(ident);
        ClientCount--;
    }
    public static void WriteData(string ident, MPData dat)
    {
        if (clients.ContainsKey(ident))
        {
            // Interpolation restarts from where the visual stands now, timed from this arrival.
            dat.lastPosition = clients[ident].transform.position;
            dat.creationTime = Time.realtimeSinceStartup;
            clientData[ident] = dat;
            return;
        }
        AddClient(ident, dat);
    }
    private void Update()
    {
        foreach (string clientId in clients.Keys)
        {
            GameObject player = clients[clientId];
            MPData dat = clientData[clientId];
            // Jumps of 5 units or more snap instead of sliding.
            if (Vector2.Distance(dat.position, dat.lastPosition) < 5)
            {
                // The Lerp factor is elapsed time over one send interval: at UpdateRate 10 it
                // reaches 1 after 0.1 s, and Lerp clamps it there.
                player.transform.position = Vector3.Lerp(dat.lastPosition, dat.position, (Time.realtimeSinceStartup - dat.creationTime)/(1/(float)Multiplayer.UpdateRate));
            }
            else
            {
                player.transform.position = dat.position;
            }
            // Vertical velocity is integrated locally with the player's gravity between updates
            // and zeroed on the ground.
            dat.velocityY = dat.airborne ? dat.velocityY - PlayerScript.instance.Gravity * Time.deltaTime : 0;
            player.GetComponent<PlayerAnimator>().Render(dat.airborne, dat.landed, dat.velocityY, dat.emoted, (dat.position - dat.lastPosition).normalized.x, true, dat.jumped, clientId);
            // One-shot flags are cleared and written back so sounds and faces trigger once per
            // received event.
            dat.jumped = false; dat.emoted = false; dat.landed = false;
            clientData[clientId] = dat;
        }
    }
}

/*
 * Bundles position, previous position, vertical speed, creation time and four action flags.
 */
using UnityEngine;

public struct MPData {
    public Vector2 position;
    public Vector2 lastPosition;
    public float creationTime;
    public float velocityY;
    public bool airborne;
    public bool landed;
    public bool emoted;
    public bool jumped;
}

/*
 * Squashes, stretches and re-faces a player sprite each time Render is called, from movement state
 * passed in by the caller; remote players also get their jump and land sounds and a username
 * label. Width is the reciprocal of height, so the two scales always multiply to 1.
 */
using TMPro;
using UnityEngine;

public class PlayerAnimator : MonoBehaviour
{
    public Transform PlayerBody;
    public SpriteRenderer PlayerFace;
    public Sprite[] PlayerFaces;
    public Transform[] PlayerOutlines;
    public TextMeshProUGUI MPUsername;
    float outlineConstant = 0.125f;
    float squishAmount = 0.3f;
    float landStretch= 0.25f;
    float landAnimSpeed = 12;

    float lastLand = -100f;
    public void Render(bool airborne, bool landed, float velocityY, bool emoted, float WAxis, bool multiplayer = false, bool jumped = false, string clientId = "")
    {
        float squish = 0;
        if (multiplayer)
        {
            if (jumped)
            {
                GetComponent<MPSFX>().PlaySoundId(0);
            }
            if (landed)
            {
                GetComponent<MPSFX>().PlaySoundId(1);
            }
            if (Multiplayer.clientNames.ContainsKey(clientId))
            {
                MPUsername.text = Multiplayer.clientNames[clientId];
            }
        }
        // A landing starts a squash that lasts 1/landAnimSpeed, 1/12 s, shrinking linearly from
        // landStretch 0.25 to 0; moving then overrides the emote face.
        if (landed)
        {
            lastLand = Time.realtimeSinceStartup;
            PlayerFace.sprite = PlayerFaces[0];
        }
        if (!airborne)
        {
            float landProgress = (Time.realtimeSinceStartup - lastLand) / (1/landAnimSpeed);
            if (landProgress < 1)
            {
                squish = landStretch * Mathf.Clamp(1-landProgress, 0, 1);
            }
            if (emoted)
            {
                PlayerFace.sprite = PlayerFaces[3];
            }
            if (WAxis != 0)
            {
                PlayerFace.sprite = PlayerFaces[0];
            }
        }
        else
        {
            PlayerFace.sprite = velocityY > 0 ? PlayerFaces[1] : PlayerFaces[2];
        }
        // Airborne example: velocityY 10 gives 10/50 = 0.2, so targetHeight 0.8; the clamp caps
        // fast falls at 1.1 and fast rises at 0.7.
        float targetHeight = airborne ? 1 - Mathf.Clamp((velocityY / (15 / squishAmount)), -0.1f, squishAmount) : 1 + squish;
        float targetWidth = 1 / targetHeight;
        var outlineXinv = outlineConstant / targetWidth;
        var outlineYinv = outlineConstant / targetHeight;
        // The x scale takes targetHeight and the y scale targetWidth; the body is raised by half
        // its y-scale change, 0.125 for a scale of 1.25.
        PlayerBody.localPosition = new Vector2(0, (targetWidth - 1) / 2);
        PlayerFace.transform.localPosition = (Vector2)PlayerBody.localPosition;
        PlayerBody.localScale = new Vector2(targetHeight, targetWidth);

        // Facing only changes while moving, so an idle sprite keeps its last direction.
        if (WAxis != 0)
        {
            PlayerFace.transform.localScale = new Vector3(WAxis < 0 ? -2 : 2, 2, 2);
        }

        // Even indices are horizontal bars placed in y, odd ones vertical bars placed in x;
        // indices 1 and 2 are negated to the -0.5 side, so 0 and 3 sit at +0.5. Thickness is 0.125
        // divided by the stretch, and shifting by half of it keeps each bar's outer edge at ±0.5.
        for(int i = 0; i < 4; i++)
        {
            var outline = PlayerOutlines[i];
            bool x = i % 2 == 0;
            var size = x ? outlineYinv : outlineXinv;
            float multiplier = 0.5f;
            if (i % 3 > 0)
            {
                size = -size;
                multiplier = -multiplier;
            }
            if(x)
            {
                outline.localPosition = new Vector3(0, multiplier - size / 2);
                outline.localScale = new Vector3(1, size);
            }
            else
            {
                outline.localPosition = new Vector3(multiplier - size / 2, 0);
                outline.localScale = new Vector3(size, 1);
            }
        }
    }

}

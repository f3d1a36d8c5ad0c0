/*
 * Plays a respawn transition: after a short pause it shrinks an overlay while fading its
 * background images to black, fades a white layer in, moves the player and camera to the level
 * spawn point, then reverses the shrink and fades, clears the player's dying flag and hides
 * itself. All timing uses real time, so the time scale does not affect it. Awake must have set the
 * static instance before the coroutine starts.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Essentials.Easing;

public class Fadeout : MonoBehaviour
{
    public Image[] BGImages;
    public Image WhiteBG;
    public static Fadeout instance;
    private void Awake()
    {
        instance = this;
        gameObject.SetActive(true);
    }
    public static IEnumerator AnimateFadeout()
    {
        yield return new WaitForSecondsRealtime(0.5f);

        instance.gameObject.SetActive(true);

        float start = Time.realtimeSinceStartup;
        float curTime;
        // scale up
        while (true)
        {
            // Progress is clamped to exactly 1, so the equality test after the yield ends the loop
            // only after a frame has been drawn at full value.
            curTime = Mathf.Min((Time.realtimeSinceStartup - start) / 0.5f, 1);
            float t = Essentials.Easing.OutQuart(curTime);

            // Scale eases from 1 down to 0.4.
            float a = 1 - (t * 0.6f);
            instance.transform.localScale = new Vector3(a, a, 1);
            foreach (Image image in instance.BGImages)
            {
                image.color = new Color(0, 0, 0, t);
            }

            yield return null;
            if (curTime == 1)
                break;
        }
        start = Time.realtimeSinceStartup;
        
        while (true)
        {
            curTime = Mathf.Min((Time.realtimeSinceStartup - start) / 0.3f, 1);
            instance.WhiteBG.color = new Color(1, 1, 1, curTime);

            yield return null;
            if (curTime == 1)
                break;
        }

        PlayerScript.instance.velocity = new Vector2(0, 0);
        PlayerScript.instance.transform.position = Level.instance.Spawnpoint.transform.position;
        Camera.main.transform.position = PlayerScript.instance.transform.position + new Vector3(0, PlayerScript.instance.CamVertOffset);

        // scale down
        start = Time.realtimeSinceStartup;
        while (true)
        {
            curTime = Mathf.Min((Time.realtimeSinceStartup - start) / 0.5f, 1);
            float t = Essentials.Easing.InQuart(curTime);

            // Scale returns from 0.4 to 1 while black and white fade out; the white fade is
            // linear, not eased.
            float a = 0.4f + t * 0.6f;
            instance.transform.localScale = new Vector3(a, a, 1);
            foreach (Image image in instance.BGImages)
            {
                image.color = new Color(0, 0, 0, 1-t);
                instance.WhiteBG.color = new Color(1, 1, 1, 1 - curTime);
            }

            yield return null;
            if (curTime == 1)
                break;
        }
        PlayerScript.instance.dying = false;
        instance.gameObject.SetActive(false);
    }
}

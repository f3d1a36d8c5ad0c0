/*
 * Pins a background sun near the view's right edge when the aspect ratio changes, spins its rays,
 * and pulses the sun to the music's beat.
 */
using UnityEngine;
using static Essentials.Easing;

public class BGManager : MonoBehaviour
{
    public AudioSource Music;
    public Transform Rays;
    public Transform Sun;
    public Transform SunFace;

    public float RaySpinSpeed = 10f;
    public float MusicBPM = 132;
    public float SyncDelay;

    public float lastAspect;

    private void Update()
    {
        float aspect = (float)Camera.main.pixelWidth / Camera.main.pixelHeight;

        if (aspect != lastAspect)
        {
            lastAspect = aspect;
            // With 16:9 and orthographic size 5, the sun lands at x of about 6.4.
            aspect--;
            float screenOffset = Camera.main.orthographicSize * aspect / 2f;
            Sun.localPosition = new Vector3(screenOffset*2+2.5f, 2.5f, 10);
            Rays.position = Sun.position;
        }

        var eulerAngles = Rays.eulerAngles;
        Rays.rotation = Quaternion.Euler(eulerAngles.x, eulerAngles.y, (eulerAngles.z - Time.unscaledDeltaTime * RaySpinSpeed) % 360);


        float time = Music.time - SyncDelay;
        // Seconds times beats per second, wrapped to 0..1 per beat; the second pulse runs at half
        // tempo, half a cycle later.
        float sunExpand = OutQuint((time * (MusicBPM / 60)) % 1);
        float rayExpand = OutExpo((time * (MusicBPM / 120) + 0.5f) % 1);

        SunFace.localPosition = new Vector2(0, -0.05f + 0.1f * sunExpand);
        Sun.localScale = new Vector3(0.85f, 0.85f) - new Vector3(0.05f, 0.05f)*rayExpand;
    }
}

/*
 * Moves a 2D player each frame with hand-rolled physics: horizontal input sets x velocity, gravity
 * builds up while airborne, and short raycasts from the collider's bottom corners detect landing
 * and ground contact. Landing snaps the player onto the hit point and zeroes vertical speed, and
 * jump input while grounded adds JumpPower. After moving, the camera eases toward a point offset
 * from the player, the animator gets the frame's state, and falling below y -10 starts a one-time
 * death fade. Setting lockup skips all of this.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PlayerScript : MonoBehaviour
{
    [HideInInspector]
    public Vector2 velocity = Vector2.zero;
    public float Gravity = 9.81f;
    private BoxCollider2D self;
    public float WalkSpeed = 8;
    public float JumpPower = 5;
    [HideInInspector]
    public bool Airborne = true;
    public PlayerAnimator animator;
    public static PlayerScript instance;

    /// <summary>
    /// Offsets in half-collider units; multiplied component-wise by self.size they give the
    /// bottom-left and bottom-right corners, e.g. a 1x2 collider gives (-0.5,-1) and (0.5,-1).
    /// </summary>
    private Vector2[] raycastLocations = new Vector2[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f) };

    public float CamDistMax = 1;
    public float CamVertOffset = 1.5f;
    public float CamSpeed = 3;

    public bool hasLanded = false;
    public bool hasEmoted = false;
    public bool hasJumped = false;
    public bool dying = false;
    public bool lockup = false;

    public AudioSource[] Effects;

    // Start is called before the first frame update
    void Start()
    {
        self = transform.GetComponent<BoxCollider2D>();
        instance = this;
    }

    // Update is called once per frame
    void Update()
    {
        if (!lockup)
        {
            Vector2 newPos = transform.position;
            bool landedThisFrame = false;

            //do keyboard horizontal movement
            float inputDir = Input.GetAxisRaw("Horizontal");
            // Y velocity is reset to 0 whenever grounded, so gravity only accumulates while
            // Airborne.
            velocity = new Vector2(inputDir * WalkSpeed, Airborne ? velocity.y - Gravity * Time.deltaTime : 0);

            RaycastHit2D? hit;


            if (Airborne)
            {
                //find ground
                hit = smartFindFloor(newPos);
                if (hit != null)
                {
                    //get out of the floor!
                    PlaySoundPitched(Effects[1], 0.1f);
                    RaycastHit2D realhit = (RaycastHit2D)hit;
                    Airborne = false;
                    landedThisFrame = true;
                    hasLanded = true;
                    velocity = new Vector2(velocity.x, 0); //set velocity to 0
                    // Puts the center half a collider height above the hit point so the bottom
                    // edge rests on the surface, e.g. hit y 2 with height 1 gives center y 2.5.
                    newPos += new Vector2(0, realhit.point.y - newPos.y + self.size.y / 2);
                }
            }
            else
            {
                // Walking off an edge flips to Airborne, and gravity starts on the next frame.
                if (!isGrounded(newPos))
                    Airborne = true;
            }

            if (!Airborne)
            {
                // Checked after the landing step, so a jump can begin on the very frame of
                // landing; GetButton reads a held button, so holding jump re-jumps on every
                // landing.
                if (Input.GetButton("Jump"))
                {
                    PlaySoundPitched(Effects[0], 0.1f);
                    hasJumped = true;
                    Airborne = true;
                    velocity += new Vector2(0, JumpPower);
                }
            }

            newPos += velocity * Time.deltaTime;


            //set pos
            transform.position = newPos;


            //camera movement & zoom
            Transform cam = Camera.main.transform;
            Vector3 camTarget = cam.position;
            float camDirX = transform.position.x - camTarget.x;
            float camDirY = transform.position.y - (camTarget.y - CamVertOffset);

            // The y test passes whenever the vertical offset is not exact, so the target is nearly
            // always recomputed; x stays CamDistMax from the player on the side the camera was
            // already on.
            if (Mathf.Abs(camDirX) > CamDistMax || Mathf.Abs(camDirY) > 0)
            {
                float camTargetX = transform.position.x + (camDirX < 0 ? CamDistMax : -CamDistMax);
                float camTargetY = transform.position.y;
                camTarget = new Vector3(camTargetX, camTargetY + CamVertOffset, -10);
            }

            // The Lerp factor grows with distance, so a far camera catches up faster, e.g.
            // distance 2, CamSpeed 3, deltaTime 0.016 gives t ≈ 0.096.
            float camRat = (cam.position - camTarget).magnitude;
            cam.position = Vector3.Lerp(cam.position, camTarget, Time.deltaTime * CamSpeed * camRat);

            bool gestureG = Input.GetKeyDown(KeyCode.G);
            if (gestureG)
            {
                hasEmoted = true;
            }
            animator.Render(Airborne, landedThisFrame, velocity.y, gestureG, inputDir, false, false, "");

            // The dying flag keeps the sound and fade from starting again on later frames.
            if (!dying && transform.position.y < -10)
            {
                dying = true;
                PlaySound(Effects[2]);
                StartCoroutine(Fadeout.AnimateFadeout());
            }
        }
    }

    private RaycastHit2D? smartFindFloor(Vector2 pos)
    {
        // The ray length equals this frame's vertical travel, and a hit counts only if it is
        // nearer than that, so zero vertical speed finds nothing.
        Vector2 dir = new Vector2(0, velocity.y * Time.deltaTime);

        foreach (Vector2 ray in raycastLocations)
        {
            RaycastHit2D hit = Physics2D.Raycast(pos + self.size * ray, dir);
            if (hit.collider != null && hit.distance < Mathf.Abs(dir.y))
                return hit;
        }

        return null;
    }


    private bool isGrounded(Vector2 pos)
    {
        // A 0.1-unit probe below each corner; either corner touching counts as grounded.
        Vector2 dir = new Vector2(0, -0.1f);
        //find floor - pls no edge cases
        foreach (Vector2 ray in raycastLocations)
        {
            RaycastHit2D hit = Physics2D.Raycast(pos + self.size * ray, dir);
            if (hit.collider != null && hit.distance < Mathf.Abs(dir.y))
                return true;
        }
        return false;
    }

    void PlaySoundPitched(AudioSource aud, float range)
    {
        // With range 0.1 the pitch falls between 0.9 and 1.1.
        aud.pitch = 1 + Random.Range(-range, range);
        aud.Play();
    }
    void PlaySound(AudioSource aud)
    {
        // Resets any pitch left on this source by an earlier pitched play.
        aud.pitch = 1;
        aud.Play();
    }
}

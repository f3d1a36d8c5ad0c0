/*
 * Plays Sounds[id]; PlayerAnimator passes 0 on a jump and 1 on landing.
 */
using UnityEngine;

public class MPSFX : MonoBehaviour
{
    public AudioSource[] Sounds;
    public void PlaySoundId(int id)
    {
        Sounds[id].Play();
    }
}

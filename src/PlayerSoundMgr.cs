/*
 * Plays the splash clip once through this object's AudioSource.
 */
using UnityEngine;

public class PlayerSoundMgr : MonoBehaviour
{
    public AudioClip splashClip;

    public void Set_Splash()
    {
        GetComponent<AudioSource>().PlayOneShot(splashClip);
    }
}

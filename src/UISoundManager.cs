/*
 * Plays interface sounds: Awake stores the AudioSource and sets the static play_UISound delegate,
 * through which other code plays clips[(int)idx].
 */
using UnityEngine;

public class UISoundManager : MonoBehaviour
{
    public enum UISOUND_IDX { DING, LEVELUP, GETITEM, TADA, SHOO }
    public delegate void dlg_PlayUISound(UISOUND_IDX idx);
    public static dlg_PlayUISound play_UISound;

    // One clip per UISOUND_IDX.
    public AudioClip[] clips;
    private AudioSource m_Audio;

    void Awake()
    {
        m_Audio = GetComponent<AudioSource>();
        UISoundManager.play_UISound = new dlg_PlayUISound(Play_UISound);
    }

    private void Play_UISound(UISOUND_IDX idx)
    {
        m_Audio.PlayOneShot(clips[(int)idx]);
    }
}

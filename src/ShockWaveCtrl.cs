using UnityEngine;

public class ShockWaveCtrl : EffectCtrl
{
    // PlayerManager.Set_Shockwave shows it; it hides itself after a moment.
    void OnEnable()
    {
        m_fTime = 1f;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(GameManager.tagStrings[2]))
        {
            PlayerManager.set_ShockWaveDamage(other.gameObject);
        }
    }
}

using UnityEngine;

public class ShockWaveCtrl : MonoBehaviour
{
    private float m_fTime;

    // PlayerManager.Set_Shockwave shows it; it hides itself after a moment.
    void OnEnable()
    {
        m_fTime = 1f;
    }

    void Update()
    {
        m_fTime -= GameManager.m_fDeltaTime;
        if (m_fTime <= 0f)
        {
            gameObject.SetActive(false);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(GameManager.tagStrings[2]))
        {
            PlayerManager.set_ShockWaveDamage(other.gameObject);
        }
    }
}

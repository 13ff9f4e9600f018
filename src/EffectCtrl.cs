using UnityEngine;

/// <summary>
/// An effect shown on demand that hides itself once m_fTime seconds of play have passed.
/// </summary>
public class EffectCtrl : MonoBehaviour
{
    protected float m_fTime;

    public void Show_Effect(float time)
    {
        m_fTime = time;
        gameObject.SetActive(true);
    }

    void Update()
    {
        m_fTime -= GameManager.m_fDeltaTime;
        if (m_fTime <= 0f)
        {
            gameObject.SetActive(false);
        }
    }
}

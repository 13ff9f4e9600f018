using UnityEngine;

public class BloodSplashCtrl : MonoBehaviour
{
    private float m_fTime;

    // Found by PlayerManager.Awake, so it hides only now.
    void Start()
    {
        gameObject.SetActive(false);
    }

    public void Set_BloodEffect(Transform _parent)
    {
        transform.position = _parent.position;
        m_fTime = 0.5f;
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

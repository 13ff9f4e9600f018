using UnityEngine;
using UnityEngine.UI;

public class TextEffectCtrl : MonoBehaviour
{
    // By txtIdx: egg, mushroom, jewel.
    private static string[] m_Texts = { "HP UP!", "INVINCIBLE!", "JEWEL +1" };
    private float m_fTime;

    public void Set_TextEffect(int txtIdx)
    {
        GetComponent<Text>().text = TextEffectCtrl.m_Texts[txtIdx];
        m_fTime = 1f;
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

/*
 * Counts down invincibility on its panel during play and ends it when the time runs out.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIInvincible : MonoBehaviour
{
    private Text txt_Remain;
    private float m_fRemain;

    void Awake()
    {
        txt_Remain = transform.Find("Txt_Remain").GetComponent<Text>();
    }

    void OnEnable()
    {
        // Each time the panel is shown, the count restarts from PlayerManager.m_fInvincible.
        Init_Invincible();
    }

    public void Init_Invincible()
    {
        m_fRemain = PlayerManager.m_fInvincible;
        // Rounded up, so 2.3 seconds left shows 3.
        txt_Remain.text = Mathf.CeilToInt(m_fRemain).ToString();
    }

    void Update()
    {
        // Only time in play counts, not popups or the count wait.
        if (!GameManager.m_iGameState.Equals(GameManager.GAME_STATE.PLAY))
        {
            return;
        }
        m_fRemain -= GameManager.m_fDeltaTime;
        txt_Remain.text = Mathf.CeilToInt(m_fRemain).ToString();
        if (m_fRemain <= 0f)
        {
            // Clearing the flag also ends InGameManager's yellow health bar loop.
            PlayerManager.pData.isInvincible = false;
            gameObject.SetActive(false);
        }
    }
}

/*
 * Runs a skill button's cooldown: while it lasts the button takes no clicks and the Img_Cool cover
 * shrinks from full to empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISkillButtonCtrl : MonoBehaviour
{
    private Button btn_Skill;
    private Image img_Cool;
    private float m_fDelay, m_fRemain;

    void Awake()
    {
        btn_Skill = GetComponentInChildren<Button>();
        img_Cool = transform.Find("Img_Cool").GetComponent<Image>();
    }

    public bool Set_Pressed(float delay)
    {
        // A zero or negative delay clears any cooldown and always succeeds.
        if (delay <= 0f)
        {
            Set_Cooldown(0f);
            return true;
        }
        // A press during a cooldown is refused.
        if (m_fRemain > 0f)
        {
            return false;
        }
        m_fDelay = delay;
        Set_Cooldown(delay);
        return true;
    }

    void Update()
    {
        if (m_fRemain > 0f)
        {
            Set_Cooldown(m_fRemain - GameManager.m_fDeltaTime);
        }
    }

    private void Set_Cooldown(float remain)
    {
        // Clamped at zero so the exact comparison below can enable the button; with a delay of 4
        // and 1 left, the cover fills 0.25.
        m_fRemain = remain > 0f ? remain : 0f;
        btn_Skill.interactable = m_fRemain.Equals(0f);
        // The cover shrinks as the cooldown runs out.
        img_Cool.fillAmount = m_fRemain > 0f ? m_fRemain / m_fDelay : 0f;
    }
}

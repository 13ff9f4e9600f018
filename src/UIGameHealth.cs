/*
 * Shows the current target's name and level and its health as a bar fraction.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGameHealth : MonoBehaviour
{
    private Text txt_Name;
    private Image img_HealthBar;
    private float m_fMaxHealth = 1f;

    void Awake()
    {
        txt_Name = transform.Find("Txt_Name").GetComponent<Text>();
        img_HealthBar = transform.Find("Img_HealthBar").GetComponent<Image>();
    }

    public void Set_GameHealth(GameManager.DINO_IDX dinoIndex, int _level, float _health)
    {
        txt_Name.text = dinoIndex + " Lv." + _level;
        m_fMaxHealth = _health;
    }

    public void Set_GameHealthBar(float _hp)
    {
        // Divides by the max health set last: 90 of 120 fills three quarters; before any target it
        // divides by 1.
        img_HealthBar.fillAmount = _hp / m_fMaxHealth;
    }
}

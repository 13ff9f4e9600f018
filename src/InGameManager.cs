/*
 * Keeps the in-game page's score, coin, jewel and experience texts and the player's health bar.
 * Score, coin and jewel calls add to running totals that reset on each enable; experience and
 * health are shown as given. The result panel copies these totals plus the saved kill count and
 * play time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MEC;

public class InGameManager : MonoBehaviour
{
    private Text txt_Score, txt_Coin, txt_Jewel, txt_Exp;
    private Image img_HealthBar;
    private Color m_cHealthBar;
    private int m_iScore, m_iCoin, m_iJewel;

    void Awake()
    {
        txt_Score = transform.Find("Txt_Score").GetComponent<Text>();
        txt_Coin = transform.Find("Txt_Coin").GetComponent<Text>();
        txt_Jewel = transform.Find("Txt_Jewel").GetComponent<Text>();
        txt_Exp = transform.Find("Txt_Exp").GetComponent<Text>();
        img_HealthBar = transform.Find("Img_HealthBar").GetComponent<Image>();
        // The bar's own color, restored when invincibility ends.
        m_cHealthBar = img_HealthBar.color;
    }

    // A new run starts from zero.
    void OnEnable()
    {
        m_iScore = m_iCoin = m_iJewel = 0;
        // Adding zero only refreshes each text after the reset.
        Set_Score(0);
        Set_Coin(0);
        Set_Jewel(0);
        Set_ExpCurrent(0);
        Set_HealthBar(GameManager.savedGame.Health);
    }

    public void Set_Score(int score)
    {
        m_iScore += score;
        txt_Score.text = m_iScore.ToString();
    }

    public void Set_Coin(int coin)
    {
        m_iCoin += coin;
        txt_Coin.text = m_iCoin.ToString();
    }

    public void Set_Jewel(int jewel)
    {
        m_iJewel += jewel;
        txt_Jewel.text = m_iJewel.ToString();
    }

    public void Set_ExpCurrent(int exp)
    {
        txt_Exp.text = exp.ToString();
    }

    public void Set_HealthBar(float hp)
    {
        // A fraction of the saved maximum: 30 of 120 health fills a quarter of the bar.
        img_HealthBar.fillAmount = hp / GameManager.savedGame.Health;
    }

    public void Start_InvincibleColor()
    {
        Timing.RunCoroutine(Do_InvincibleColor());
    }

    private IEnumerator<float> Do_InvincibleColor()
    {
        img_HealthBar.color = Color.yellow;
        // Polled every 0.1 s; UIInvincible clears the flag when its countdown ends.
        while (PlayerManager.pData.isInvincible)
        {
            yield return Timing.WaitForSeconds(0.1f);
        }
        img_HealthBar.color = m_cHealthBar;
    }

    public void Set_InGameResult()
    {
        Transform result = transform.Find("Panel_GameOver");
        result.Find("Txt_Score").GetComponent<Text>().text = m_iScore.ToString();
        result.Find("Txt_Coin").GetComponent<Text>().text = m_iCoin.ToString();
        result.Find("Txt_Kill").GetComponent<Text>().text = GameManager.savedGame.Kill.ToString();
        int time = GameManager.savedGame.PlayTime;
        // Seconds as minutes and seconds: 125 shows 02:05.
        result.Find("Txt_PlayTime").GetComponent<Text>().text = (time / 60).ToString("00") + ":" + (time % 60).ToString("00");
    }
}

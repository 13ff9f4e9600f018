/*
 * Shows one of three fixed texts by index for a second, after which EffectCtrl hides it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextEffectCtrl : EffectCtrl
{
    // By txtIdx: egg, mushroom, jewel.
    private static string[] m_Texts = { "HP UP!", "INVINCIBLE!", "JEWEL +1" };

    public void Set_TextEffect(int txtIdx)
    {
        GetComponent<Text>().text = TextEffectCtrl.m_Texts[txtIdx];
        Show_Effect(1f);
    }
}

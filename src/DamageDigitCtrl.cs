using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows each number on a digit of its own, a child effect that hides itself after a second, so
/// numbers set in the same frame each stand at their own place.
/// </summary>
public class DamageDigitCtrl : MonoBehaviour
{
    // By colorIdx: 2 damage dealt, 4 damage taken, 5 heal.
    private static Color[] m_Colors = { Color.white, Color.white, Color.yellow, Color.white, Color.red, Color.green };
    // By textIdx: kill, critical, miss, dodge.
    private static string[] m_Labels = { "KILL ", "CRITICAL ", "MISS", "DODGE" };

    public void Set_DamageDigits(Transform _parent, int textIdx, int _value, int _colorIdx, Vector3 _pos, bool _hit, int comboCount)
    {
        // A miss and a dodge show their label alone.
        string digit = _value.Equals(10000) || textIdx >= 2 ? "" : (_value < 0 ? "+" + (-_value) : _value.ToString());
        EffectCtrl eff_Digit = Get_FreeDigit();
        Text txt_Digit = eff_Digit.GetComponent<Text>();
        txt_Digit.text = (textIdx < 0 ? "" : DamageDigitCtrl.m_Labels[textIdx]) + digit;
        txt_Digit.color = DamageDigitCtrl.m_Colors[_colorIdx];
        eff_Digit.transform.position = _parent.position + _pos;
        eff_Digit.Show_Effect(1f);
    }

    // A hidden digit is used again; while every digit shows a number, one more is made from the first.
    private EffectCtrl Get_FreeDigit()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            if (!transform.GetChild(i).gameObject.activeSelf)
            {
                return transform.GetChild(i).GetComponent<EffectCtrl>();
            }
        }
        return Object.Instantiate(transform.GetChild(0).GetComponent<EffectCtrl>(), transform);
    }
}

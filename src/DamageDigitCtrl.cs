using UnityEngine;
using UnityEngine.UI;

public class DamageDigitCtrl : EffectCtrl
{
    // By colorIdx: 2 damage dealt, 4 damage taken, 5 heal.
    private static Color[] m_Colors = { Color.white, Color.white, Color.yellow, Color.white, Color.red, Color.green };
    // By textIdx: kill, critical, miss, dodge.
    private static string[] m_Labels = { "KILL ", "CRITICAL ", "MISS", "DODGE" };

    private Text txt_Digit;

    void Awake()
    {
        txt_Digit = GetComponent<Text>();
    }

    // Found by PlayerManager.Awake, so it hides only now.
    void Start()
    {
        gameObject.SetActive(false);
    }

    public void Set_DamageDigits(Transform _parent, int textIdx, int _value, int _colorIdx, Vector3 _pos, bool _hit, int comboCount)
    {
        string digit = _value.Equals(10000) ? "" : (_value < 0 ? "+" + (-_value) : _value.ToString());
        txt_Digit.text = (textIdx < 0 ? "" : DamageDigitCtrl.m_Labels[textIdx]) + digit;
        txt_Digit.color = DamageDigitCtrl.m_Colors[_colorIdx];
        transform.position = _parent.position + _pos;
        Show_Effect(1f);
    }
}

using UnityEngine;
using UnityEngine.UI;

public class UIItemManager : MonoBehaviour
{
    public delegate void dlg_SetJewelText();
    public static dlg_SetJewelText set_JewelText;

    private Text txt_Jewel;

    void Awake()
    {
        txt_Jewel = transform.Find("Txt_Jewel").GetComponent<Text>();
        UIItemManager.set_JewelText = new dlg_SetJewelText(Set_JewelText);
    }

    // Jewels change in play too, so the start page shows them afresh.
    void OnEnable()
    {
        Set_JewelText();
    }

    private void Set_JewelText()
    {
        txt_Jewel.text = GameManager.savedGame.Jewel.ToString();
    }
}

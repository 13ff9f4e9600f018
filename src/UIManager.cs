/*
 * Forwards a jewel purchase request to the start page's Open_NoJewel, found by name in Awake.
 */
using UnityEngine;

public class UIManager : MonoBehaviour
{
    private delegate void dlg_OpenNoJewel();
    private dlg_OpenNoJewel open_NoJewel;

    void Awake()
    {
        open_NoJewel = GameObject.Find("Page_Start").GetComponent<StartManager>().Open_NoJewel;
    }

    public void Open_PopBuyJewel()
    {
        open_NoJewel();
    }
}

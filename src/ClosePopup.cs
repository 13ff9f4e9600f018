/*
 * Hides its popup and sets the open popup index back to NONE.
 */
using UnityEngine;

public class ClosePopup : MonoBehaviour
{
    public void Pop_Disappear()
    {
        gameObject.SetActive(false);
        GameManager.Set_Popup(GameManager.POPUP_IDX.NONE);
    }
}

/*
 * Closes the item shop by hiding its own panel.
 */
using UnityEngine;

public class UIItemShopCtrl : MonoBehaviour
{
    public void Start_CloseItemShop()
    {
        gameObject.SetActive(false);
    }
}

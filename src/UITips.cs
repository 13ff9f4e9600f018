/*
 * Hides its own GameObject when Pop_Disappear is called.
 */
using UnityEngine;

public class UITips : MonoBehaviour
{
    public void Pop_Disappear()
    {
        gameObject.SetActive(false);
    }
}

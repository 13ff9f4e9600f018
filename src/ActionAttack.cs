/*
 * Marks a hit when the jaw touches a creature during an attack.
 */
using UnityEngine;

public class ActionAttack : MonoBehaviour
{
    public bool isAttack;

    void OnTriggerEnter(Collider other)
    {
        if (PlayerManager.pData.isAttack && other.CompareTag(GameManager.tagStrings[2]))
        {
            isAttack = true;
        }
    }
}

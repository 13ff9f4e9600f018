/*
 * Gives one creature a bite cycle against the player and a panic on roar. While the creature
 * lives, play runs, the player has health, it is neither caught nor panicked and it is within
 * range, it alternates a half-second wind-up with a bite followed by a one-second rest; leaving
 * any of those conditions resets the cycle. Death is noticed on the first Update after m_fHP falls
 * to zero.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;

public class DinoHandler : MonoBehaviour
{
    public GameManager.DINO_IDX m_iDinoType;
    public int m_iLevel;
    public int itsClass;
    public float m_fHealth;
    // Squared, as PlayerManager compares it with squared distances.
    public float m_fAttackRange;
    public float m_fBiteDamage;
    public Vector3 m_vAlarmPos;

    public float m_fHP;
    public bool isAlive, isBiting, isCaught, isPanic;

    private PlayerManager player;
    private float m_fTime_Bite;

    void Awake()
    {
        player = GameObject.Find("Player").GetComponent<PlayerManager>();
        m_fHP = m_fHealth;
        isAlive = true;
    }

    void Update()
    {
        if (!isAlive)
        {
            return;
        }
        if (m_fHP <= 0f)
        {
            isAlive = false;
            isBiting = false;
            return;
        }
        if (PlayerManager.pData.isRoar && !isPanic)
        {
            Timing.RunCoroutine(Do_Panic());
        }
        Vector3 pos = transform.position;
        Vector3 playerPos = PlayerManager.pData.myPosition;
        // Squared distance on the ground plane only: an offset of 3 in x and 4 in z gives 25,
        // inside a range of 36.
        float distance = new Vector2(pos.x - playerPos.x, pos.z - playerPos.z).sqrMagnitude;
        if (isCaught || isPanic || !GameManager.m_iGameState.Equals(GameManager.GAME_STATE.PLAY) || !player.Get_HP() || distance > m_fAttackRange)
        {
            // Out of the cycle: the next one starts with a wind-up.
            isBiting = false;
            m_fTime_Bite = 0f;
            return;
        }
        // From a reset the first frame enters the wind-up, 0.5 s later the bite lands and 1 s of
        // rest follows, so one bite every 1.5 s.
        m_fTime_Bite -= GameManager.m_fDeltaTime;
        if (m_fTime_Bite > 0f)
        {
            return;
        }
        if (isBiting)
        {
            isBiting = false;
            m_fTime_Bite = 1f;
            player.Get_DamageFromDino(m_fBiteDamage, m_fAttackRange, distance, pos, true);
        }
        else
        {
            isBiting = true;
            m_fTime_Bite = 0.5f;
        }
    }

    // Action 4 is the stagger: a bite under way is cut and the cycle restarts with its rest.
    public void Set_ThisAction(int action, bool value)
    {
        if (action.Equals(4))
        {
            isBiting = false;
            m_fTime_Bite = 1f;
        }
    }

    private IEnumerator<float> Do_Panic()
    {
        isPanic = true;
        yield return Timing.WaitForSeconds(PlayerManager.m_fRoarLast);
        isPanic = false;
    }
}

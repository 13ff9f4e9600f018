/*
 * Counts kills of the quest kind toward m_iGoal, restarting whenever the panel is enabled, and
 * shows kind, count and goal.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestManager : MonoBehaviour
{
    // The quest: kill m_iGoal creatures of kind m_iQuestDino in a run.
    public GameManager.DINO_IDX m_iQuestDino;
    public int m_iGoal;

    private Text txt_Quest;
    private int m_iCount;

    void Awake()
    {
        txt_Quest = transform.Find("Txt_Quest").GetComponent<Text>();
    }

    void OnEnable()
    {
        m_iCount = 0;
        Show_Quest();
    }

    public bool Check_Quest(GameManager.DINO_IDX dinoIndex)
    {
        if (!dinoIndex.Equals(m_iQuestDino) || m_iCount >= m_iGoal)
        {
            return false;
        }
        m_iCount++;
        Show_Quest();
        // True only on the kill that reaches the goal: with a goal of 2 the calls return false,
        // true, then false.
        return m_iCount.Equals(m_iGoal);
    }

    private void Show_Quest()
    {
        txt_Quest.text = m_iQuestDino + " " + m_iCount + "/" + m_iGoal;
    }
}

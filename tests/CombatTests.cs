using UnityEngine;
using UnityEngine.UI;
using Xunit;
using A = GameManager.ACTION_IDX;

public class CombatTests : SceneFixture
{
    const string G = "Page_InGame/Panel_GameHealth";
    static PlayerManager P => Scene.player;
    static Transform J => PlayerManager.pData.myTransJaw;

    static DinoHandler Put(int i, float x, float z, float y = 0)
    {
        DinoHandler d = Scene.dinos[i];
        d.transform.position = J.position + new Vector3(x, y, z);
        P.SendMessage("OnCollisionEnter", new Collision(d.gameObject));
        Host.Run(0.12f);
        return d;
    }

    static void Atk() => Scene.Click("Page_InGame/Panel_Buttons/Btn_Attack");

    static void Bite(DinoHandler d, int seed)
    {
        Random.InitState(seed);
        Atk();
        Host.Step();
        J.SendMessage("OnTriggerEnter", d.GetComponent<Collider>());
        P.Check_Bite();
    }

    static int Bi() => P.GetComponentInChildren<Animator>().GetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITEINDEX]);
    static float Bar() => Ui(G + "/Img_HealthBar").GetComponent<Image>().fillAmount;

    [Fact]
    public void Target_BumpShowsKindLevelAndFullBarDeadIsRefused()
    {
        StartRun();
        DinoHandler d = Put(0, 0, 3);
        Assert.True(Ui(G).activeSelf);
        Assert.Equal("VELOCIRAPTOR Lv.3", Text(G + "/Txt_Name"));
        Assert.Equal(1f, Bar());
        d.transform.position += new Vector3(0, 0, 30);
        Host.Run(0.12f);
        Assert.False(Ui(G).activeSelf);
        Scene.dinos[1].m_fHP = 0;
        Put(1, 3, 0);
        Assert.False(PlayerManager.pData.isFight);
        Assert.Equal(0f, Bar());
        Assert.Equal("VELOCIRAPTOR Lv.3", Text(G + "/Txt_Name"));
    }

    [Fact]
    public void Bite_SideBiteHitsOnceCriticalStaggersAndEnds()
    {
        StartRun();
        DinoHandler d = Put(0, 3, 0);
        Assert.True(d.isBiting);
        ActionAttack jaw = J.GetComponent<ActionAttack>();
        Bite(d, 28);
        Assert.Equal(2, Bi());
        Assert.True(jaw.isAttack);
        Assert.Equal("CRITICAL 30", ShownDigits());
        Assert.Equal(89.34f, d.m_fHP, 2);
        Assert.Equal(d.m_fHP / 120f, Bar(), 4);
        Assert.False(d.isBiting);
        P.Check_Bite();
        Assert.Equal(89.34f, d.m_fHP, 2);
        P.End_Bite();
        Assert.Equal(A.IDLE, P.m_iActionIndex);
        Assert.False(jaw.isAttack);
    }

    [Fact]
    public void Charge_RunsFasterLandsCriticalAndIsCut()
    {
        StartRun();
        Host.SetAxis("Vertical", 1);
        Host.Step();
        Atk();
        Host.Step();
        Assert.Equal(4, Bi());
        float z = PlayerManager.pData.myPosition.z;
        Host.Step();
        Assert.Equal(0.52f, PlayerManager.pData.myPosition.z - z, 3);
        Host.Run(1.3f);
        Assert.Contains(Host.Log, l => l.StartsWith("Force stop charging"));
        Assert.Equal(A.MOVE, P.m_iActionIndex);
        Host.SetAxis("Vertical", 0);
        Host.Step();
        DinoHandler d = Put(3, 0, 8.5f);
        Host.SetAxis("Vertical", 1);
        Host.Step();
        Atk();
        Host.Run(0.24f);
        Assert.Equal(4, Bi());
        Random.InitState(4);
        P.Check_Bite();
        Assert.Equal("CRITICAL 42", ShownDigits());
        Assert.Equal(37.19f, d.m_fHP, 2);
    }

    [Fact]
    public void Hold_GrabsSmallPreyAtPoseAndEndHoldKillsAndHeals()
    {
        StartRun();
        DinoHandler d = Put(2, 0, 2);
        Bite(d, 1);
        Host.Run(0.3f);
        Assert.Equal(A.HOLD, P.m_iActionIndex);
        Assert.True(d.isCaught);
        Assert.Same(J, d.transform.parent);
        Assert.Equal(new Vector3(-22, 0, 4), d.transform.localPosition);
        P.End_Hold();
        Assert.Null(d.transform.parent);
        Assert.Equal(0f, d.m_fHP);
        Assert.Equal("+20", ShownDigits());
        Assert.False(PlayerManager.pData.isCatching);
        Assert.Equal(A.IDLE, P.m_iActionIndex);
    }

    [Fact]
    public void Kill_CountsOnceWithRewardsQuestHealAndStopsCreature()
    {
        StartRun();
        DinoHandler d = Put(0, 0, 2);
        d.m_fHP = 1;
        Bite(d, 1);
        Assert.Equal("KILL 25, +36", ShownDigits());
        Assert.Equal(d.transform.position + d.m_vAlarmPos, ShownDigitTexts()[0].transform.position);
        Assert.Equal(PlayerManager.pData.myPosition + new Vector3(0, 6, 0), ShownDigitTexts()[1].transform.position);
        Host.Step();
        P.Check_GameHealth(d);
        Assert.Equal(1, GameManager.savedGame.Kill);
        Assert.Equal("31", Text("Page_InGame/Txt_Exp"));
        Assert.Equal("65", Text("Page_InGame/Txt_Score"));
        Assert.Equal("26", Text("Page_InGame/Txt_Coin"));
        Assert.Equal("VELOCIRAPTOR 1/2", Text("Page_InGame/Panel_Quest/Txt_Quest"));
        Assert.False(d.isAlive);
        Assert.False(d.isBiting);
    }

    [Fact]
    public void BiteBack_WindsUpDamagesAndCriticalStuns()
    {
        StartRun();
        DinoHandler d = Scene.dinos[0];
        d.transform.position = PlayerManager.pData.myPosition + new Vector3(0, 0, 3);
        Random.InitState(14);
        Host.Run(0.3f);
        Assert.True(d.isBiting);
        Host.Run(0.3f);
        Assert.False(d.isBiting);
        Assert.Equal("CRITICAL 20", ShownDigits());
        Assert.Equal(A.HIT, P.m_iActionIndex);
        SpriteRenderer mark = P.transform.Find("Mark_Alarm").GetComponent<SpriteRenderer>();
        Assert.True(mark.enabled);
        Atk();
        Assert.False(PlayerManager.pData.isAttack);
        d.transform.position = new Vector3(50, 2, 50);
        Host.Run(2.8f);
        Assert.Equal(A.HIT, P.m_iActionIndex);
        Host.Run(0.3f);
        Assert.Equal(A.IDLE, P.m_iActionIndex);
        Assert.False(mark.enabled);
        d.transform.position = PlayerManager.pData.myPosition + new Vector3(0, 0, 5);
        Random.InitState(14);
        Host.Run(0.6f);
        Assert.Equal("MISS", ShownDigits());
    }

    [Fact]
    public void Answers_HpAndTargetOnlyWhileFightingNotHolding()
    {
        StartRun();
        Assert.Null(P.Get_AttackedOne());
        DinoHandler d = Put(2, 0, 2);
        Assert.Same(d.gameObject, P.Get_AttackedOne());
        Bite(d, 1);
        Assert.Null(P.Get_AttackedOne());
        Assert.True(P.Get_HP());
        P.End_Hold();
        Host.Run(101f);
        Assert.False(P.Get_HP());
    }

    [Fact]
    public void Bite_StraightOtherSideUpwardAndMissBeyondReach()
    {
        StartRun();
        DinoHandler d = Put(0, 0, 6.5f);
        Bite(d, 1);
        Assert.Equal(0, Bi());
        Assert.Equal("MISS", ShownDigits());
        Assert.Equal(120f, d.m_fHP);
        P.End_Bite();
        Bite(Put(1, -3, 0), 1);
        Assert.Equal(1, Bi());
        P.End_Bite();
        Bite(Put(3, 0, 2, -5), 1);
        Assert.Equal(0, Bi());
        P.End_Bite();
        Bite(Put(3, 0, 2, 3), 1);
        Assert.Equal(3, Bi());
    }

    [Fact]
    public void Grab_BigByChancePanickingAlwaysFlyingOnlyUpward()
    {
        StartRun();
        Bite(Put(0, 0, 2), 0);
        Assert.Equal(A.HOLD, P.m_iActionIndex);
        P.End_Hold();
        Scene.Click("Page_InGame/Panel_Buttons/Panel_Skill_0");
        Host.Run(1.6f);
        Bite(Put(1, 0, 2), 1);
        Assert.Equal(A.HOLD, P.m_iActionIndex);
        P.End_Hold();
        DinoHandler d = Put(3, 0, 2, -7);
        Bite(d, 1);
        Assert.Equal(A.BITE, P.m_iActionIndex);
        P.End_Bite();
        d.transform.position += new Vector3(0, 10, 0);
        Bite(d, 1);
        Assert.Equal(A.HOLD, P.m_iActionIndex);
    }

    [Fact]
    public void BiteBack_NoneDuringRoarLethalLeavesDeathToHealthCheck()
    {
        StartRun();
        Transform d = Scene.dinos[0].transform;
        Vector3 v = d.position;
        d.position = PlayerManager.pData.myPosition + new Vector3(0, 0, 3);
        Scene.Click("Page_InGame/Panel_Buttons/Panel_Skill_0");
        Host.Run(1f);
        Assert.Equal("", ShownDigits());
        (d.position, v) = (v, d.position);
        Host.Run(98f);
        d.position = v;
        for (int i = 0; i < 99 && P.Get_HP(); i++)
        {
            Host.Step();
        }
        Assert.False(P.Get_HP());
        Assert.Equal("", ShownDigits());
        Assert.Equal(A.IDLE, P.m_iActionIndex);
        Host.Run(0.5f);
        Assert.Equal(A.DIE, P.m_iActionIndex);
        Assert.True(Ui("Pop_AskContinue").activeSelf);
    }
}

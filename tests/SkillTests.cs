using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Act = GameManager.ACTION_IDX;

public class SkillTests : SceneFixture
{
    static PlayerManager P => Scene.player;
    static PlayerManager.PlayerData D => PlayerManager.pData;
    static GameManager.SavedGame S => GameManager.savedGame;
    static float Hp => Ui("Page_InGame/Img_HealthBar").GetComponent<Image>().fillAmount * 200;

    static Button B(int i) => Ui("Page_InGame/Panel_Buttons/Panel_Skill_" + i).GetComponent<Button>();

    static void C(int i) => Scene.Click("Page_InGame/Panel_Buttons/Panel_Skill_" + i);

    static DinoHandler Near(int i, float dz)
    {
        DinoHandler d = Scene.dinos[i];
        d.transform.position = D.myTransJaw.position + new Vector3(0, 0, dz);
        P.SendMessage("OnCollisionEnter", new Collision(d.gameObject));
        return d;
    }

    static void Pull(float x, float y)
    {
        P.Get_StickMove(new Vector2(x, y));
        P.Get_StickMove(new Vector2(x, y));
    }

    static void Bite()
    {
        Scene.Click("Page_InGame/Panel_Buttons/Btn_Attack");
        Host.Step();
        P.End_Bite();
        P.Set_StickDown();
    }

    [Fact]
    public void Roar_HoldsPanicsAndCoolsDown()
    {
        StartRun();
        S.Level_Skill_Cry = 11;
        DinoHandler d = Near(0, -2);
        float hp = Hp;
        Assert.NotNull(P.Get_AttackedOne());
        C(0);
        Assert.Null(P.Get_AttackedOne());
        Assert.False(B(0).interactable);
        Host.Run(0.85f);
        Assert.False(D.isRoar);
        Host.Run(0.1f);
        Assert.True(D.isRoar);
        Host.Run(0.5f);
        Assert.Equal(Act.ROAR, P.m_iActionIndex);
        Assert.Equal(hp, Hp);
        Host.Run(0.1f);
        Assert.Equal(Act.IDLE, P.m_iActionIndex);
        Assert.All(Scene.dinos, x => Assert.True(x.isPanic));
        P.Button_Roar();
        Assert.Equal(Act.IDLE, P.m_iActionIndex);
        Host.Run(3.4f);
        Assert.False(B(0).interactable);
        Host.Run(0.1f);
        Assert.True(B(0).interactable);
        Host.Run(11.8f);
        Assert.True(d.isPanic);
        Host.Run(0.2f);
        Assert.False(d.isPanic);
    }

    [Fact]
    public void Combo_HitsHeldTargetAndHeals()
    {
        StartRun();
        S.Level_Skill_Combo = 1;
        P.m_fHealthDepreciation = 150;
        while (Hp > 100)
        {
            Host.Step();
        }
        P.m_fHealthDepreciation = 0;
        DinoHandler d = Near(1, 3);
        float hp = Hp, h = d.m_fHP;
        UnityEngine.Random.InitState(35);
        C(1);
        D.myTransJaw.SendMessage("OnTriggerEnter", d.GetComponent<Collider>());
        var t = new List<float> { Time.time };
        for (int i = 0; i < 150; i++)
        {
            Host.Step();
            if (d.m_fHP < h)
            {
                t.Add(Time.time);
                h = d.m_fHP;
                C(0);
            }
        }
        Assert.Equal(5, t.Count);
        for (int i = 1; i < 5; i++)
        {
            Assert.InRange(t[i] - t[i - 1], 0.5f, 0.56f);
        }
        Assert.InRange(Hp - hp, 88, 144);
        Assert.True(B(0).interactable);
        C(0);
        Assert.Equal(Act.ROAR, P.m_iActionIndex);
    }

    [Fact]
    public void Jump_LandingShockwaveHitsCreatures()
    {
        StartRun();
        S.Level_Skill_Shock = 2;
        C(2);
        Assert.True(D.isJumping);
        Assert.Equal(5, P.GetComponentInChildren<Animator>().GetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITEINDEX]));
        Assert.False(B(2).interactable);
        Host.Run(0.5f);
        P.Set_Shockwave();
        GameObject fx = GameObject.Find("Effect20");
        Vector3 v = D.myPosition;
        Assert.Equal(v + Vector3.up, fx.transform.position);
        Assert.False(P.Get_DamageFromDino(10, 36, 0, v, false));
        DinoHandler a = Scene.dinos[0], b = Scene.dinos[2];
        fx.SendMessage("OnTriggerEnter", a.GetComponent<Collider>());
        Assert.InRange(120 - a.m_fHP, 12, 36);
        D.isInvincible = true;
        fx.SendMessage("OnTriggerEnter", b.GetComponent<Collider>());
        fx.SendMessage("OnTriggerEnter", b.GetComponent<Collider>());
        Assert.Equal(0, b.m_fHP);
        Assert.Equal(1, S.Kill);
        D.isInvincible = false;
        Host.Run(0.3f);
        Assert.True(P.Get_DamageFromDino(10, 36, 0, v, false));
    }

    [Fact]
    public void Dodge_SlidesBackFromBitingTarget()
    {
        StartRun();
        Near(0, 0);
        Bite();
        Pull(0, -50);
        float z = D.myPosition.z;
        Host.Step();
        Assert.Equal(Act.DODGE, P.m_iActionIndex);
        Assert.Equal("DODGE", ShownDigits());
        Host.Run(1.4f);
        Assert.Equal(Act.DODGE, P.m_iActionIndex);
        Assert.True(D.myPosition.z < z - 1);
        Host.Run(0.15f);
        Assert.Equal(Act.MOVE, P.m_iActionIndex);
    }

    [Fact]
    public void Dodge_RefusedForHerbivoreNewTargetRestOrSmallPull()
    {
        StartRun();
        Near(1, 0);
        Bite();
        Pull(0, -50);
        Host.Step();
        Assert.Equal(Act.MOVE, P.m_iActionIndex);
        DinoHandler d = Near(0, 0);
        Host.Run(0.04f);
        Assert.Equal(Act.MOVE, P.m_iActionIndex);
        P.End_Bite();
        Pull(40, -30);
        Host.Step();
        Assert.Equal(Act.MOVE, P.m_iActionIndex);
        d.Set_ThisAction(4, false);
        Pull(0, -50);
        Host.Step();
        Assert.Equal(Act.MOVE, P.m_iActionIndex);
    }

    [Fact]
    public void Continue_EndsAllCooldowns()
    {
        StartRun();
        C(0);
        Host.Run(1.6f);
        C(1);
        Host.Run(2.5f);
        C(2);
        int[] all = { 0, 1, 2 };
        Assert.All(all, i => Assert.False(B(i).interactable));
        P.Set_PopupContinue();
        S.Jewel = 1;
        Scene.Click("Pop_AskContinue/Btn_Yes");
        Assert.All(all, i => Assert.True(B(i).interactable));
    }
}

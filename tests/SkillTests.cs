/*
 * Exercises the in-game skills (roar, combo and jump shockwave), the dodge move and the continue
 * popup against a loaded scene. Each test starts a run and may set a skill level on the shared
 * GameManager.savedGame. It then drives the player by clicking UI hierarchy paths or sending Unity
 * messages, and advances time with Host.Run or Host.Step. Assertions check the action index,
 * health, panic flags and button interactability. Timing checks usually bracket a threshold with
 * one run just before it and one just after.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SkillTests : SceneFixture
{
    static Button SkillButton(int skillIndex) => UiObject("Page_InGame/Panel_Buttons/Panel_Skill_" + skillIndex).GetComponent<Button>();

    static void ClickSkill(int skillIndex) => Scene.Click("Page_InGame/Panel_Buttons/Panel_Skill_" + skillIndex);

    /// <summary>
    /// Puts the dino at the player's jaw position, offset along z by forward, then fakes a
    /// collision on the player so the player registers the dino as its attacked target. The dino is
    /// returned so the test can assert on it later.
    /// </summary>
    static DinoHandler Near(int dinoIndex, float forward)
    {
        DinoHandler dino = Scene.dinos[dinoIndex];
        dino.transform.position = PlayerManager.pData.myTransJaw.position + new Vector3(0, 0, forward);
        Scene.player.SendMessage("OnCollisionEnter", new Collision(dino.gameObject));
        return dino;
    }

    /// <summary>
    /// Sends the same stick vector in two consecutive calls before the next frame is stepped, which
    /// is how the dodge tests apply a pull.
    /// </summary>
    static void Pull(float x, float y)
    {
        Scene.player.Get_StickMove(new Vector2(x, y));
        Scene.player.Get_StickMove(new Vector2(x, y));
    }

    /// <summary>
    /// Clicks attack, steps one frame, then ends the bite and sets the stick down. This leaves the
    /// player just after a completed bite with the stick pressed, which is the state the dodge
    /// tests start from.
    /// </summary>
    static void Bite()
    {
        Scene.Click("Page_InGame/Panel_Buttons/Btn_Attack");
        Host.Step();
        Scene.player.End_Bite();
        Scene.player.Set_StickDown();
    }

    [Fact]
    public void Roar_HoldsPanicsAndCoolsDown()
    {
        StartRun();
        GameManager.savedGame.Level_Skill_Cry = 11;
        DinoHandler dino = Near(0, -2);
        float health = PlayerHealth;
        // Near has made the dino the held target, so the roar below can be seen releasing it.
        Assert.NotNull(Scene.player.Get_AttackedOne());
        ClickSkill(0);
        Assert.Null(Scene.player.Get_AttackedOne());
        Assert.False(SkillButton(0).interactable);
        // The roar flag turns on between 0.85 and 0.95 seconds after the click.
        Host.Run(0.85f);
        Assert.False(PlayerManager.pData.isRoar);
        Host.Run(0.1f);
        Assert.True(PlayerManager.pData.isRoar);
        // The roar action still holds at 1.45 s and has returned to idle by 1.55 s, and the roar
        // costs no health.
        Host.Run(0.5f);
        Assert.Equal(GameManager.ACTION_IDX.ROAR, Scene.player.m_iActionIndex);
        Assert.Equal(health, PlayerHealth);
        Host.Run(0.1f);
        Assert.Equal(GameManager.ACTION_IDX.IDLE, Scene.player.m_iActionIndex);
        Assert.All(Scene.dinos, dino => Assert.True(dino.isPanic));
        // A second roar press during the cooldown leaves the player idle.
        Scene.player.Button_Roar();
        Assert.Equal(GameManager.ACTION_IDX.IDLE, Scene.player.m_iActionIndex);
        // The cumulative times are 4.95 s and 5.05 s after the click, so the cooldown ends between
        // them.
        Host.Run(3.4f);
        Assert.False(SkillButton(0).interactable);
        Host.Run(0.1f);
        Assert.True(SkillButton(0).interactable);
        // At 16.85 s after the click the dino is still panicked, and at 17.05 s it is not.
        Host.Run(11.8f);
        Assert.True(dino.isPanic);
        Host.Run(0.2f);
        Assert.False(dino.isPanic);
    }

    [Fact]
    public void Combo_HitsHeldTargetAndHeals()
    {
        StartRun();
        GameManager.savedGame.Level_Skill_Combo = 1;
        // Health is drained at rate 150 until it is at most 100 and the drain is then stopped, so
        // any later rise in health can only come from the combo's healing.
        Scene.player.m_fHealthDepreciation = 150;
        while (PlayerHealth > 100)
        {
            Host.Step();
        }
        Scene.player.m_fHealthDepreciation = 0;
        DinoHandler dino = Near(1, 3);
        float health = PlayerHealth, dinoHealth = dino.m_fHP;
        // A fixed seed makes the random damage and heal amounts reproducible, so the ranges below
        // stay stable.
        UnityEngine.Random.InitState(35);
        ClickSkill(1);
        PlayerManager.pData.myTransJaw.SendMessage("OnTriggerEnter", dino.GetComponent<Collider>());
        // The click time is the first entry, so hitTimes[1] minus hitTimes[0] measures the delay
        // from the click to the first hit.
        List<float> hitTimes = new List<float> { Time.time };
        for (int i = 0; i < 150; i++)
        {
            Host.Step();
            if (dino.m_fHP < dinoHealth)
            {
                hitTimes.Add(Time.time);
                dinoHealth = dino.m_fHP;
                // Roar is clicked on every hit. After the loop the roar button is still enabled
                // and a roar starts, which shows that these clicks were refused while the combo
                // ran.
                ClickSkill(0);
            }
        }
        // Five entries are the click plus four hits, each 0.5 to 0.56 seconds after the one
        // before.
        Assert.Equal(5, hitTimes.Count);
        for (int i = 1; i < 5; i++)
        {
            Assert.InRange(hitTimes[i] - hitTimes[i - 1], 0.5f, 0.56f);
        }
        Assert.InRange(PlayerHealth - health, 88, 144);
        Assert.True(SkillButton(0).interactable);
        ClickSkill(0);
        Assert.Equal(GameManager.ACTION_IDX.ROAR, Scene.player.m_iActionIndex);
    }

    [Fact]
    public void Jump_LandingShockwaveHitsCreatures()
    {
        StartRun();
        GameManager.savedGame.Level_Skill_Shock = 2;
        ClickSkill(2);
        Assert.True(PlayerManager.pData.isJumping);
        // The animator's bite index parameter is expected to be 5 while jumping.
        Assert.Equal(5, Scene.player.GetComponentInChildren<Animator>().GetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITEINDEX]));
        Assert.False(SkillButton(2).interactable);
        Host.Run(0.5f);
        // Set_Shockwave is called directly here; it spawns Effect20 one unit above the landing
        // position.
        Scene.player.Set_Shockwave();
        GameObject shockwave = GameObject.Find("Effect20");
        Vector3 landing = PlayerManager.pData.myPosition;
        Assert.Equal(landing + Vector3.up, shockwave.transform.position);
        // Damage is refused right after landing, and it is accepted again 0.3 seconds later.
        Assert.False(Scene.player.Get_DamageFromDino(10, 36, 0, landing, false));
        DinoHandler hitDino = Scene.dinos[0], killedDino = Scene.dinos[2];
        shockwave.SendMessage("OnTriggerEnter", hitDino.GetComponent<Collider>());
        // The test expects the dino to start at 120 HP, so a hit takes off between 12 and 36.
        Assert.InRange(120 - hitDino.m_fHP, 12, 36);
        PlayerManager.pData.isInvincible = true;
        shockwave.SendMessage("OnTriggerEnter", killedDino.GetComponent<Collider>());
        // The trigger is sent twice to the killed dino, yet Kill counts one, so a repeat hit on a
        // dead dino adds no kill.
        shockwave.SendMessage("OnTriggerEnter", killedDino.GetComponent<Collider>());
        Assert.Equal(0, killedDino.m_fHP);
        Assert.Equal(1, GameManager.savedGame.Kill);
        PlayerManager.pData.isInvincible = false;
        Host.Run(0.3f);
        Assert.True(Scene.player.Get_DamageFromDino(10, 36, 0, landing, false));
    }

    [Fact]
    public void Dodge_SlidesBackFromBitingTarget()
    {
        StartRun();
        Near(0, 0);
        Bite();
        Pull(0, -50);
        float startZ = PlayerManager.pData.myPosition.z;
        Host.Step();
        Assert.Equal(GameManager.ACTION_IDX.DODGE, Scene.player.m_iActionIndex);
        Assert.Equal("DODGE", ShownDigits());
        // The dodge still holds 1.4 s after its first step and has moved the player back more than
        // one unit along z. It has turned into move by 1.55 s.
        Host.Run(1.4f);
        Assert.Equal(GameManager.ACTION_IDX.DODGE, Scene.player.m_iActionIndex);
        Assert.True(PlayerManager.pData.myPosition.z < startZ - 1);
        Host.Run(0.15f);
        Assert.Equal(GameManager.ACTION_IDX.MOVE, Scene.player.m_iActionIndex);
    }

    [Fact]
    public void Dodge_RefusedForHerbivoreNewTargetRestOrSmallPull()
    {
        StartRun();
        // Each stage below adds one condition, and each time the player stays in move with no
        // dodge. The stages are a bite on dino 1, a new target only 0.04 s old, a diagonal pull of
        // 40, -30, and the target set to action 4.
        Near(1, 0);
        Bite();
        Pull(0, -50);
        Host.Step();
        Assert.Equal(GameManager.ACTION_IDX.MOVE, Scene.player.m_iActionIndex);
        DinoHandler dino = Near(0, 0);
        Host.Run(0.04f);
        Assert.Equal(GameManager.ACTION_IDX.MOVE, Scene.player.m_iActionIndex);
        Scene.player.End_Bite();
        Pull(40, -30);
        Host.Step();
        Assert.Equal(GameManager.ACTION_IDX.MOVE, Scene.player.m_iActionIndex);
        dino.Set_ThisAction(4, false);
        Pull(0, -50);
        Host.Step();
        Assert.Equal(GameManager.ACTION_IDX.MOVE, Scene.player.m_iActionIndex);
    }

    [Fact]
    public void Continue_EndsAllCooldowns()
    {
        StartRun();
        // The clicks are spaced so that all three skills are cooling down at once before the
        // continue.
        ClickSkill(0);
        Host.Run(1.6f);
        ClickSkill(1);
        Host.Run(2.5f);
        ClickSkill(2);
        int[] skillIndices = { 0, 1, 2 };
        Assert.All(skillIndices, skillIndex => Assert.False(SkillButton(skillIndex).interactable));
        Scene.player.Set_PopupContinue();
        // One jewel is given so that answering Yes on the continue popup can go ahead. Every
        // cooldown then ends at once.
        GameManager.savedGame.Jewel = 1;
        Scene.Click("Pop_AskContinue/Btn_Yes");
        Assert.All(skillIndices, skillIndex => Assert.True(SkillButton(skillIndex).interactable));
    }
}

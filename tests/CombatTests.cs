/*
 * Drives the game scene through simulated frames to check combat: a bump sets the target, the
 * attack button starts a bite whose kind depends on where the target is, and Check_Bite applies
 * the hit. PutAtJaw places a dinosaur relative to the jaw and sends the bump, and Bite seeds
 * Random, clicks Attack, steps one frame and then lets the jaw touch the target. Each test seeds
 * Random right before the step that rolls, so damage, critical and miss results repeat exactly.
 * Results are read from the shown damage digits, the target health panel, the action index and the
 * animator's bite index.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CombatTests : SceneFixture
{
    const string GameHealthPanel = "Page_InGame/Panel_GameHealth";

    /// <summary>
    /// Offsets are taken from the jaw, not the body, so an x of 3 puts the dinosaur beside the jaw
    /// and a z of 6.5 puts it 6.5 ahead. The bump comes before the 0.12 s run so the target panel
    /// has been refreshed by the time the caller checks it.
    /// </summary>
    static DinoHandler PutAtJaw(int dinoIndex, float x, float z, float y = 0)
    {
        DinoHandler dino = Scene.dinos[dinoIndex];
        dino.transform.position = PlayerManager.pData.myTransJaw.position + new Vector3(x, y, z);
        Scene.player.SendMessage("OnCollisionEnter", new Collision(dino.gameObject));
        Host.Run(0.12f);
        return dino;
    }

    static void ClickAttack() => Scene.Click("Page_InGame/Panel_Buttons/Btn_Attack");

    /// <summary>
    /// The seed is set before the click because the click and the following frame already use
    /// Random. The trigger then registers the target with the jaw, and Check_Bite resolves the hit
    /// at once without waiting for the animation.
    /// </summary>
    static void Bite(DinoHandler dino, int seed)
    {
        Random.InitState(seed);
        ClickAttack();
        Host.Step();
        PlayerManager.pData.myTransJaw.SendMessage("OnTriggerEnter", dino.GetComponent<Collider>());
        Scene.player.Check_Bite();
    }

    /// <summary>
    /// Reads the bite index from the animator, which is how these tests tell which bite was chosen:
    /// 0 straight, 1 and 2 to the sides, 3 upward, 4 for a charge.
    /// </summary>
    static int BiteIndex() => Scene.player.GetComponentInChildren<Animator>().GetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITEINDEX]);
    static float TargetHealthBar() => UiObject(GameHealthPanel + "/Img_HealthBar").GetComponent<Image>().fillAmount;

    [Fact]
    public void Target_BumpShowsKindLevelAndFullBarDeadIsRefused()
    {
        // The bar fill is compared against a full 1.0 here, and a dinosaur with 0 HP shows an
        // empty bar.
        StartRun();
        DinoHandler dino = PutAtJaw(0, 0, 3);
        Assert.True(UiObject(GameHealthPanel).activeSelf);
        Assert.Equal("VELOCIRAPTOR Lv.3", Text(GameHealthPanel + "/Txt_Name"));
        Assert.Equal(1f, TargetHealthBar());
        // Moving the target 30 units away and letting 0.12 s pass is enough for the panel to be
        // hidden.
        dino.transform.position += new Vector3(0, 0, 30);
        Host.Run(0.12f);
        Assert.False(UiObject(GameHealthPanel).activeSelf);
        // A dinosaur already at 0 HP is bumped but no fight starts, while the panel still shows
        // the bar at 0 and keeps the name text.
        Scene.dinos[1].m_fHP = 0;
        PutAtJaw(1, 3, 0);
        Assert.False(PlayerManager.pData.isFight);
        Assert.Equal(0f, TargetHealthBar());
        Assert.Equal("VELOCIRAPTOR Lv.3", Text(GameHealthPanel + "/Txt_Name"));
    }

    [Fact]
    public void Bite_SideBiteHitsOnceCriticalStaggersAndEnds()
    {
        StartRun();
        // The dinosaur beside the jaw is already winding up its own bite when the player attacks.
        DinoHandler dino = PutAtJaw(0, 3, 0);
        Assert.True(dino.isBiting);
        ActionAttack jaw = PlayerManager.pData.myTransJaw.GetComponent<ActionAttack>();
        Bite(dino, 28);
        Assert.Equal(2, BiteIndex());
        Assert.True(jaw.isAttack);
        // Seed 28 rolls a critical: HP falls from 120 to 89.34, and the target bar shows that
        // value over 120, about 0.7445.
        Assert.Equal("CRITICAL 30", ShownDigits());
        Assert.Equal(89.34f, dino.m_fHP, 2);
        Assert.Equal(dino.m_fHP / 120f, TargetHealthBar(), 4);
        Assert.False(dino.isBiting);
        // A second Check_Bite during the same bite leaves HP unchanged, so one bite lands at most
        // one hit.
        Scene.player.Check_Bite();
        Assert.Equal(89.34f, dino.m_fHP, 2);
        Scene.player.End_Bite();
        Assert.Equal(GameManager.ACTION_IDX.IDLE, Scene.player.m_iActionIndex);
        Assert.False(jaw.isAttack);
    }

    [Fact]
    public void Charge_RunsFasterLandsCriticalAndIsCut()
    {
        StartRun();
        // Holding forward before clicking Attack turns the bite into a charge (bite index 4),
        // which covers 0.52 units in its next frame.
        Host.SetAxis("Vertical", 1);
        Host.Step();
        ClickAttack();
        Host.Step();
        Assert.Equal(4, BiteIndex());
        float startZ = PlayerManager.pData.myPosition.z;
        Host.Step();
        Assert.Equal(0.52f, PlayerManager.pData.myPosition.z - startZ, 3);
        // A charge that meets nothing is cut after 1.3 s; the log line and the return to MOVE both
        // show this.
        Host.Run(1.3f);
        Assert.Contains(Host.Log, line => line.StartsWith("Force stop charging"));
        Assert.Equal(GameManager.ACTION_IDX.MOVE, Scene.player.m_iActionIndex);
        Host.SetAxis("Vertical", 0);
        Host.Step();
        // The target is placed 8.5 ahead, out of bite reach, and the 0.24 s charge brings the jaw
        // to it; seed 4 then gives a 42 critical, leaving 37.19 HP.
        DinoHandler dino = PutAtJaw(3, 0, 8.5f);
        Host.SetAxis("Vertical", 1);
        Host.Step();
        ClickAttack();
        Host.Run(0.24f);
        Assert.Equal(4, BiteIndex());
        Random.InitState(4);
        Scene.player.Check_Bite();
        Assert.Equal("CRITICAL 42", ShownDigits());
        Assert.Equal(37.19f, dino.m_fHP, 2);
    }

    [Fact]
    public void Hold_GrabsSmallPreyAtPoseAndEndHoldKillsAndHeals()
    {
        StartRun();
        // Dinosaur 2 is small enough that a plain bite with seed 1 turns into a hold within 0.3 s.
        DinoHandler dino = PutAtJaw(2, 0, 2);
        Bite(dino, 1);
        Host.Run(0.3f);
        Assert.Equal(GameManager.ACTION_IDX.HOLD, Scene.player.m_iActionIndex);
        Assert.True(dino.isCaught);
        Assert.Same(PlayerManager.pData.myTransJaw, dino.transform.parent);
        // While held, the prey is parented to the jaw at a fixed local pose, so its position
        // follows the jaw.
        Assert.Equal(new Vector3(-22, 0, 4), dino.transform.localPosition);
        // End_Hold unparents the prey, kills it and heals the player, which is shown as "+20".
        Scene.player.End_Hold();
        Assert.Null(dino.transform.parent);
        Assert.Equal(0f, dino.m_fHP);
        Assert.Equal("+20", ShownDigits());
        Assert.False(PlayerManager.pData.isCatching);
        Assert.Equal(GameManager.ACTION_IDX.IDLE, Scene.player.m_iActionIndex);
    }

    [Fact]
    public void Kill_CountsOnceWithRewardsQuestHealAndStopsCreature()
    {
        StartRun();
        DinoHandler dino = PutAtJaw(0, 0, 2);
        // With 1 HP left, any landing bite kills, so the kill digits and rewards appear from one
        // bite.
        dino.m_fHP = 1;
        Bite(dino, 1);
        Assert.Equal("KILL 25, +36", ShownDigits());
        // The first digit appears at the dinosaur's alarm offset, and the second, the heal,
        // appears 6 units above the player.
        Assert.Equal(dino.transform.position + dino.m_vAlarmPos, ShownDigitTexts()[0].transform.position);
        Assert.Equal(PlayerManager.pData.myPosition + new Vector3(0, 6, 0), ShownDigitTexts()[1].transform.position);
        Host.Step();
        // A second health check on the dead dinosaur must not count it again: the kill count, exp,
        // score, coin and quest progress are each checked after it.
        Scene.player.Check_GameHealth(dino);
        Assert.Equal(1, GameManager.savedGame.Kill);
        Assert.Equal("31", Text("Page_InGame/Txt_Exp"));
        Assert.Equal("65", Text("Page_InGame/Txt_Score"));
        Assert.Equal("26", Text("Page_InGame/Txt_Coin"));
        Assert.Equal("VELOCIRAPTOR 1/2", Text("Page_InGame/Panel_Quest/Txt_Quest"));
        Assert.False(dino.isAlive);
        Assert.False(dino.isBiting);
    }

    [Fact]
    public void BiteBack_WindsUpDamagesAndCriticalStuns()
    {
        StartRun();
        DinoHandler dino = Scene.dinos[0];
        // Nothing bumps here; the dinosaur starts its own bite because it stands 3 units ahead,
        // and seed 14 makes that bite a critical 20.
        dino.transform.position = PlayerManager.pData.myPosition + new Vector3(0, 0, 3);
        Random.InitState(14);
        Host.Run(0.3f);
        Assert.True(dino.isBiting);
        Host.Run(0.3f);
        Assert.False(dino.isBiting);
        Assert.Equal("CRITICAL 20", ShownDigits());
        Assert.Equal(GameManager.ACTION_IDX.HIT, Scene.player.m_iActionIndex);
        SpriteRenderer mark = Scene.player.transform.Find("Mark_Alarm").GetComponent<SpriteRenderer>();
        Assert.True(mark.enabled);
        // While the player is stunned in HIT, the attack click is refused.
        ClickAttack();
        Assert.False(PlayerManager.pData.isAttack);
        // The biter is moved far off so it cannot bite again while the stun runs out between 2.8 s
        // and 3.1 s.
        dino.transform.position = new Vector3(50, 2, 50);
        Host.Run(2.8f);
        Assert.Equal(GameManager.ACTION_IDX.HIT, Scene.player.m_iActionIndex);
        Host.Run(0.3f);
        Assert.Equal(GameManager.ACTION_IDX.IDLE, Scene.player.m_iActionIndex);
        Assert.False(mark.enabled);
        dino.transform.position = PlayerManager.pData.myPosition + new Vector3(0, 0, 5);
        // The same seed at 5 units away now misses, so distance also changes the outcome of a
        // bite.
        Random.InitState(14);
        Host.Run(0.6f);
        Assert.Equal("MISS", ShownDigits());
    }

    [Fact]
    public void Answers_HpAndTargetOnlyWhileFightingNotHolding()
    {
        StartRun();
        // Get_AttackedOne returns the current target only during a fight; once the prey is held it
        // returns null again.
        Assert.Null(Scene.player.Get_AttackedOne());
        DinoHandler dino = PutAtJaw(2, 0, 2);
        Assert.Same(dino.gameObject, Scene.player.Get_AttackedOne());
        Bite(dino, 1);
        Assert.Null(Scene.player.Get_AttackedOne());
        Assert.True(Scene.player.Get_HP());
        Scene.player.End_Hold();
        // After 101 s of idle drain the player is dead, so Get_HP turns false.
        Host.Run(101f);
        Assert.False(Scene.player.Get_HP());
    }

    [Fact]
    public void Bite_StraightOtherSideUpwardAndMissBeyondReach()
    {
        StartRun();
        // 6.5 ahead is beyond reach: the bite is straight (index 0), shows MISS and leaves the
        // full 120 HP.
        DinoHandler dino = PutAtJaw(0, 0, 6.5f);
        Bite(dino, 1);
        Assert.Equal(0, BiteIndex());
        Assert.Equal("MISS", ShownDigits());
        Assert.Equal(120f, dino.m_fHP);
        Scene.player.End_Bite();
        Bite(PutAtJaw(1, -3, 0), 1);
        Assert.Equal(1, BiteIndex());
        Scene.player.End_Bite();
        // A target 5 below the jaw still gets the straight bite, while one 3 above gets the upward
        // bite (index 3).
        Bite(PutAtJaw(3, 0, 2, -5), 1);
        Assert.Equal(0, BiteIndex());
        Scene.player.End_Bite();
        Bite(PutAtJaw(3, 0, 2, 3), 1);
        Assert.Equal(3, BiteIndex());
    }

    [Fact]
    public void Grab_BigByChancePanickingAlwaysFlyingOnlyUpward()
    {
        StartRun();
        // Seed 0 lets the player grab the big dinosaur 0, though seed 1 gives only a bite in other
        // tests.
        Bite(PutAtJaw(0, 0, 2), 0);
        Assert.Equal(GameManager.ACTION_IDX.HOLD, Scene.player.m_iActionIndex);
        Scene.player.End_Hold();
        // After Skill_0 is clicked and 1.6 s pass, seed 1 grabs dinosaur 1 as well.
        Scene.Click("Page_InGame/Panel_Buttons/Panel_Skill_0");
        Host.Run(1.6f);
        Bite(PutAtJaw(1, 0, 2), 1);
        Assert.Equal(GameManager.ACTION_IDX.HOLD, Scene.player.m_iActionIndex);
        Scene.player.End_Hold();
        // A target 7 below the jaw is bitten, not grabbed; raised by 10 units, the same target is
        // grabbed.
        DinoHandler dino = PutAtJaw(3, 0, 2, -7);
        Bite(dino, 1);
        Assert.Equal(GameManager.ACTION_IDX.BITE, Scene.player.m_iActionIndex);
        Scene.player.End_Bite();
        dino.transform.position += new Vector3(0, 10, 0);
        Bite(dino, 1);
        Assert.Equal(GameManager.ACTION_IDX.HOLD, Scene.player.m_iActionIndex);
    }

    [Fact]
    public void BiteBack_NoneDuringRoarLethalLeavesDeathToHealthCheck()
    {
        StartRun();
        // The dinosaur is moved next to the player during the roar so it would bite, then swapped
        // away for 98 s of drain, then swapped back so its bite comes when the player has little
        // health left.
        Transform dinoTransform = Scene.dinos[0].transform;
        Vector3 swappedPosition = dinoTransform.position;
        dinoTransform.position = PlayerManager.pData.myPosition + new Vector3(0, 0, 3);
        Scene.Click("Page_InGame/Panel_Buttons/Panel_Skill_0");
        Host.Run(1f);
        Assert.Equal("", ShownDigits());
        (dinoTransform.position, swappedPosition) = (swappedPosition, dinoTransform.position);
        Host.Run(98f);
        dinoTransform.position = swappedPosition;
        // Stepping frame by frame stops at the first frame on which the player is dead, at most 99
        // frames.
        for (int i = 0; i < 99 && Scene.player.Get_HP(); i++)
        {
            Host.Step();
        }
        Assert.False(Scene.player.Get_HP());
        // The lethal moment shows no bite digits and leaves the action at IDLE; only 0.5 s later
        // does the death action and the continue popup appear.
        Assert.Equal("", ShownDigits());
        Assert.Equal(GameManager.ACTION_IDX.IDLE, Scene.player.m_iActionIndex);
        Host.Run(0.5f);
        Assert.Equal(GameManager.ACTION_IDX.DIE, Scene.player.m_iActionIndex);
        Assert.True(UiObject("Pop_AskContinue").activeSelf);
    }
}

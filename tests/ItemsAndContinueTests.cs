using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using G = GameManager;

public class ItemsAndContinueTests : SceneFixture
{
    const string Yes = "Pop_AskContinue/Btn_Yes", Ask = "Pop_AskContinue", Over = "Page_InGame/Panel_GameOver";
    static readonly FieldInfo F = typeof(PlayerManager).GetField("m_fHP", BindingFlags.NonPublic | BindingFlags.Instance);
    static PlayerManager P => Scene.player;
    static PlayerManager.PlayerData D => PlayerManager.pData;
    static G.SavedGame S => G.savedGame;
    static Image Bar => Ui("Page_InGame/Img_HealthBar").GetComponent<Image>();
    static float Hp => Bar.fillAmount * 200f;
    static bool On(string p) => Ui(p).activeSelf;

    static bool Get(G.ITEM_IDX i) => P.Get_Item(i, D.myPosition + new Vector3(9f, 0f, 0f));

    static void Die()
    {
        F.SetValue(P, 1f);
        Host.Run(0.6f);
    }

    static void Bite(DinoHandler d)
    {
        d.transform.position = D.myTransJaw.position;
        P.SendMessage("OnCollisionEnter", new Collision(d.gameObject));
        Scene.Click("Page_InGame/Panel_Buttons/Btn_Attack");
        Host.Run(0.2f);
        D.myTransJaw.SendMessage("OnTriggerEnter", d.GetComponent<Collider>());
        P.Check_Bite();
        P.End_Bite();
    }

    static void Kill(DinoHandler d)
    {
        Get(G.ITEM_IDX.MUSHROOM);
        Host.Run(2.1f);
        Bite(d);
    }

    [Fact]
    public void Jewel_AddsASavedJewelAndShowsIt()
    {
        StartRun();
        Assert.True(Get(G.ITEM_IDX.JEWEL));
        Assert.Equal(1, S.Jewel);
        Assert.Contains("\"Jewel\":1,", PlayerPrefs.GetString("SavedGame"));
        Assert.Equal("1", Text("Page_InGame/Txt_Jewel"));
        Assert.Equal("JEWEL +1", Text("Page_InGame/Eff_Text"));
        Assert.True(On("Page_InGame/Eff_Text") && On("Page_InGame/Eff_Jewel"));
    }

    [Fact]
    public void Jewel_RefusedOutsidePlayWhileBitingOrHolding()
    {
        Assert.False(Get(G.ITEM_IDX.JEWEL));
        StartRun();
        Scene.Click("Page_InGame/Panel_Buttons/Btn_Attack");
        Assert.False(Get(G.ITEM_IDX.JEWEL));
        Bite(Scene.dinos[2]);
        Assert.True(D.isCatching);
        Assert.False(Get(G.ITEM_IDX.JEWEL));
        Assert.Equal(0, S.Jewel);
    }

    [Fact]
    public void Eggs_HealAndEatFacingTheItemForTwoSeconds()
    {
        StartRun();
        S.Level_Item_Meat = 1;
        F.SetValue(P, 100f);
        Assert.True(Get(G.ITEM_IDX.EGGS));
        Host.SetAxis("Vertical", 1f);
        Vector3 p = D.myPosition;
        Host.Run(1.9f);
        Assert.Equal(G.ACTION_IDX.EAT, P.m_iActionIndex);
        Assert.Equal(p, D.myPosition);
        Assert.Equal(165f, Hp, 1);
        Assert.InRange(D.myTransform.eulerAngles.y, 85f, 91f);
        Host.Run(0.2f);
        Assert.Equal(G.ACTION_IDX.MOVE, P.m_iActionIndex);
        Assert.NotEqual(p, D.myPosition);
    }

    [Fact]
    public void Mushroom_InvincibleForItsTimeRestartedByASecondThenEnds()
    {
        StartRun();
        S.Level_Item_Bone = 1;
        Kill(Scene.dinos[0]);
        Assert.Equal(0f, Scene.dinos[0].m_fHP);
        Assert.Equal(Color.yellow, Bar.color);
        Host.Run(0.5f);
        float h = Hp;
        Scene.dinos[1].transform.position = D.myPosition;
        Host.Run(3f);
        Assert.Equal(h, Hp);
        Assert.Equal("20", Text("Page_InGame/Panel_Invincible/Txt_Remain"));
        Assert.True(Get(G.ITEM_IDX.MUSHROOM));
        Assert.Equal("25", Text("Page_InGame/Panel_Invincible/Txt_Remain"));
        Host.Run(24.9f);
        Assert.True(On("Page_InGame/Panel_Invincible"));
        Host.Run(0.2f);
        Assert.False(On("Page_InGame/Panel_Invincible") || D.isInvincible);
        Host.Run(0.2f);
        Assert.Equal(Color.white, Bar.color);
    }

    [Fact]
    public void Drain_OnceIdleTwiceWalkingThriceRunningThenDeathAsksContinue()
    {
        StartRun();
        float L(float s) { float h = Hp; Host.Run(s); return h - Hp; }
        Assert.Equal(2f, L(1f), 2);
        P.Set_StickDown();
        P.Get_StickMove(new Vector2(0f, 30f));
        Assert.Equal(4f, L(1f), 2);
        P.Set_StickUp();
        Host.SetAxis("Vertical", 1f);
        Assert.Equal(6f, L(1f), 2);
        Host.SetAxis("Vertical", 0f);
        Die();
        Assert.Equal(G.ACTION_IDX.DIE, P.m_iActionIndex);
        Assert.True(On(Ask));
        Assert.Equal(G.POPUP_IDX.ASKCONTINUE, G.m_iPopupIndex);
        Assert.Equal(0f, Bar.fillAmount);
    }

    [Fact]
    public void Continue_CostsOneTwoThreeJewelsThenDeathIsGameOver()
    {
        StartRun();
        S.Jewel = 6;
        for (int i = 1; i < 4; i++)
        {
            Die();
            Scene.Click(Yes);
            Assert.Equal(6 - i * (i + 1) / 2, S.Jewel);
            Assert.False(On(Ask));
            Assert.True(Bar.fillAmount > 0.99f);
            Host.Run(2.9f);
            Assert.Equal(G.GAME_STATE.COUNTWAIT, G.m_iGameState);
            Host.Run(0.2f);
            Assert.Equal(G.GAME_STATE.PLAY, G.m_iGameState);
            Assert.Equal(G.POPUP_IDX.NONE, G.m_iPopupIndex);
            float h = Hp;
            Host.Run(1f);
            Assert.True(Hp < h);
        }
        Die();
        Assert.False(On(Ask));
        Assert.True(On(Over));
        Assert.Equal(G.GAME_STATE.GAMEOVER, G.m_iGameState);
    }

    [Fact]
    public void Continue_FreeWithAdFlagThenNoJewelPopupWhenShort()
    {
        StartRun();
        Die();
        PlayerManager.isAd = true;
        Scene.Click(Yes);
        Assert.False(PlayerManager.isAd || On(Ask));
        Assert.Equal(G.GAME_STATE.COUNTWAIT, G.m_iGameState);
        S.Jewel = 1;
        Host.Run(3.1f);
        Die();
        Scene.Click(Yes);
        Assert.Equal(1, S.Jewel);
        Assert.False(On(Ask));
        Assert.True(On("Pop_NoJewel"));
        Assert.Equal(G.POPUP_IDX.NOJEWEL, G.m_iPopupIndex);
    }

    [Fact]
    public void GiveUp_AdCallAndGameOverPanelWithTheRun()
    {
        PlayerPrefs.SetString("GAMETYPE", "AD");
        PlayerPrefs.SetString("PHONE", "VIVO");
        StartRun();
        Kill(Scene.dinos[2]);
        Host.Run(20f);
        Die();
        Scene.Click("Pop_AskContinue/Btn_No");
        Assert.False(On(Ask));
        Assert.Equal("edu.Ka.showKds(interstitial, 6)", Host.NativeCalls[^1]);
        Assert.True(On(Over));
        Assert.Equal("33 2 1 00:23", string.Join(" ", Text(Over + "/Txt_Score"), Text(Over + "/Txt_Coin"),
            Text(Over + "/Txt_Kill"), Text(Over + "/Txt_PlayTime")));
        Assert.Equal(G.GAME_STATE.GAMEOVER, G.m_iGameState);
    }

    [Fact]
    public void Home_ReadyWithFullHpAndASecondRunFromZero()
    {
        StartRun();
        Get(G.ITEM_IDX.JEWEL);
        Die();
        Scene.Click("Pop_AskContinue/Btn_No");
        Assert.Equal("edu.Ka.showKds(native, 6)", Host.NativeCalls[^1]);
        Scene.Click(Over + "/Btn_Home");
        Assert.False(On(Over) || On("Page_InGame"));
        Assert.Equal(G.GAME_STATE.READY, G.m_iGameState);
        Assert.Equal(200f, F.GetValue(P));
        Assert.Null(P.Get_AttackedOne());
        Assert.True(On("Page_Start"));
        StartRun();
        Assert.Equal(G.GAME_STATE.PLAY, G.m_iGameState);
        Assert.Equal("0", Text("Page_InGame/Txt_Jewel"));
        Assert.InRange(S.PlayTime, 0, 1);
    }

    [Fact]
    public void PlayTime_OneASecondOnlyWithNoPopupAlsoAfterAContinue()
    {
        StartRun();
        S.Jewel = 1;
        int T(float s) { int t = S.PlayTime; Host.Run(s); return S.PlayTime - t; }
        Assert.Equal(3, T(3f));
        Die();
        Assert.Equal(0, T(3f));
        Scene.Click(Yes);
        Assert.Equal(0, T(2.9f));
        Host.Run(0.2f);
        Assert.Equal(5, T(5f));
    }
}

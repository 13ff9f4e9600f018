/*
 * Checks item pickups, health drain, death and the continue flow by driving the scene through
 * simulated frames. Die writes the player's private health field by reflection to 1 and lets the
 * drain finish it, so each death goes through the game's normal path to the continue popup. Items
 * are handed in through Get_Item at a spot 9 units to the player's right, and the saved game, the
 * in-game texts and the popups are read back afterwards. Continue cost, the ad flag and the
 * game-over panel are checked through clicks on the popup buttons.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class ItemsAndContinueTests : SceneFixture
{
    const string ContinueYesButton = "Pop_AskContinue/Btn_Yes", AskContinuePopup = "Pop_AskContinue", GameOverPanel = "Page_InGame/Panel_GameOver";
    /// <summary>
    /// The player's health field is private; it is reached by reflection so a test can set an exact
    /// value.
    /// </summary>
    static readonly FieldInfo HealthField = typeof(PlayerManager).GetField("m_fHP", BindingFlags.NonPublic | BindingFlags.Instance);
    static bool IsShown(string path) => UiObject(path).activeSelf;

    /// <summary>
    /// The item is placed 9 units along +x from the player; the eating test shows the player
    /// turning to face it, near 90 degrees.
    /// </summary>
    static bool GetItem(GameManager.ITEM_IDX item) => Scene.player.Get_Item(item, PlayerManager.pData.myPosition + new Vector3(9f, 0f, 0f));

    static void Die()
    {
        // Idle drain is 2 per second, so 1 health runs out within the 0.6 s run and the game
        // handles the death itself.
        HealthField.SetValue(Scene.player, 1f);
        Host.Run(0.6f);
    }

    static void Bite(DinoHandler dino)
    {
        // The dinosaur is put right on the jaw, and the 0.2 s run after the click lets the bite
        // start before the trigger and the hit are applied; End_Bite then returns the player to a
        // state where it can act again.
        dino.transform.position = PlayerManager.pData.myTransJaw.position;
        Scene.player.SendMessage("OnCollisionEnter", new Collision(dino.gameObject));
        Scene.Click("Page_InGame/Panel_Buttons/Btn_Attack");
        Host.Run(0.2f);
        PlayerManager.pData.myTransJaw.SendMessage("OnTriggerEnter", dino.GetComponent<Collider>());
        Scene.player.Check_Bite();
        Scene.player.End_Bite();
    }

    static void Kill(DinoHandler dino)
    {
        // A mushroom is taken and 2.1 s pass before the bite; the mushroom test shows dinosaur 0
        // at 0 HP after this.
        GetItem(GameManager.ITEM_IDX.MUSHROOM);
        Host.Run(2.1f);
        Bite(dino);
    }

    [Fact]
    public void Jewel_AddsASavedJewelAndShowsIt()
    {
        StartRun();
        Assert.True(GetItem(GameManager.ITEM_IDX.JEWEL));
        Assert.Equal(1, GameManager.savedGame.Jewel);
        // The saved game is written to PlayerPrefs as JSON at once, so the stored string already
        // holds the new count.
        Assert.Contains("\"Jewel\":1,", PlayerPrefs.GetString("SavedGame"));
        Assert.Equal("1", Text("Page_InGame/Txt_Jewel"));
        Assert.Equal("JEWEL +1", Text("Page_InGame/Eff_Text"));
        Assert.True(IsShown("Page_InGame/Eff_Text") && IsShown("Page_InGame/Eff_Jewel"));
    }

    [Fact]
    public void Jewel_RefusedOutsidePlayWhileBitingOrHolding()
    {
        // The first pickup happens before StartRun, so the game is not yet in play and refuses it.
        Assert.False(GetItem(GameManager.ITEM_IDX.JEWEL));
        StartRun();
        Scene.Click("Page_InGame/Panel_Buttons/Btn_Attack");
        Assert.False(GetItem(GameManager.ITEM_IDX.JEWEL));
        // Dinosaur 2 is small enough to be held after this bite, so the third pickup happens
        // during a hold.
        Bite(Scene.dinos[2]);
        Assert.True(PlayerManager.pData.isCatching);
        Assert.False(GetItem(GameManager.ITEM_IDX.JEWEL));
        Assert.Equal(0, GameManager.savedGame.Jewel);
    }

    [Fact]
    public void Eggs_HealAndEatFacingTheItemForTwoSeconds()
    {
        StartRun();
        GameManager.savedGame.Level_Item_Meat = 1;
        // Starting at 100 health, the eggs with meat level 1 bring the player to 165 within the
        // 1.9 s eat.
        HealthField.SetValue(Scene.player, 100f);
        Assert.True(GetItem(GameManager.ITEM_IDX.EGGS));
        // Forward is held during the whole eat, yet the position does not change until EAT ends
        // after about 2 s.
        Host.SetAxis("Vertical", 1f);
        Vector3 eatingPosition = PlayerManager.pData.myPosition;
        Host.Run(1.9f);
        Assert.Equal(GameManager.ACTION_IDX.EAT, Scene.player.m_iActionIndex);
        Assert.Equal(eatingPosition, PlayerManager.pData.myPosition);
        Assert.Equal(165f, PlayerHealth, 1);
        Assert.InRange(PlayerManager.pData.myTransform.eulerAngles.y, 85f, 91f);
        Host.Run(0.2f);
        Assert.Equal(GameManager.ACTION_IDX.MOVE, Scene.player.m_iActionIndex);
        Assert.NotEqual(eatingPosition, PlayerManager.pData.myPosition);
    }

    [Fact]
    public void Mushroom_InvincibleForItsTimeRestartedByASecondThenEnds()
    {
        StartRun();
        GameManager.savedGame.Level_Item_Bone = 1;
        Kill(Scene.dinos[0]);
        Assert.Equal(0f, Scene.dinos[0].m_fHP);
        // The health bar turns yellow while invincible and goes back to white after it ends.
        Assert.Equal(Color.yellow, HealthBar.color);
        Host.Run(0.5f);
        float health = PlayerHealth;
        // A dinosaur placed on the player for 3 s takes no health while the mushroom lasts.
        Scene.dinos[1].transform.position = PlayerManager.pData.myPosition;
        Host.Run(3f);
        Assert.Equal(health, PlayerHealth);
        Assert.Equal("20", Text("Page_InGame/Panel_Invincible/Txt_Remain"));
        // A second mushroom restarts the remaining time from 20 to 25 instead of adding it.
        Assert.True(GetItem(GameManager.ITEM_IDX.MUSHROOM));
        Assert.Equal("25", Text("Page_InGame/Panel_Invincible/Txt_Remain"));
        // The panel is still shown at 24.9 s and gone by 25.1 s.
        Host.Run(24.9f);
        Assert.True(IsShown("Page_InGame/Panel_Invincible"));
        Host.Run(0.2f);
        Assert.False(IsShown("Page_InGame/Panel_Invincible") || PlayerManager.pData.isInvincible);
        Host.Run(0.2f);
        Assert.Equal(Color.white, HealthBar.color);
    }

    [Fact]
    public void Drain_OnceIdleTwiceWalkingThriceRunningThenDeathAsksContinue()
    {
        StartRun();
        // Returns the health lost over the given time, read from the bar fill times 200.
        float Drain(float seconds) { float health = PlayerHealth; Host.Run(seconds); return health - PlayerHealth; }
        Assert.Equal(2f, Drain(1f), 2);
        // A stick pushed 30 walks, and the Vertical axis runs; the drain per second goes 2, 4 and
        // 6 for idle, walking and running.
        Scene.player.Set_StickDown();
        Scene.player.Get_StickMove(new Vector2(0f, 30f));
        Assert.Equal(4f, Drain(1f), 2);
        Scene.player.Set_StickUp();
        Host.SetAxis("Vertical", 1f);
        Assert.Equal(6f, Drain(1f), 2);
        Host.SetAxis("Vertical", 0f);
        Die();
        Assert.Equal(GameManager.ACTION_IDX.DIE, Scene.player.m_iActionIndex);
        Assert.True(IsShown(AskContinuePopup));
        Assert.Equal(GameManager.POPUP_IDX.ASKCONTINUE, GameManager.m_iPopupIndex);
        Assert.Equal(0f, HealthBar.fillAmount);
    }

    [Fact]
    public void Continue_CostsOneTwoThreeJewelsThenDeathIsGameOver()
    {
        StartRun();
        // With 6 jewels the three continues cost 1, 2 and 3: the expected count 6 - i(i+1)/2 gives
        // 5, then 3, then 0.
        GameManager.savedGame.Jewel = 6;
        for (int i = 1; i < 4; i++)
        {
            Die();
            Scene.Click(ContinueYesButton);
            Assert.Equal(6 - i * (i + 1) / 2, GameManager.savedGame.Jewel);
            Assert.False(IsShown(AskContinuePopup));
            Assert.True(HealthBar.fillAmount > 0.99f);
            // After a continue the game waits in COUNTWAIT for about 3 s (still so at 2.9 s, PLAY
            // at 3.1 s) with health full, and drain starts again in PLAY.
            Host.Run(2.9f);
            Assert.Equal(GameManager.GAME_STATE.COUNTWAIT, GameManager.m_iGameState);
            Host.Run(0.2f);
            Assert.Equal(GameManager.GAME_STATE.PLAY, GameManager.m_iGameState);
            Assert.Equal(GameManager.POPUP_IDX.NONE, GameManager.m_iPopupIndex);
            float health = PlayerHealth;
            Host.Run(1f);
            Assert.True(PlayerHealth < health);
        }
        // With the continues used up, the fourth death skips the popup and goes straight to
        // GAMEOVER.
        Die();
        Assert.False(IsShown(AskContinuePopup));
        Assert.True(IsShown(GameOverPanel));
        Assert.Equal(GameManager.GAME_STATE.GAMEOVER, GameManager.m_iGameState);
    }

    [Fact]
    public void Continue_FreeWithAdFlagThenNoJewelPopupWhenShort()
    {
        StartRun();
        Die();
        // The ad flag makes the continue free; it is cleared by the click, so it serves only one
        // continue.
        PlayerManager.isAd = true;
        Scene.Click(ContinueYesButton);
        Assert.False(PlayerManager.isAd || IsShown(AskContinuePopup));
        Assert.Equal(GameManager.GAME_STATE.COUNTWAIT, GameManager.m_iGameState);
        // With a single jewel the next continue is refused: the count stays 1 and the no-jewel
        // popup replaces the continue popup.
        GameManager.savedGame.Jewel = 1;
        Host.Run(3.1f);
        Die();
        Scene.Click(ContinueYesButton);
        Assert.Equal(1, GameManager.savedGame.Jewel);
        Assert.False(IsShown(AskContinuePopup));
        Assert.True(IsShown("Pop_NoJewel"));
        Assert.Equal(GameManager.POPUP_IDX.NOJEWEL, GameManager.m_iPopupIndex);
    }

    [Fact]
    public void GiveUp_AdCallAndGameOverPanelWithTheRun()
    {
        // These PlayerPrefs are set before StartRun, and with them giving up sends the
        // interstitial native call; without them the call names native instead.
        PlayerPrefs.SetString("GAMETYPE", "AD");
        PlayerPrefs.SetString("PHONE", "VIVO");
        StartRun();
        Kill(Scene.dinos[2]);
        Host.Run(20f);
        Die();
        Scene.Click("Pop_AskContinue/Btn_No");
        Assert.False(IsShown(AskContinuePopup));
        Assert.Equal("edu.Ka.showKds(interstitial, 6)", Host.NativeCalls[^1]);
        Assert.True(IsShown(GameOverPanel));
        // Score, coin, kill and play time are joined with spaces so all four panel texts are
        // checked in one compare.
        Assert.Equal("33 2 1 00:23", string.Join(" ", Text(GameOverPanel + "/Txt_Score"), Text(GameOverPanel + "/Txt_Coin"),
            Text(GameOverPanel + "/Txt_Kill"), Text(GameOverPanel + "/Txt_PlayTime")));
        Assert.Equal(GameManager.GAME_STATE.GAMEOVER, GameManager.m_iGameState);
    }

    [Fact]
    public void Home_ReadyWithFullHpAndASecondRunFromZero()
    {
        StartRun();
        GetItem(GameManager.ITEM_IDX.JEWEL);
        Die();
        Scene.Click("Pop_AskContinue/Btn_No");
        Assert.Equal("edu.Ka.showKds(native, 6)", Host.NativeCalls[^1]);
        Scene.Click(GameOverPanel + "/Btn_Home");
        // Home leaves both the game-over panel and the in-game page hidden, refills health to 200
        // and clears the target.
        Assert.False(IsShown(GameOverPanel) || IsShown("Page_InGame"));
        Assert.Equal(GameManager.GAME_STATE.READY, GameManager.m_iGameState);
        Assert.Equal(200f, HealthField.GetValue(Scene.player));
        Assert.Null(Scene.player.Get_AttackedOne());
        Assert.True(IsShown("Page_Start"));
        StartRun();
        Assert.Equal(GameManager.GAME_STATE.PLAY, GameManager.m_iGameState);
        // The second run shows 0 jewels, and its play time starts again from 0.
        Assert.Equal("0", Text("Page_InGame/Txt_Jewel"));
        Assert.InRange(GameManager.savedGame.PlayTime, 0, 1);
    }

    [Fact]
    public void PlayTime_OneASecondOnlyWithNoPopupAlsoAfterAContinue()
    {
        StartRun();
        GameManager.savedGame.Jewel = 1;
        int PlayTimeAfter(float seconds) { int playTime = GameManager.savedGame.PlayTime; Host.Run(seconds); return GameManager.savedGame.PlayTime - playTime; }
        // Play time grows by one per second only in PLAY: it stops while the continue popup is up
        // and during the countdown after a continue, and resumes once PLAY returns.
        Assert.Equal(3, PlayTimeAfter(3f));
        Die();
        Assert.Equal(0, PlayTimeAfter(3f));
        Scene.Click(ContinueYesButton);
        Assert.Equal(0, PlayTimeAfter(2.9f));
        Host.Run(0.2f);
        Assert.Equal(5, PlayTimeAfter(5f));
    }
}

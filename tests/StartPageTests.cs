/*
 * Checks the start page: its slide-in on opening, the free-gem ad button with its daily countdown,
 * the start and quit buttons, the ask popups in two languages, and the video and rewarded ad
 * callbacks. Tests find UI objects by hierarchy path and switch language through the Language key
 * in PlayerPrefs. m_iLanguage mirrors that choice so CheckText and CheckAskPopup know the expected
 * font and sizes. Ad callbacks arrive by SendMessage to the page object. Reload rewrites the saved
 * game in PlayerPrefs and reloads the scene to test how a stored reward time is read at startup.
 * Native plugin calls and sounds are observed through Host.NativeCalls and Host.Log.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartPageTests : SceneFixture
{
    /// <summary>
    /// Countdown matches a minus sign followed by hh:mm:ss, the form in which the remaining time is
    /// shown.
    /// </summary>
    const string StartPage = "Page_Start", AdButton = StartPage + "/Panel_Buttons/Btn_Ad/", Countdown = @"^-\d\d:\d\d:\d\d$";
    /// <summary>
    /// Defaults to 0. It selects the expected font in GameManager.myFonts, and language 0 selects
    /// the first set of texts and sizes.
    /// </summary>
    int m_iLanguage;

    static Text UiText(string path) => UiObject(path).GetComponent<Text>();

    static void Send(string method, object value = null) => UiObject(StartPage).SendMessage(method, value);

    /// <summary>
    /// Reads the persisted JSON rather than the in-memory savedGame, so an assertion on it proves
    /// the save was written.
    /// </summary>
    static GameManager.SavedGame Saved() => JsonUtility.FromJson<GameManager.SavedGame>(PlayerPrefs.GetString("SavedGame"));

    void SetLanguage(int language)
    {
        m_iLanguage = language;
        PlayerPrefs.SetInt("Language", language);
    }

    void CheckText(string path, string text, int fontSize)
    {
        Text uiText = UiText(path);
        Assert.Equal(text, uiText.text);
        Assert.Equal(fontSize, uiText.fontSize);
        Assert.Same(GameManager.myFonts[m_iLanguage], uiText.font);
    }

    void CheckAskPopup(Action open, string popup, string title, GameManager.POPUP_IDX popupIndex)
    {
        open();
        // Button labels are 32 in language 0 and 26 otherwise, and titles are 30 and 25. The last
        // log line must be the ding sound played on opening.
        int fontSize = m_iLanguage == 0 ? 32 : 26;
        Assert.True(UiObject(popup).activeSelf);
        CheckText(popup + "/Panel_Ask/Txt_Title", title, m_iLanguage == 0 ? 30 : 25);
        CheckText(popup + "/Btn_Yes/Txt_Yes", m_iLanguage == 0 ? "是" : "예", fontSize);
        CheckText(popup + "/Btn_No/Txt_No", m_iLanguage == 0 ? "否" : "아니요", fontSize);
        Assert.Equal(popupIndex, GameManager.m_iPopupIndex);
        Assert.Equal("Sound: Ding", Host.Log[^1]);
    }

    static void Reload(DateTime rewardedTime)
    {
        // Builds a save marked rewarded at the given time. The time is formatted with the current
        // culture's ToString.
        Reload(JsonUtility.ToJson(new GameManager.SavedGame { isRewarded = true, RewardedTime = rewardedTime.ToString() }));
    }

    static void Reload(string savedGame)
    {
        // Host is cleared first so that native calls and log lines come only from the reload. A
        // single step after Play lets the page run its startup code.
        Host.Clear();
        PlayerPrefs.SetString("SavedGame", savedGame);
        Scene.Load();
        Host.Play();
        Host.Step();
    }

    [Fact]
    public void Open_SlidesThePanelsInAndShowsTheTips()
    {
        RectTransform buttons = UiObject("Page_Start/Panel_Buttons").transform as RectTransform;
        // The buttons panel starts at -48 and has slid to zero within 0.3 seconds.
        Assert.Equal(-48f, buttons.anchoredPosition.y, 3);
        Assert.True(UiObject("Pop_Tips").activeSelf);
        Host.Run(0.3f);
        Assert.Equal(Vector2.zero, buttons.anchoredPosition);
        Assert.Equal(Vector2.zero, (Vector2)UiObject("Page_Start/Panel_Currency").transform.localPosition);
        Assert.Equal(Vector2.zero, (Vector2)UiObject("Page_Start/Panel_Dino").transform.localPosition);
    }

    [Fact]
    public void AdButton_ShowsTheBobbingLabelOrTheCountdown()
    {
        const string FreeGemPanel = AdButton + "Panel_FreeGem";
        CheckText(FreeGemPanel + "/Txt_FreeGem", "免费钻石 !!!", 24);
        Host.Run(0.2f);
        // After 0.2 s the free-gem label has bobbed more than 2 units up.
        Assert.True(UiObject(FreeGemPanel).transform.localPosition.y > 2f);
        SetLanguage(1);
        // Deactivating and reactivating the page makes it show the newly set language.
        UiObject(StartPage).SetActive(false);
        UiObject(StartPage).SetActive(true);
        CheckText(FreeGemPanel + "/Txt_FreeGem", "무료보석!!!", 20);
        Reload(DateTime.Now);
        Text remainTime = UiText(AdButton + "Txt_RemainTime");
        Assert.False(UiObject(FreeGemPanel).activeSelf);
        Assert.True(remainTime.enabled);
        Assert.Matches(Countdown, remainTime.text);
        // The countdown should equal the time left until next midnight. For example, at 22:00:00
        // it reads -02:00:00. Parsing drops the minus sign, and a drift of -1 to 2 seconds is
        // allowed.
        TimeSpan difference = DateTime.Today.AddDays(1) - DateTime.Now - TimeSpan.Parse(remainTime.text.Substring(1));
        Assert.InRange(difference.TotalSeconds, -1, 2);
        // A reward time from a day earlier is cleared on load, and the free-gem label returns.
        Reload(DateTime.Now.AddDays(-1));
        Assert.False(GameManager.savedGame.isRewarded);
        Assert.True(UiObject(FreeGemPanel).activeSelf);
        Assert.False(UiText(AdButton + "Txt_RemainTime").enabled);
    }

    [Fact]
    public void Start_SlidesOutStartsTheGameAndHidesThePage()
    {
        const string StartButton = StartPage + "/Panel_Buttons/Btn_Start";
        Scene.Click(StartButton);
        Host.Run(0.5f);
        // While the no-gold popup is open, clicking start leaves the page shown.
        Scene.startManager.Open_NoGold();
        Scene.Click(StartButton);
        Host.Run(0.5f);
        Assert.True(UiObject(StartPage).activeSelf);
        Scene.Click("Pop_NoGold/Btn_No");
        UiObject("Pop_Tips").SetActive(true);
        // Two clicks with the tips shown: straight after them the buttons panel sits at -12, the
        // tips and item shop are hidden, and the state is READY. It turns to START 0.3 s later,
        // when the page hides.
        Scene.Click(StartButton);
        Scene.Click(StartButton);
        Assert.Equal(-12f, ((RectTransform)UiObject(StartPage + "/Panel_Buttons").transform).anchoredPosition.y);
        Assert.False(UiObject("Pop_Tips").activeSelf);
        Assert.False(UiObject(StartPage + "/Panel_ItemShop").activeSelf);
        Assert.Equal(GameManager.GAME_STATE.READY, GameManager.m_iGameState);
        Host.Run(0.3f);
        Assert.Equal(GameManager.GAME_STATE.START, GameManager.m_iGameState);
        Assert.False(UiObject(StartPage).activeSelf);
    }

    [Fact]
    public void Quit_ExitsOnlyWithNoPopupOpen()
    {
        const string QuitButton = StartPage + "/Panel_Buttons/Btn_Quit", ExitCall = "edu.Ka.exit()";
        // Quit makes no exit call while the no-jewel popup is open. After Yes closes the popup,
        // quit does make it.
        Scene.startManager.Open_NoJewel();
        Scene.Click(QuitButton);
        Assert.DoesNotContain(ExitCall, Host.NativeCalls);
        Scene.Click("Pop_NoJewel/Btn_Yes");
        Scene.Click(QuitButton);
        Assert.Contains(ExitCall, Host.NativeCalls);
    }

    [Fact]
    public void NoGold_ShowsItsOwnPopupTranslated()
    {
        SetLanguage(1);
        CheckAskPopup(Scene.startManager.Open_NoGold, "Pop_NoGold", "골드가 부족합니다.\n골드를 구매하시겠습니까?", GameManager.POPUP_IDX.NOGOLD);
        // Only the opened popup gets its text, so the no-jewel title stays empty.
        Assert.Equal("", Text("Pop_NoJewel/Panel_Ask/Txt_Title"));
    }

    [Fact]
    public void NoJewel_ShowsItsPopupAndHidesTheOneBefore()
    {
        Scene.startManager.Open_NoGold();
        CheckAskPopup(Scene.startManager.Open_NoJewel, "Pop_NoJewel", "没有足够的宝石!\n你想获得一些么?", GameManager.POPUP_IDX.NOJEWEL);
        // Opening one ask popup hides the popup shown before it.
        Assert.False(UiObject("Pop_NoGold").activeSelf);
    }

    [Fact]
    public void VideoAd_GrantsTenJewelsOrToastsOnFailure()
    {
        Scene.Click(AdButton.TrimEnd('/'));
        // The native call names the page and its callback method. The callback's argument then
        // decides the outcome: an argument ending in adfail produces a toast and no reward.
        Assert.Equal("edu.Ka.showKds(video, 2, Page_Start,VideoCallBack,adID)", Host.NativeCalls[^1]);
        Send("VideoCallBack", "adID");
        // Ten jewels are saved, shown in the currency panel and announced in the reward popup.
        Assert.Equal(10, Saved().Jewel);
        Assert.Equal("10", Text(StartPage + "/Panel_Currency/Txt_Jewel"));
        Assert.Equal("你已经赚了 ", Text("Pop_AdReward/Panel_Reward/Txt_Title"));
        Scene.Click("Pop_AdReward/Btn_OK");
        Send("VideoCallBack", "x_adfail");
        Assert.Equal("edu.Ka.toast(暂未开启广告)", Host.NativeCalls[^1]);
        Assert.Equal(10, GameManager.savedGame.Jewel);
        Assert.False(UiObject("Pop_AdReward").activeSelf);
    }

    [Fact]
    public void Rewarded_LocksRollsThenGrantsOneToTenJewels()
    {
        SetLanguage(1);
        // Claiming locks the button at once: isRewarded and a current time are saved, and the
        // countdown replaces the free-gem label.
        Send("Get_Rewarded");
        Assert.True(Saved().isRewarded);
        Assert.InRange((DateTime.Now - DateTime.Parse(Saved().RewardedTime)).TotalSeconds, 0, 2);
        CheckText("Pop_AdReward/Panel_Reward/Txt_Title", "금일의 보상", 29);
        CheckText("Pop_AdReward/Panel_Reward/Txt_ComeBack", "내일 또 도전하세요.", 29);
        CheckText("Pop_AdReward/Btn_OK/Txt_OK", "확인", 26);
        Assert.Matches(Countdown, Text(AdButton + "Txt_RemainTime"));
        Assert.False(UiObject(AdButton + "Panel_FreeGem").activeSelf);
        // An OK click 2 s in is ignored while the amount rolls. The jewels are not yet saved.
        Host.Run(2f);
        Scene.Click("Pop_AdReward/Btn_OK");
        Assert.True(UiObject("Pop_AdReward").activeSelf);
        Assert.Equal(0, Saved().Jewel);
        Host.Run(0.5f);
        // By 2.5 s nine dings have played and 1 to 10 jewels have been granted. The same amount is
        // saved, shown after a plus sign and shown in the currency panel.
        Assert.Equal(9, Host.Log.FindAll(line => line == "Sound: Ding").Count);
        int jewels = GameManager.savedGame.Jewel;
        Assert.InRange(jewels, 1, 10);
        Assert.Equal(jewels, Saved().Jewel);
        Assert.Equal("+" + jewels, Text("Pop_AdReward/Panel_Reward/Txt_Amount"));
        Assert.Equal("" + jewels, Text(StartPage + "/Panel_Currency/Txt_Jewel"));
        Scene.Click("Pop_AdReward/Btn_OK");
        Assert.False(UiObject("Pop_AdReward").activeSelf);
    }

    [Fact]
    public void Rewarded_TimeReadsBackAfterTheLocaleChanges()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            // The time is saved under one culture and read back under another whose date format
            // differs, and the reward must still load. The finally block restores the culture so
            // other tests are unaffected.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Send("Get_Rewarded");
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Reload(PlayerPrefs.GetString("SavedGame"));
            Assert.True(GameManager.savedGame.isRewarded);
            Assert.Matches(Countdown, Text(AdButton + "Txt_RemainTime"));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void AdFailure_ShowsThePopupAndAsksForAVideo()
    {
        SetLanguage(1);
        // A failed ad shows its popup and raises the ad request count by exactly one.
        int requests = AdManager.adInstance.m_iRequests;
        Send("Failed_WatchingAd");
        Assert.True(UiObject("Pop_FailedReward").activeSelf);
        CheckText("Pop_FailedReward/Panel_Failed/Txt_Failed", "광고를 불러오지 못했습니다.\n다음에 다시 시도해주세요.", 24);
        CheckText("Pop_FailedReward/Btn_OK/Txt_OK", "확인", 26);
        Assert.Equal(GameManager.POPUP_IDX.FAILEDREWARD, GameManager.m_iPopupIndex);
        Assert.Equal(requests + 1, AdManager.adInstance.m_iRequests);
    }

    [Fact]
    public void AdRemain_ShowsAndFollowsTheCountdown()
    {
        Reload(DateTime.Now);
        Send("Pop_AdRemain");
        CheckText("Pop_AdRemain/Panel_Remain/Txt_Title", "下一个礼物 ", 30);
        CheckText("Pop_AdRemain/Btn_OK/Txt_OK", "好", 32);
        Text comeBack = UiText("Pop_AdRemain/Panel_Remain/Txt_ComeBack"), remainTime = UiText(AdButton + "Txt_RemainTime");
        Assert.Matches(Countdown, comeBack.text);
        Assert.Equal(remainTime.text, comeBack.text);
        // Both texts are blanked. After 1.1 s they are refilled with the same countdown, so both
        // follow the timer.
        comeBack.text = remainTime.text = "";
        Host.Run(1.1f);
        Assert.Matches(Countdown, comeBack.text);
        Assert.Equal(remainTime.text, comeBack.text);
    }

    [Fact]
    public void Tips_HideOnAnyPopupAndOnClose()
    {
        GameObject tips = UiObject("Pop_Tips");
        Host.Step();
        Assert.True(tips.activeSelf);
        Scene.startManager.Close_Tips();
        Assert.False(tips.activeSelf);
        tips.SetActive(true);
        // Opening any popup hides the tips within one frame.
        Send("Failed_WatchingAd");
        Host.Step();
        Assert.False(tips.activeSelf);
    }

    [Fact]
    public void Awake_AdBuildShowsTheBannerOnly()
    {
        // The banner is the only native call at startup, and the buttons panel has three children.
        Assert.Equal(new[] { "edu.Ka.showKds(banner, 4)" }, Host.NativeCalls);
        Assert.Equal(3, UiObject(StartPage + "/Panel_Buttons").transform.childCount);
    }

    [Fact]
    public void Home_ReopensThePageReadyForAnotherStart()
    {
        StartRun();
        UiObject("Page_InGame/Panel_GameOver").SetActive(true);
        Scene.Click("Page_InGame/Panel_GameOver/Btn_Home");
        RectTransform buttons = (RectTransform)UiObject(StartPage + "/Panel_Buttons").transform;
        Transform freeGem = UiObject(AdButton + "Panel_FreeGem").transform;
        // After returning home the page slides in again from -48 with the tips shown. The free-gem
        // label bobs above its start position, and start works again.
        float startY = freeGem.localPosition.y;
        Assert.Equal(-48f, buttons.anchoredPosition.y);
        Assert.True(UiObject("Pop_Tips").activeSelf);
        Host.Run(0.3f);
        Assert.Equal(0f, buttons.anchoredPosition.y);
        Assert.True(freeGem.localPosition.y > startY);
        Scene.Click(StartPage + "/Panel_Buttons/Btn_Start");
        Host.Run(0.3f);
        Assert.Equal(GameManager.GAME_STATE.START, GameManager.m_iGameState);
    }
}

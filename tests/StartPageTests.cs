using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartPageTests : SceneFixture
{
    const string P = "Page_Start", G = P + "/Panel_Buttons/Btn_Ad/", Cd = @"^-\d\d:\d\d:\d\d$";
    int L;

    static Text T(string p) => Ui(p).GetComponent<Text>();

    static void Send(string m, object v = null) => Ui(P).SendMessage(m, v);

    static GameManager.SavedGame Saved() => JsonUtility.FromJson<GameManager.SavedGame>(PlayerPrefs.GetString("SavedGame"));

    void Lang(int l)
    {
        L = l;
        PlayerPrefs.SetInt("Language", l);
    }

    void Is(string p, string s, int z)
    {
        Text t = T(p);
        Assert.Equal(s, t.text);
        Assert.Equal(z, t.fontSize);
        Assert.Same(GameManager.myFonts[L], t.font);
    }

    void Ask(Action open, string p, string title, GameManager.POPUP_IDX i)
    {
        open();
        int z = L == 0 ? 32 : 26;
        Assert.True(Ui(p).activeSelf);
        Is(p + "/Panel_Ask/Txt_Title", title, L == 0 ? 30 : 25);
        Is(p + "/Btn_Yes/Txt_Yes", L == 0 ? "是" : "예", z);
        Is(p + "/Btn_No/Txt_No", L == 0 ? "否" : "아니요", z);
        Assert.Equal(i, GameManager.m_iPopupIndex);
        Assert.Equal("Sound: Ding", Host.Log[^1]);
    }

    static void Reload(DateTime t)
    {
        Host.Clear();
        PlayerPrefs.SetString("SavedGame", JsonUtility.ToJson(new GameManager.SavedGame { isRewarded = true, RewardedTime = t.ToString() }));
        Scene.Load();
        Host.Play();
        Host.Step();
    }

    [Fact]
    public void Open_SlidesThePanelsInAndShowsTheTips()
    {
        RectTransform buttons = Ui("Page_Start/Panel_Buttons").transform as RectTransform;
        Assert.Equal(-48f, buttons.anchoredPosition.y, 3);
        Assert.True(Ui("Pop_Tips").activeSelf);
        Host.Run(0.3f);
        Assert.Equal(Vector2.zero, buttons.anchoredPosition);
        Assert.Equal(Vector2.zero, (Vector2)Ui("Page_Start/Panel_Currency").transform.localPosition);
        Assert.Equal(Vector2.zero, (Vector2)Ui("Page_Start/Panel_Dino").transform.localPosition);
    }

    [Fact]
    public void AdButton_ShowsTheBobbingLabelOrTheCountdown()
    {
        const string F = G + "Panel_FreeGem";
        Is(F + "/Txt_FreeGem", "免费钻石 !!!", 24);
        Host.Run(0.2f);
        Assert.True(Ui(F).transform.localPosition.y > 2f);
        Lang(1);
        Ui(P).SetActive(false);
        Ui(P).SetActive(true);
        Is(F + "/Txt_FreeGem", "무료보석!!!", 20);
        Reload(DateTime.Now);
        Text r = T(G + "Txt_RemainTime");
        Assert.False(Ui(F).activeSelf);
        Assert.True(r.enabled);
        Assert.Matches(Cd, r.text);
        TimeSpan d = DateTime.Today.AddDays(1) - DateTime.Now - TimeSpan.Parse(r.text.Substring(1));
        Assert.InRange(d.TotalSeconds, -1, 2);
        Reload(DateTime.Now.AddDays(-1));
        Assert.False(GameManager.savedGame.isRewarded);
        Assert.True(Ui(F).activeSelf);
        Assert.False(T(G + "Txt_RemainTime").enabled);
    }

    [Fact]
    public void Start_SlidesOutStartsTheGameAndHidesThePage()
    {
        const string B = P + "/Panel_Buttons/Btn_Start";
        Scene.Click(B);
        Host.Run(0.5f);
        Scene.startManager.Open_NoGold();
        Scene.Click(B);
        Host.Run(0.5f);
        Assert.True(Ui(P).activeSelf);
        Scene.Click("Pop_NoGold/Btn_No");
        Ui("Pop_Tips").SetActive(true);
        Scene.Click(B);
        Scene.Click(B);
        Assert.Equal(-12f, ((RectTransform)Ui(P + "/Panel_Buttons").transform).anchoredPosition.y);
        Assert.False(Ui("Pop_Tips").activeSelf);
        Assert.False(Ui(P + "/Panel_ItemShop").activeSelf);
        Assert.Equal(GameManager.GAME_STATE.READY, GameManager.m_iGameState);
        Host.Run(0.3f);
        Assert.Equal(GameManager.GAME_STATE.START, GameManager.m_iGameState);
        Assert.False(Ui(P).activeSelf);
    }

    [Fact]
    public void Quit_ExitsOnlyWithNoPopupOpen()
    {
        const string Q = P + "/Panel_Buttons/Btn_Quit", X = "edu.Ka.exit()";
        Scene.startManager.Open_NoJewel();
        Scene.Click(Q);
        Assert.DoesNotContain(X, Host.NativeCalls);
        Scene.Click("Pop_NoJewel/Btn_Yes");
        Scene.Click(Q);
        Assert.Contains(X, Host.NativeCalls);
    }

    [Fact]
    public void NoGold_ShowsItsOwnPopupTranslated()
    {
        Lang(1);
        Ask(Scene.startManager.Open_NoGold, "Pop_NoGold", "골드가 부족합니다.\n골드를 구매하시겠습니까?", GameManager.POPUP_IDX.NOGOLD);
        Assert.Equal("", Text("Pop_NoJewel/Panel_Ask/Txt_Title"));
    }

    [Fact]
    public void NoJewel_ShowsItsPopupAndHidesTheOneBefore()
    {
        Scene.startManager.Open_NoGold();
        Ask(Scene.startManager.Open_NoJewel, "Pop_NoJewel", "没有足够的宝石!\n你想获得一些么?", GameManager.POPUP_IDX.NOJEWEL);
        Assert.False(Ui("Pop_NoGold").activeSelf);
    }

    [Fact]
    public void VideoAd_GrantsTenJewelsOrToastsOnFailure()
    {
        Scene.Click(G.TrimEnd('/'));
        Assert.Equal("edu.Ka.showKds(video, 2, Page_Start,VideoCallBack,adID)", Host.NativeCalls[^1]);
        Send("VideoCallBack", "adID");
        Assert.Equal(10, Saved().Jewel);
        Assert.Equal("10", Text(P + "/Panel_Currency/Txt_Jewel"));
        Assert.Equal("你已经赚了 ", Text("Pop_AdReward/Panel_Reward/Txt_Title"));
        Scene.Click("Pop_AdReward/Btn_OK");
        Send("VideoCallBack", "x_adfail");
        Assert.Equal("edu.Ka.toast(暂未开启广告)", Host.NativeCalls[^1]);
        Assert.Equal(10, GameManager.savedGame.Jewel);
        Assert.False(Ui("Pop_AdReward").activeSelf);
    }

    [Fact]
    public void Rewarded_LocksRollsThenGrantsOneToTenJewels()
    {
        Lang(1);
        Send("Get_Rewarded");
        Assert.True(Saved().isRewarded);
        Assert.InRange((DateTime.Now - DateTime.Parse(Saved().RewardedTime)).TotalSeconds, 0, 2);
        Is("Pop_AdReward/Panel_Reward/Txt_Title", "금일의 보상", 29);
        Is("Pop_AdReward/Panel_Reward/Txt_ComeBack", "내일 또 도전하세요.", 29);
        Is("Pop_AdReward/Btn_OK/Txt_OK", "확인", 26);
        Assert.Matches(Cd, Text(G + "Txt_RemainTime"));
        Assert.False(Ui(G + "Panel_FreeGem").activeSelf);
        Host.Run(2f);
        Scene.Click("Pop_AdReward/Btn_OK");
        Assert.True(Ui("Pop_AdReward").activeSelf);
        Assert.Equal(0, Saved().Jewel);
        Host.Run(0.5f);
        Assert.Equal(9, Host.Log.FindAll(s => s == "Sound: Ding").Count);
        int j = GameManager.savedGame.Jewel;
        Assert.InRange(j, 1, 10);
        Assert.Equal(j, Saved().Jewel);
        Assert.Equal("+" + j, Text("Pop_AdReward/Panel_Reward/Txt_Amount"));
        Assert.Equal("" + j, Text(P + "/Panel_Currency/Txt_Jewel"));
        Scene.Click("Pop_AdReward/Btn_OK");
        Assert.False(Ui("Pop_AdReward").activeSelf);
    }

    [Fact]
    public void AdFailure_ShowsThePopupAndAsksForAVideo()
    {
        Lang(1);
        int n = AdManager.adInstance.m_iRequests;
        Send("Failed_WatchingAd");
        Assert.True(Ui("Pop_FailedReward").activeSelf);
        Is("Pop_FailedReward/Panel_Failed/Txt_Failed", "광고를 불러오지 못했습니다.\n다음에 다시 시도해주세요.", 24);
        Is("Pop_FailedReward/Btn_OK/Txt_OK", "확인", 26);
        Assert.Equal(GameManager.POPUP_IDX.FAILEDREWARD, GameManager.m_iPopupIndex);
        Assert.Equal(n + 1, AdManager.adInstance.m_iRequests);
    }

    [Fact]
    public void AdRemain_ShowsAndFollowsTheCountdown()
    {
        Reload(DateTime.Now);
        Send("Pop_AdRemain");
        Is("Pop_AdRemain/Panel_Remain/Txt_Title", "下一个礼物 ", 30);
        Is("Pop_AdRemain/Btn_OK/Txt_OK", "好", 32);
        Text c = T("Pop_AdRemain/Panel_Remain/Txt_ComeBack"), r = T(G + "Txt_RemainTime");
        Assert.Matches(Cd, c.text);
        Assert.Equal(r.text, c.text);
        c.text = r.text = "";
        Host.Run(1.1f);
        Assert.Matches(Cd, c.text);
        Assert.Equal(r.text, c.text);
    }

    [Fact]
    public void Tips_HideOnAnyPopupAndOnClose()
    {
        GameObject t = Ui("Pop_Tips");
        Host.Step();
        Assert.True(t.activeSelf);
        Scene.startManager.Close_Tips();
        Assert.False(t.activeSelf);
        t.SetActive(true);
        Send("Failed_WatchingAd");
        Host.Step();
        Assert.False(t.activeSelf);
    }

    [Fact]
    public void Awake_AdBuildShowsTheBannerOnly()
    {
        Assert.Equal(new[] { "edu.Ka.showKds(banner, 4)" }, Host.NativeCalls);
        Assert.Equal(3, Ui(P + "/Panel_Buttons").transform.childCount);
    }

    [Fact]
    public void Home_ReopensThePageReadyForAnotherStart()
    {
        StartRun();
        Ui("Page_InGame/Panel_GameOver").SetActive(true);
        Scene.Click("Page_InGame/Panel_GameOver/Btn_Home");
        RectTransform b = (RectTransform)Ui(P + "/Panel_Buttons").transform;
        Transform f = Ui(G + "Panel_FreeGem").transform;
        float y = f.localPosition.y;
        Assert.Equal(-48f, b.anchoredPosition.y);
        Assert.True(Ui("Pop_Tips").activeSelf);
        Host.Run(0.3f);
        Assert.Equal(0f, b.anchoredPosition.y);
        Assert.True(f.localPosition.y > y);
        Scene.Click(P + "/Panel_Buttons/Btn_Start");
        Host.Run(0.3f);
        Assert.Equal(GameManager.GAME_STATE.START, GameManager.m_iGameState);
    }
}

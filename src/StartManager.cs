/*
 * Drives the start page: on enable it slides its button, currency and dino panels in, and before
 * play it slides them out and hands control to the player through a stored delegate. It also runs
 * a once-a-day rewarded ad. After a reward the save records the time, the ad button shows a
 * countdown to midnight, and the button unlocks on a later calendar day. A short roll animation
 * picks the jewel amount and banks it. Its popups are filled with text picked by the Language
 * preference and registered with GameManager's popup index, which Update and the button handlers
 * check before they act.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using MEC;
using Random = UnityEngine.Random;


public class StartManager : MonoBehaviour
{
    private GameObject pop_NoGold;
    private GameObject pop_NoJewel;
    private GameObject pop_AdReward;
    private GameObject pop_Tips;
    private GameObject pop_FailedReward;
    private GameObject pop_AdRemain;
    private Text txt_RemainTime;
    private Text txt_RewardAmount;
    private Text txt_ComeBack;
    private Button btn_Ad;
    private RectTransform rect_FreeGem;
    private RectTransform rect_Buttons;
    private RectTransform rect_Currency;
    private RectTransform rect_Dino;
    /// <summary>
    /// Resting local position of the free-gem badge, captured once in Awake; Enable_AdButton snaps
    /// the badge back to it and Check_FreeGem bobs the badge around it.
    /// </summary>
    private Vector2 m_vFreeGem;

    /// <summary>
    /// isOpening and isClosing are true while the slide-in or slide-out coroutine runs;
    /// Start_ClosePageStart refuses to start while either is set, so the two slides never overlap.
    /// </summary>
    private bool isOpening;
    private bool isClosing;
    /// <summary>
    /// True from Get_Rewarded until Do_Rewarding banks the rolled amount;
    /// Button_CloseRewardingPopup will not close the reward popup while it is set.
    /// </summary>
    private bool isRewarding;
    /// <summary>
    /// Direction of the badge bob: true moves it up, false moves it down.
    /// </summary>
    private bool isFreeGemUp;

    /// <summary>
    /// Time of the last reward, loaded from the save in Awake and replaced by Get_Rewarded;
    /// Check_AdButton compares its calendar date with the current one.
    /// </summary>
    private System.DateTime rewardedTime;
    private System.DateTime currentTime;
    private int myHour;
    private int myMin;
    private int mySec;
    /// <summary>
    /// Ticks taken by Do_Rewarding so far; the tenth tick picks the real amount.
    /// </summary>
    private int m_iRewardingCount;

    /// <summary>
    /// Bound in Awake to methods on the player, the game manager and the item shop, so this class
    /// can call them without keeping those components.
    /// </summary>
    private dlg_SetStart set_Start;
    private dlg_PopAskQuit open_AskQuitPopup;
    private dlg_StartCloseItemShop start_CloseItemShop;

    public GameObject moreGameBtn;
    public GameObject TextAdd;

    void Awake()
    {
        // Each popup is looked up while still active, because GameObject.Find only returns active
        // objects, and it is hidden only after any child text it needs has been cached.
        pop_NoGold = GameObject.Find("Pop_NoGold");
        pop_NoGold.SetActive(false);
        pop_NoJewel = GameObject.Find("Pop_NoJewel");
        pop_NoJewel.SetActive(false);
        pop_AdReward = GameObject.Find("Pop_AdReward");
        txt_RewardAmount = pop_AdReward.transform.Find("Panel_Reward/Txt_Amount").GetComponent<Text>();
        pop_AdReward.SetActive(false);
        pop_Tips = GameObject.Find("Pop_Tips");
        pop_Tips.SetActive(false);
        pop_FailedReward = GameObject.Find("Pop_FailedReward");
        pop_FailedReward.SetActive(false);
        pop_AdRemain = GameObject.Find("Pop_AdRemain");
        txt_ComeBack = pop_AdRemain.transform.Find("Panel_Remain/Txt_ComeBack").GetComponent<Text>();
        pop_AdRemain.SetActive(false);

        btn_Ad = transform.Find("Panel_Buttons/Btn_Ad").GetComponent<Button>();
        rect_FreeGem = transform.Find("Panel_Buttons/Btn_Ad/Panel_FreeGem").GetComponent<RectTransform>();
        // Read after the lookup so the bob in Check_FreeGem always starts from the badge's layout
        // position.
        m_vFreeGem = rect_FreeGem.localPosition;

        txt_RemainTime = btn_Ad.transform.Find("Txt_RemainTime").GetComponent<Text>();

        set_Start = GameObject.Find("Player").GetComponent<PlayerManager>().Set_Start;
        open_AskQuitPopup = GameObject.Find("GameManager").GetComponent<GameManager>().Open_AskQuitPopup;
        start_CloseItemShop = transform.Find("Panel_ItemShop").GetComponent<UIItemShopCtrl>().Start_CloseItemShop;

        rect_Buttons = transform.Find("Panel_Buttons").GetComponent<RectTransform>();
        rect_Currency = transform.Find("Panel_Currency").GetComponent<RectTransform>();
        rect_Dino = transform.Find("Panel_Dino").GetComponent<RectTransform>();

        // RewardedTime is written by Get_Rewarded in the round-trip ISO 8601 form, which this
        // parse reads in every culture, so a change of device locale cannot make it fail.
        rewardedTime = System.Convert.ToDateTime(GameManager.savedGame.RewardedTime);
        
        PlayerPrefs.SetString("GAMETYPE","AD");
      
        PlayerPrefs.SetString("PHONE","MEIZU");
       
        if(TextAdd == null&&PlayerPrefs.GetString("PHONE")!="XIAOMI"&&PlayerPrefs.GetString("PHONE")!="MEIZU")
        {
            TextAdd = GameObject.Instantiate(new GameObject("TextAdd", typeof(Text)), GameObject.Find("UI Canvas").transform.Find("Page_Start/Panel_Buttons"));
            (TextAdd.transform as RectTransform).anchoredPosition = new Vector2(0, 50);
            (TextAdd.transform as RectTransform).sizeDelta = new Vector2(350, 50);
            TextAdd.GetComponent<Text>().text = "客服邮箱：support@mail.example";
             TextAdd.GetComponent< Text>().color= Color.white;
            TextAdd.GetComponent<Text>().fontSize = 20;
            TextAdd.GetComponent<Text>().font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        }

        if (PlayerPrefs.GetString("PHONE")=="OPPO")
        {
            if (moreGameBtn == null)
            {
                moreGameBtn = new GameObject("moreGameBtn", typeof(Button), typeof(Image));
                moreGameBtn.transform.parent = GameObject.Find("UI Canvas").transform.Find("Page_Start/Panel_Buttons");
                GameObject textchild = new GameObject("text1", typeof(Text));
                moreGameBtn.GetComponent<Image>().color = new Color((159 / 255f), (159 / 255f), (160 / 255f));
                textchild.transform.parent = moreGameBtn.transform;
                textchild.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0);
                textchild.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);
                textchild.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
                textchild.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
                textchild.GetComponent<Text>().text = "更多精彩";
                textchild.GetComponent<Text>().color = Color.black;
                textchild.GetComponent<Text>().fontSize = 20;
                textchild.GetComponent<Text>().font = Resources.GetBuiltinResource<Font>("Arial.ttf");
                textchild.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
                (moreGameBtn.transform as RectTransform).anchoredPosition = new Vector2(-350, 0);
                (moreGameBtn.transform as RectTransform).sizeDelta = new Vector2(120, 30);
                // Each click opens a Java class handle, asks the native side to open its game list
                // and releases the handle.
                moreGameBtn.GetComponent<Button>().onClick.AddListener(delegate()
                {
                    using (AndroidJavaClass jc = new AndroidJavaClass("com.ralvelio.MotoHillBikeRacing.AddMoreGame"))
                    {
                        jc.CallStatic("JumpLeisureSubject");
                    }
                    Debug.Log("====>更多精彩");
                });
                Debug.Log("====>创建更多精彩完成");
            }
        }

        if (PlayerPrefs.GetString("GAMETYPE") == "AD")
        {
            new AndroidJavaClass("edu.Ka").CallStatic("showKds", "banner",4);
        }

        if (PlayerPrefs.GetString("PHONE")=="VIVO")
        {
            new AndroidJavaClass("edu.Ka").CallStatic("showKds", "icon",11);
            new AndroidJavaClass("edu.vivo.Comm").CallStatic("showIcon", 1, 1400, 200);
        }
    }

    void OnEnable()
    {
        // Both flags are reset first, so a page that was disabled in the middle of a slide does
        // not come back with a stale guard.
        isOpening = false;
        isClosing = false;
        // In the OPENING state the page is left where it is and neither the slide nor the ad check
        // starts, so isOpening stays false.
        if (!GameManager.m_iGameState.Equals(GameManager.GAME_STATE.OPENING))
        {
            isOpening = true;
            
            // The page snaps to the closed layout first, so Open_PageStart always starts from the
            // same offsets: buttons at -60, currency at 60 and dino at -280.
            Complete_CloseUI();

            currentTime = System.DateTime.Now;
            if (GameManager.savedGame.isRewarded)
            {
                Debug.Log("start checking ad button.");
                txt_RemainTime.enabled = true;
                rect_FreeGem.gameObject.SetActive(false);
                // Its first step runs at once and may unlock the button, so it starts last.
                Timing.RunCoroutine(Check_AdButton());
            }
            else
            {
                Debug.Log("ad button will be enabled.");
                Enable_AdButton();
                txt_RemainTime.enabled = false;
            }
            Timing.RunCoroutine(Open_PageStart());

            pop_Tips.SetActive(true);
        }
        // A Do_Rewarding loop left over from an earlier visit ends at its next tick, once it sees
        // isRewarding false.
        isRewarding = false;
        m_iRewardingCount = 0;
    }

    void Update()
    {
        // Checked every frame: the tips hide as soon as any popup is registered with GameManager.
        if (pop_Tips.activeSelf && !GameManager.m_iPopupIndex.Equals(GameManager.POPUP_IDX.NONE))
        {
            pop_Tips.GetComponent<UITips>().Pop_Disappear();
        }
    }

    /// <summary>
    /// Unlocks the daily ad. It hides the countdown, shows the free-gem badge at its resting
    /// position, labels the badge by language and starts the bob.
    /// </summary>
    public void Enable_AdButton()
    {
        btn_Ad.interactable = true;
        txt_RemainTime.enabled=false;
        rect_FreeGem.gameObject.SetActive(true);
        rect_FreeGem.localPosition = m_vFreeGem;
        isFreeGemUp = true;
        int lang = PlayerPrefs.GetInt("Language");
        Text txt_FreeGem = rect_FreeGem.Find("Txt_FreeGem").GetComponent<Text>();
        txt_FreeGem.font = GameManager.myFonts[lang];
        // Language 0 gives size 24 and language 1 gives 20.
        txt_FreeGem.fontSize = (24 - lang * 4);
        if (lang.Equals(1))
        {
            txt_FreeGem.text = "무료보석!!!";
        }
        
        else
        {     
            txt_FreeGem.text = "免费钻石 !!!";     
        }
        // Clearing the flag also ends any Check_AdButton loop, which runs only while it is set; it
        // reaches disk only with a later SaveGame call.
        GameManager.savedGame.isRewarded =false;
        // The bob runs only while the badge is active and the game is in READY.
        Timing.RunCoroutine(Check_FreeGem());
        Debug.Log("Enabled Ad button."+txt_RemainTime.enabled.ToString());
    }

    public void Pop_AskQuit()
    {
        // The native exit call is made only when no popup is open.
        if (GameManager.m_iPopupIndex.Equals(GameManager.POPUP_IDX.NONE))
        {
            new AndroidJavaClass("edu.Ka").CallStatic("exit");
        }
    }

    public void Start_ClosePageStart()
    {
        // Closing needs no open popup and no slide already running; otherwise the tap is ignored.
        if (GameManager.m_iPopupIndex.Equals(GameManager.POPUP_IDX.NONE) &&
            !isClosing && !isOpening)
        {
            Close_Tips();
            isClosing = true;
            Timing.RunCoroutine(Close_PageStart());
            start_CloseItemShop();
        }
    }

    public void Open_NoGold()
    {
        pop_NoGold.SetActive(true);
        int lang = PlayerPrefs.GetInt("Language");
        // Rows hold the title, yes and no texts, and the column is the Language value, so Language
        // must be 0 or 1; any other value indexes past the two columns and throws.
        string[,] txt_langs = new string[3, 2]
        {
            {"没有足够的金币!\n你想获得一些么?", "골드가 부족합니다.\n골드를 구매하시겠습니까?"},
            {"是", "예"},
            {"否", "아니요"}
        };
        Text txt_NoGold_Title = pop_NoGold.transform.Find("Panel_Ask/Txt_Title").GetComponent<Text>();
        txt_NoGold_Title.font = GameManager.myFonts[lang];
        // Sizes shrink for language 1: the title goes from 30 to 25, the buttons from 32 to 26.
        txt_NoGold_Title.fontSize = (30 - lang * 5);
        txt_NoGold_Title.text = txt_langs[0, lang];

        Text txt_NoGold_Yes = pop_NoGold.transform.Find("Btn_Yes/Txt_Yes").GetComponent<Text>();
        txt_NoGold_Yes.font = GameManager.myFonts[lang];
        txt_NoGold_Yes.fontSize = (32 - lang * 6);
        txt_NoGold_Yes.text = txt_langs[1, lang];

        Text txt_NoGold_No = pop_NoGold.transform.Find("Btn_No/Txt_No").GetComponent<Text>();
        txt_NoGold_No.font = GameManager.myFonts[lang];
        txt_NoGold_No.fontSize = (32 - lang * 6);
        txt_NoGold_No.text = txt_langs[2, lang];

        // While this index is set, Update hides the tips, and Start_ClosePageStart and Pop_AskQuit
        // do nothing.
        GameManager.Set_Popup(GameManager.POPUP_IDX.NOGOLD);

        UISoundManager.play_UISound(UISoundManager.UISOUND_IDX.DING);
    }

    /// <summary>
    /// Same layout and sizing as Open_NoGold, with its own title text and popup index.
    /// </summary>
    public void Open_NoJewel()
    {
        pop_NoJewel.SetActive(true);
        int lang = PlayerPrefs.GetInt("Language");
        string[,] txt_langs = new string[3, 2]
        {
            {"没有足够的宝石!\n你想获得一些么?", "보석이 부족합니다.\n보석을 구매하시겠습니까?"},
            {"是", "예"},
            {"否", "아니요"}
        };

        Text txt_NoJewel_Title = pop_NoJewel.transform.Find("Panel_Ask/Txt_Title").GetComponent<Text>();
        txt_NoJewel_Title.font = GameManager.myFonts[lang];
        txt_NoJewel_Title.fontSize = (30 - lang * 5);
        txt_NoJewel_Title.text = txt_langs[0, lang];

        Text txt_NoJewel_Yes = pop_NoJewel.transform.Find("Btn_Yes/Txt_Yes").GetComponent<Text>();
        txt_NoJewel_Yes.font = GameManager.myFonts[lang];
        txt_NoJewel_Yes.fontSize = (32 - lang * 6);
        txt_NoJewel_Yes.text = txt_langs[1, lang];

        Text txt_NoJewel_No = pop_NoJewel.transform.Find("Btn_No/Txt_No").GetComponent<Text>();
        txt_NoJewel_No.font = GameManager.myFonts[lang];
        txt_NoJewel_No.fontSize = (32 - lang * 6);
        txt_NoJewel_No.text = txt_langs[2, lang];

        GameManager.Set_Popup(GameManager.POPUP_IDX.NOJEWEL);

        UISoundManager.play_UISound(UISoundManager.UISOUND_IDX.DING);
    }

    /// <summary>
    /// Every 0.05 s it moves the buttons up 12, the currency down 12 and the dino right 56. From
    /// the closed offsets, five ticks take the buttons from -60 to 0, the currency from 60 to 0 and
    /// the dino from -280 to 0, and then Complete_OpenUI snaps all three exactly to 0.
    /// </summary>
    private
        IEnumerator<float> Open_PageStart()
    {
        while (isOpening)
        {
            float dy = rect_Buttons.anchoredPosition.y;
            rect_Buttons.anchoredPosition = Vector2.Lerp(
                rect_Buttons.anchoredPosition, new Vector2(0f, dy + 12f), 1f);

            dy = rect_Currency.anchoredPosition.y;
            rect_Currency.anchoredPosition = Vector2.Lerp(
            rect_Currency.anchoredPosition, new Vector2(0f, dy - 12f), 1f);

            dy = rect_Dino.anchoredPosition.x;
            rect_Dino.anchoredPosition = Vector2.Lerp(
                rect_Dino.anchoredPosition, new Vector2(dy + 56, 0f), 1f);
            // The check uses only the buttons; the other panels finish in the same tick because
            // their steps divide their offsets into the same five steps.
            if (rect_Buttons.anchoredPosition.y >= 0f)
            {
                isOpening = false;
                Complete_OpenUI();
                break;
            }
            yield return Timing.WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// This is the reverse of Open_PageStart: five ticks of 0.05 s take the buttons from 0 down to
    /// -60 while the currency and dino move back out.
    /// </summary>
    private
        IEnumerator<float> Close_PageStart()
    {
        while (isClosing)
        {
            float dy = rect_Buttons.anchoredPosition.y;
            rect_Buttons.anchoredPosition = Vector2.Lerp(
                rect_Buttons.anchoredPosition, new Vector2(0f, dy - 12f), 1f);
            dy = rect_Currency.anchoredPosition.y;
            rect_Currency.anchoredPosition = Vector2.Lerp(
                rect_Currency.anchoredPosition, new Vector2(0f, dy + 12f), 1f);
            dy = rect_Dino.anchoredPosition.x;
            rect_Dino.anchoredPosition = Vector2.Lerp(
                rect_Dino.anchoredPosition, new Vector2(dy - 56, 0f), 1f);
            if (rect_Buttons.anchoredPosition.y <= -60f)
            {
                // The panels snap to the closed offsets, the player is told to start, and the page
                // then hides itself; OnEnable resets both flags the next time the page is shown.
                Complete_CloseUI();
                set_Start();
                isClosing = false;
                gameObject.SetActive(false);
                break;
            }
            yield return Timing.WaitForSeconds(0.05f);
        }
    }

    public void Close_Tips()
    {
        if (pop_Tips.activeSelf)
        {
            pop_Tips.GetComponent<UITips>().Pop_Disappear();
        }
    }

    /// <summary>
    /// Final open layout: all three panels at their anchors.
    /// </summary>
    private void Complete_OpenUI()
    {
        rect_Buttons.anchoredPosition = new Vector2(0f, 0f);
        rect_Currency.anchoredPosition = new Vector2(0f, 0f);
        rect_Dino.anchoredPosition = new Vector2(0f, 0f);
    }

    /// <summary>
    /// Off-screen offsets that both slides start or stop at; changing them changes how many ticks
    /// the slides take.
    /// </summary>
    private void Complete_CloseUI()
    {
        rect_Buttons.anchoredPosition = new Vector2(0f, -60f);
        rect_Currency.anchoredPosition = new Vector2(0f, 60f);
        rect_Dino.anchoredPosition = new Vector2(-280f, 0f);
    }

    /// <summary>
    /// Records the reward in the save right away, so the next day's unlock survives a restart. It
    /// then swaps the badge for the countdown, replaces any failure popup with the reward popup and
    /// starts the roll.
    /// </summary>
    public void Get_Rewarded()
    {
        currentTime = System.DateTime.Now;
        GameManager.savedGame.isRewarded = true;
        GameManager.savedGame.RewardedTime = currentTime.ToString("o");
        // The field takes the same value that was just saved, so Check_AdButton needs no reload.
        rewardedTime = currentTime;
        GameManager.SaveGame();

        isRewarding = true;
        // The roll counter restarts, so every reward gets its nine animation ticks before the real
        // amount is picked.
        m_iRewardingCount = 0;
        
        txt_RemainTime.enabled=true;
        rect_FreeGem.gameObject.SetActive(false);

        if (pop_FailedReward.activeSelf)
        {
            pop_FailedReward.SetActive(false);
        }
        pop_AdReward.SetActive(true);
        int lang = PlayerPrefs.GetInt("Language");
        // Rows hold the title, the come-back line and the OK label; the column is the Language
        // value (0 or 1).
        string[,] txt_langs = new string[3, 2]
        {
            {"你已经赚了 ", "금일의 보상"},
            {"明天再来。 ", "내일 또 도전하세요."},
            {"OK", "확인"}
        };
        Text txt_Reward=pop_AdReward.transform.Find("Panel_Reward/Txt_Title").GetComponent<Text>();
        txt_Reward.font = GameManager.myFonts[lang];
        txt_Reward.fontSize = (36 - lang * 7);
        txt_Reward.text = txt_langs[0, lang];
        
        txt_Reward = pop_AdReward.transform.Find("Panel_Reward/Txt_ComeBack").GetComponent<Text>();
        txt_Reward.font = GameManager.myFonts[lang];
        txt_Reward.fontSize = (36 - lang * 7);
        txt_Reward.text = txt_langs[1, lang];
        
        txt_Reward = pop_AdReward.transform.Find("Btn_OK/Txt_OK").GetComponent<Text>();
        txt_Reward.font = GameManager.myFonts[lang];
        txt_Reward.fontSize = (32 - lang * 6);
        txt_Reward.text = txt_langs[2, lang];

        GameManager.Set_Popup(GameManager.POPUP_IDX.ADREWARD);
        // Both coroutines start together: Do_Rewarding rolls the amount while Check_AdButton, now
        // that isRewarded is true, starts counting down to midnight.
        Timing.RunCoroutine(Do_Rewarding());
        Timing.RunCoroutine(Check_AdButton());

    }

    public void Button_Ad()
    {
        Debug.Log("====>视频广告");
        if (PlayerPrefs.GetString("GAMETYPE") == "ONLINE")
        {
            new AndroidJavaClass("edu.Ka").CallStatic("toast", "暂未开启广告");
            return;
        }



        if (PlayerPrefs.GetString("GAMETYPE") == "AD")
        {
            // The last argument packs this object's name, the method name VideoCallBack and an id,
            // so the native side can send its result back to VideoCallBack.
            new AndroidJavaClass("edu.Ka").CallStatic("showKds",
          "video", 2, this.name + ",VideoCallBack,adID");
        }

    }
   

    /// <summary>
    /// Shows the ad-failure popup in the current language, asks AdManager for another rewarded
    /// video and registers the popup index.
    /// </summary>
    public void Failed_WatchingAd()
    {
        pop_FailedReward.SetActive(true);
        int lang = PlayerPrefs.GetInt("Language");
        Text txt_FailAd=pop_FailedReward.transform.Find("Panel_Failed/Txt_Failed").GetComponent<Text>();
        txt_FailAd.font = GameManager.myFonts[lang];
        txt_FailAd.fontSize = (30 - lang * 6);
        if (lang.Equals(0))
        {
            txt_FailAd.text = "加载广告失败 .\n请重试.";
        }
        else
        {
            txt_FailAd.text = "광고를 불러오지 못했습니다.\n다음에 다시 시도해주세요.";
        }

        txt_FailAd=pop_FailedReward.transform.Find("Btn_OK/Txt_OK").GetComponent<Text>();
        txt_FailAd.font = GameManager.myFonts[lang];
        txt_FailAd.fontSize = (32 - lang * 6);
        if (lang.Equals(0))
        {
            txt_FailAd.text = "OK";
        }
        else
        {
            txt_FailAd.text = "확인";
        }

        AdManager.adInstance.RequestRewardBasedVideo();

        GameManager.Set_Popup(GameManager.POPUP_IDX.FAILEDREWARD);
    }

    /// <summary>
    /// Shows the time left until the ad unlocks, using the same countdown text as the ad button.
    /// </summary>
    void Pop_AdRemain()
    {
        pop_AdRemain.SetActive(true);
        int lang = PlayerPrefs.GetInt("Language");
        Text txt_AdRemain=pop_AdRemain.transform.Find("Panel_Remain/Txt_Title").GetComponent<Text>();
        txt_AdRemain.font = GameManager.myFonts[lang];
        txt_AdRemain.fontSize = (30 - lang * 6);
        if (lang.Equals(0))
        {
            txt_AdRemain.text = "下一个礼物 ";
        }
        else
        {
            txt_AdRemain.text = "다음 선물까지 남은 시간";
        }
        txt_AdRemain=pop_AdRemain.transform.Find("Panel_Remain/Txt_ComeBack").GetComponent<Text>();
        // The text is copied once here; Check_AdButton then refreshes this same text, cached as
        // txt_ComeBack, every second while the popup stays open.
        txt_AdRemain.text = txt_RemainTime.text;
        
        txt_AdRemain=pop_AdRemain.transform.Find("Btn_OK/Txt_OK").GetComponent<Text>();
        txt_AdRemain.font = GameManager.myFonts[lang];
        txt_AdRemain.fontSize = (32 - lang * 6);
        if (lang.Equals(0))
        {
            txt_AdRemain.text = "好";
        }
        else
        {
            txt_AdRemain.text = "확인";
        }

        GameManager.Set_Popup(GameManager.POPUP_IDX.ADREMAIN);
    }

    /// <summary>
    /// Moves the badge 1 unit every 0.05 s. Going up, it turns at base + 16, the first position
    /// above base + 15; going down, it turns at base - 2, the first position below base - 1. Each
    /// leg takes about 0.9 s, and the loop stops once the badge is hidden or the game leaves READY.
    /// </summary>
    IEnumerator<float> Check_FreeGem()
    {
        while (rect_FreeGem.gameObject.activeSelf && GameManager.m_iGameState.Equals(GameManager.GAME_STATE.READY))
        {
            if (isFreeGemUp)
            {
                rect_FreeGem.localPosition = Vector2.Lerp(
                    rect_FreeGem.localPosition, new Vector2(rect_FreeGem.localPosition.x, rect_FreeGem.localPosition.y + 1f), 1f);
                if (rect_FreeGem.localPosition.y > m_vFreeGem.y + 15f)
                {
                    isFreeGemUp = false;
                }
            }
            else
            {
                rect_FreeGem.localPosition = Vector2.Lerp(
                    rect_FreeGem.localPosition, new Vector2(rect_FreeGem.localPosition.x, rect_FreeGem.localPosition.y - 1f), 1f);
                if (rect_FreeGem.localPosition.y < m_vFreeGem.y - 1f)
                {
                    isFreeGemUp = true;
                }
            }
            yield return Timing.WaitForSeconds( 0.05f);
        }
    }

    /// <summary>
    /// Once a second, while a reward is recorded and the game is in READY, it either unlocks the ad
    /// button or refreshes the countdown text.
    /// </summary>
    IEnumerator<float> Check_AdButton()
    {
        while (GameManager.savedGame.isRewarded &&
               GameManager.m_iGameState.Equals(GameManager.GAME_STATE.READY))
        {
            currentTime = System.DateTime.Now;
            bool unlocked = false;

            // A later year, then month, then day unlocks the button. A reward at 23:00 on day 5
            // unlocks at 00:00 on day 6, and one on Jan 31 unlocks on Feb 1 through the month
            // test.
            if (currentTime.Year > rewardedTime.Year)
            {
                unlocked = true;
            }
            else if (currentTime.Month > rewardedTime.Month)
            {
                unlocked = true;
            }
            else if (currentTime.Day > rewardedTime.Day)
            {
                unlocked = true;
            }


            if (unlocked)
            {
                Enable_AdButton();
                break;
            }
            // The time left until midnight, padded to two digits: at 14:05:30 the text reads
            // -09:54:29.
            myHour = 23 - currentTime.Hour;
            myMin = 59 - currentTime.Minute;
            mySec = 59 - currentTime.Second;
            txt_RemainTime.text =
                "-" + (myHour > 9 ? myHour.ToString() : "0" + myHour) + ":" +
                (myMin > 9 ? myMin.ToString() : "0" + myMin) + ":" +
                (mySec > 9 ? mySec.ToString() : "0" + mySec)
                ;
            if (pop_AdRemain.activeSelf)
            {
                txt_ComeBack.text = txt_RemainTime.text;
            }
            yield return Timing.WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Taps are ignored until Do_Rewarding has picked and banked the amount.
    /// </summary>
    public void Button_CloseRewardingPopup()
    {
        if (isRewarding)
        {
            return;
        }
        pop_AdReward.GetComponent<ClosePopup>().Pop_Disappear();
    }

    /// <summary>
    /// Every 0.25 s it plays a ding and flashes a random +1 to +10. Random.Range with ints excludes
    /// the upper bound, so 11 is never shown. On the tenth tick, about 2.25 s in, it picks the real
    /// amount, banks it and stops.
    /// </summary>
    IEnumerator<float> Do_Rewarding()
    {
        while (isRewarding)
        {
            m_iRewardingCount++;
            if (m_iRewardingCount < 10)
            {
                UISoundManager.play_UISound(UISoundManager.UISOUND_IDX.DING);
                txt_RewardAmount.text = "+" + Random.Range(1, 11);
            }
            else
            {
                // The roll of 0 to 99 maps to weighted amounts: 0-3 gives 10 (4%), 4-7 gives 9
                // (4%), 8-13 gives 8 (6%), 14-21 gives 7 (8%), 22-30 gives 6 (9%), 31-40 gives 5
                // (10%), 41-52 gives 4 (12%), 53-66 gives 3 (14%), 67-81 gives 2 (15%) and 82-99
                // gives 1 (18%). For example, a roll of 45 gives 4.
                int rewardAmount = Random.Range(0, 100);
                if (rewardAmount < 4)
                {
                    rewardAmount = 10;
                }
                else if (rewardAmount < 8)
                {
                    rewardAmount = 9;
                }
                else if (rewardAmount < 14)
                {
                    rewardAmount = 8;
                }
                else if (rewardAmount < 22)
                {
                    rewardAmount = 7;
                }
                else if (rewardAmount < 31)
                {
                    rewardAmount = 6;
                }
                else if (rewardAmount < 41)
                {
                    rewardAmount = 5;
                }
                else if (rewardAmount < 53)
                {
                    rewardAmount = 4;
                }
                else if (rewardAmount < 67)
                {
                    rewardAmount = 3;
                }
                else if (rewardAmount < 82)
                {
                    rewardAmount = 2;
                }
                else
                {
                    rewardAmount = 1;
                }
                txt_RewardAmount.text = "+" + rewardAmount;

                UISoundManager.play_UISound(UISoundManager.UISOUND_IDX.LEVELUP);

                // The jewels are credited, the counter is redrawn and the save is written in that
                // order, so the shown total matches what is stored.
                GameManager.savedGame.Jewel += rewardAmount;
                UIItemManager.set_JewelText();
                GameManager.SaveGame();

                // Clearing the flag lets Button_CloseRewardingPopup close the popup.
                isRewarding = false;

                break;
            }
            yield return Timing.WaitForSeconds(0.25f);
        }
    }

    /// <summary>
    /// Private delegate types for the three methods bound in Awake.
    /// </summary>
    private delegate void dlg_PopAskQuit();

    private delegate void dlg_SetStart();

    private delegate void dlg_StartCloseItemShop();





    /// <summary>
    /// Shows the reward popup with its come-back line blanked and credits a flat 10 jewels at once,
    /// with no roll animation and no change to the daily lock.
    /// </summary>
    public void Reward(string adId)
    {
        pop_AdReward.SetActive(true);
        int lang = PlayerPrefs.GetInt("Language");
        string[,] txt_langs = new string[3, 2]
        {
            {"你已经赚了 ", "금일의 보상"},
            {"明天再来。 ", "내일 또 도전하세요."},
            {"好", "확인"}
        };
        Text txt_Reward = pop_AdReward.transform.Find("Panel_Reward/Txt_Title").GetComponent<Text>();
        txt_Reward.font = GameManager.myFonts[lang];
        txt_Reward.fontSize = (36 - lang * 7);
        txt_Reward.text = txt_langs[0, lang];

        txt_Reward = pop_AdReward.transform.Find("Panel_Reward/Txt_ComeBack").GetComponent<Text>();
        txt_Reward.font = GameManager.myFonts[lang];
        txt_Reward.fontSize = (36 - lang * 7);
        txt_Reward.text = "";

        txt_Reward = pop_AdReward.transform.Find("Btn_OK/Txt_OK").GetComponent<Text>();
        txt_Reward.font = GameManager.myFonts[lang];
        txt_Reward.fontSize = (32 - lang * 6);
        txt_Reward.text = txt_langs[2, lang];

        GameManager.Set_Popup(GameManager.POPUP_IDX.ADREWARD);
       GameManager.savedGame.Jewel +=10;
        UIItemManager.set_JewelText();
        GameManager.SaveGame();
    }

    /// <summary>
    /// The native side reports the ad result here through the name packed in Button_Ad; an id
    /// containing "adfail" only shows a toast, and any other id grants the reward.
    /// </summary>
    public void VideoCallBack(string adId)
    {
        if (adId.Contains("adfail"))
        {
            new AndroidJavaClass("edu.Ka").CallStatic("toast", "暂未开启广告");
        }
        else
        {
            // The start page is looked up by name and rewarded through its StartManager.
            GameObject.Find("Page_Start").GetComponent<StartManager>().Reward("adid");
        }
    }


}

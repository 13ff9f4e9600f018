/*
 * Builds the whole playable hierarchy: the GameManager and UI manager, the canvas with the start
 * page, the in-game page and its popups, the player with its model and jaw, the shared effects,
 * camera and terrain, and four creatures, then wires the in-game and popup buttons. Add resolves
 * slash paths by finding or creating each step, so later calls under the same path reuse objects
 * made earlier. Components that find children by name are added after those children, and Wire
 * runs last because it looks buttons up by path and needs player and startManager set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The engine loads this scene from its asset, which is not written: this builds the same hierarchy
/// in code, with the names the scripts look up, the inspector values, and each button's onClick
/// wired as the scene would wire it. Missing art (fonts, clips, sprites) is a blank placeholder.
/// </summary>
public static class Scene
{
    public static PlayerManager player;
    public static StartManager startManager;
    public static DinoHandler[] dinos;

    public static void Load()
    {
        GameManager gameManager = Add(null, "GameManager", typeof(GameManager)).GetComponent<GameManager>();
        gameManager.fonts = new[] { new Font { name = "Font_0" }, new Font { name = "Font_1" } };
        GameObject uiManager = Add(null, "UI Manager", typeof(UIManager), typeof(UISoundManager), typeof(AudioSource));
        uiManager.GetComponent<UISoundManager>().clips = Clips("Ding", "LevelUp", "GetItem", "Tada", "Shoo");

        Transform canvas = Add(null, "UI Canvas").transform;
        Transform page = Add(canvas, "Page_Start", typeof(StartManager)).transform;
        startManager = page.GetComponent<StartManager>();
        // The ad button also carries an Image; its free-gem text and remaining-time text are made
        // under it on the next two lines.
        Add(page, "Panel_Buttons/Btn_Ad", typeof(Button), typeof(Image)).GetComponent<Button>().onClick.AddListener(startManager.Button_Ad);
        Add(page, "Panel_Buttons/Btn_Ad/Panel_FreeGem/Txt_FreeGem", typeof(Text));
        Add(page, "Panel_Buttons/Btn_Ad/Txt_RemainTime", typeof(Text));
        Add(page, "Panel_Buttons/Btn_Start", typeof(Button)).GetComponent<Button>().onClick.AddListener(startManager.Start_ClosePageStart);
        Add(page, "Panel_Buttons/Btn_Quit", typeof(Button)).GetComponent<Button>().onClick.AddListener(startManager.Pop_AskQuit);
        Add(page, "Panel_Currency/Txt_Jewel", typeof(Text));
        Add(page, "Panel_Currency", typeof(UIItemManager));
        Add(page, "Panel_Dino");
        Add(page, "Panel_ItemShop", typeof(UIItemShopCtrl));

        Transform inGame = Add(canvas, "Page_InGame").transform;
        // The four top texts and the bar below are what InGameManager finds in Awake; the
        // Panel_GameOver texts are filled by Set_InGameResult, Txt_Remain by UIInvincible,
        // Txt_Name by UIGameHealth and Txt_Quest by QuestManager.
        foreach (string name in new[] { "Txt_Score", "Txt_Coin", "Txt_Jewel", "Txt_Exp", "Panel_GameOver/Txt_Score", "Panel_GameOver/Txt_Coin",
            "Panel_GameOver/Txt_Kill", "Panel_GameOver/Txt_PlayTime", "Panel_Invincible/Txt_Remain", "Panel_GameHealth/Txt_Name", "Panel_Quest/Txt_Quest" })
        {
            Add(inGame, name, typeof(Text));
        }
        Add(inGame, "Img_HealthBar", typeof(Image));
        Add(inGame, "Panel_GameHealth/Img_HealthBar", typeof(Image));
        // Added only once all the texts and Img_HealthBar it looks up exist; the same order holds
        // for the three panel components below.
        inGame.gameObject.AddComponent<InGameManager>();
        Add(inGame, "Eff_Jewel");
        Add(inGame, "Panel_Invincible", typeof(UIInvincible));
        Add(inGame, "Panel_GameHealth", typeof(UIGameHealth));
        QuestManager quest = Add(inGame, "Panel_Quest", typeof(QuestManager)).GetComponent<QuestManager>();
        // The quest asks for two velociraptors, so QuestManager.Check_Quest returns true on the
        // second one killed.
        quest.m_iQuestDino = GameManager.DINO_IDX.VELOCIRAPTOR;
        quest.m_iGoal = 2;
        Add(inGame, "Eff_Text", typeof(Text), typeof(TextEffectCtrl));
        for (int i = 0; i < 3; i++)
        {
            // Img_Cool is made first so UISkillButtonCtrl can find it;
            // GetComponentInChildren<Button> in that script picks the panel's own Button, since
            // the cover has none.
            Add(inGame, "Panel_Buttons/Panel_Skill_" + i + "/Img_Cool", typeof(Image));
            Add(inGame, "Panel_Buttons/Panel_Skill_" + i, typeof(Button), typeof(UISkillButtonCtrl));
        }
        Add(inGame, "Panel_Buttons/Btn_Attack", typeof(Button));
        Add(inGame, "Panel_GameOver/Btn_Home", typeof(Button));
        Add(canvas, "Img_Joystick", typeof(Image));

        // Indexed by POPUP_IDX, eight entries; NONE and COUNTWAIT stay null, which
        // GameManager.Set_Popup tolerates.
        GameObject[] popups = new GameObject[8];
        popups[1] = Popup(canvas, "Pop_NoGold", "Panel_Ask/Txt_Title", "Btn_Yes/Txt_Yes", "Btn_No/Txt_No");
        popups[2] = Popup(canvas, "Pop_NoJewel", "Panel_Ask/Txt_Title", "Btn_Yes/Txt_Yes", "Btn_No/Txt_No");
        popups[3] = Popup(canvas, "Pop_AdReward", "Panel_Reward/Txt_Amount", "Panel_Reward/Txt_Title", "Panel_Reward/Txt_ComeBack", "Btn_OK/Txt_OK");
        popups[4] = Popup(canvas, "Pop_FailedReward", "Panel_Failed/Txt_Failed", "Btn_OK/Txt_OK");
        popups[5] = Popup(canvas, "Pop_AdRemain", "Panel_Remain/Txt_Title", "Panel_Remain/Txt_ComeBack", "Btn_OK/Txt_OK");
        popups[6] = Popup(canvas, "Pop_AskContinue", "Btn_Yes/Txt_Yes", "Btn_No/Txt_No");
        gameManager.popups = popups;
        Add(canvas, "Pop_Tips", typeof(UITips));

        // The root is named Player because DinoHandler and FollowTarget find it by that name.
        Transform body = Add(null, "Player", typeof(PlayerManager)).transform;
        player = body.GetComponent<PlayerManager>();
        player.m_fHealthDepreciation = 1f;
        GameObject model = Add(body, "trex_1_all", typeof(Animator), typeof(PlayerSoundMgr), typeof(AudioSource));
        model.GetComponent<PlayerSoundMgr>().splashClip = Clips("Splash")[0];
        Add(model.transform, "Blood_Splash_Sphere/Blood_Main");
        Add(model.transform, "Heal1");
        // The jaw sits 3 up and 4 ahead of the body in local space and carries the collider
        // ActionAttack listens on.
        player.myJaw = Add(model.transform, "Jaw", typeof(ActionAttack), typeof(Collider));
        player.myJaw.transform.localPosition = new Vector3(0f, 3f, 4f);
        Add(player.myJaw.transform, "Eff_Skill");
        Add(body, "Mark_Alarm", typeof(SpriteRenderer)).transform.localPosition = new Vector3(0f, 6f, 0f);
        player.obj_Extra1 = Add(body, "Extra1");
        player.obj_Extra1.SetActive(false);
        player.obj_Extra2 = Add(body, "Extra2");
        player.obj_Extra2.SetActive(false);

        Add(null, "Effect20", typeof(ShockWaveCtrl), typeof(Collider));
        // DamageDigitCtrl clones its first child when every digit is busy, so this hidden
        // Txt_Digit has to exist as the template.
        Add(Add(null, "Eff_DamageDigits", typeof(DamageDigitCtrl)).transform, "Txt_Digit", typeof(Text), typeof(EffectCtrl)).SetActive(false);
        Add(null, "Eff_BloodSplash", typeof(BloodSplashCtrl));
        // FollowTarget keeps the camera's starting offset from the player, here 20 up and 30
        // behind, tilted 30 degrees down.
        GameObject cam = Add(null, "Main Camera", typeof(FollowTarget));
        cam.transform.position = new Vector3(0f, 20f, -30f);
        cam.transform.rotation = Quaternion.Euler(30f, 0f, 0f);
        // TerrainManager adds this y of 2 to sampled heights, matching the y of 2 the ground
        // creatures stand at.
        Add(null, "Terrain", typeof(Terrain), typeof(TerrainManager)).transform.position = new Vector3(0f, 2f, 0f);

        // Each creature is type, level, class, health and position. The velociraptor stands 26
        // ahead on z; since its range of 36 is compared with squared flat distance, it bites only
        // once the player is within 6 units.
        dinos = new[]
        {
            Dino(GameManager.DINO_IDX.VELOCIRAPTOR, 3, 0, 120f, new Vector3(0f, 2f, 26f)),
            Dino(GameManager.DINO_IDX.MAIASAURA, 2, 2, 300f, new Vector3(40f, 2f, 40f)),
            Dino(GameManager.DINO_IDX.COMPSOGNATHUS, 1, 1, 40f, new Vector3(-40f, 2f, -40f)),
            Dino(GameManager.DINO_IDX.PTERANODON, 2, 1, 80f, new Vector3(40f, 8f, -40f))
        };
        Wire(inGame);
    }

    /// <summary>A person's click: a hidden or non-interactable button takes none.</summary>
    public static void Click(string path)
    {
        Button button = Btn(path);
        // activeInHierarchy is false if any ancestor is hidden, and a skill button is not
        // interactable during its cooldown, so such clicks do nothing.
        if (button.gameObject.activeInHierarchy && button.interactable)
        {
            button.onClick.Invoke();
        }
    }

    private static Button Btn(string path)
    {
        return GameObject.Find("UI Canvas").transform.Find(path).GetComponent<Button>();
    }

    private static void Wire(Transform inGame)
    {
        Btn("Page_InGame/Panel_Buttons/Panel_Skill_0").onClick.AddListener(player.Button_Roar);
        Btn("Page_InGame/Panel_Buttons/Panel_Skill_1").onClick.AddListener(player.Button_ComboAttack);
        Btn("Page_InGame/Panel_Buttons/Panel_Skill_2").onClick.AddListener(player.Button_Jump);
        Btn("Page_InGame/Panel_Buttons/Btn_Attack").onClick.AddListener(player.Button_Attack);
        Btn("Pop_AskContinue/Btn_Yes").onClick.AddListener(() => player.Continue_Yes(true));
        Btn("Pop_AskContinue/Btn_No").onClick.AddListener(player.Continue_No);
        Btn("Pop_AdReward/Btn_OK").onClick.AddListener(startManager.Button_CloseRewardingPopup);
        foreach (string name in new[] { "Pop_NoGold/Btn_Yes", "Pop_NoGold/Btn_No", "Pop_NoJewel/Btn_Yes", "Pop_NoJewel/Btn_No", "Pop_FailedReward/Btn_OK", "Pop_AdRemain/Btn_OK" })
        {
            // Popup makes each button a direct child of its popup root, so the parent's ClosePopup
            // hides that popup and clears the popup index.
            Btn(name).onClick.AddListener(Btn(name).transform.parent.GetComponent<ClosePopup>().Pop_Disappear);
        }
        Btn("Page_InGame/Panel_GameOver/Btn_Home").onClick.AddListener(() =>
        {
            inGame.Find("Panel_GameOver").gameObject.SetActive(false);
            inGame.gameObject.SetActive(false);
            player.Set_Ready();
            startManager.gameObject.SetActive(true);
        });
    }

    private static GameObject Popup(Transform canvas, string name, params string[] texts)
    {
        GameObject popup = Add(canvas, name, typeof(ClosePopup));
        foreach (string text in texts)
        {
            Add(popup.transform, text, typeof(Text));
            // A button text path such as Btn_Yes/Txt_Yes also gives its first segment, Btn_Yes, a
            // Button; Add finds that object instead of making a second one.
            if (text.StartsWith("Btn_"))
            {
                Add(popup.transform, text.Substring(0, text.IndexOf('/')), typeof(Button));
            }
        }
        return popup;
    }

    private static DinoHandler Dino(GameManager.DINO_IDX type, int level, int itsClass, float health, Vector3 position)
    {
        GameObject obj = Add(null, "Dino_" + type, typeof(Collider), typeof(DinoHandler));
        obj.tag = GameManager.tagStrings[2];
        obj.transform.position = position;
        DinoHandler dino = obj.GetComponent<DinoHandler>();
        dino.m_iDinoType = type;
        dino.m_iLevel = level;
        dino.itsClass = itsClass;
        dino.m_fHealth = health;
        // Range 36 is squared, so 6 units of flat distance; a bite does 10 damage and the alarm
        // mark sits 4 above the creature.
        dino.m_fAttackRange = 36f;
        dino.m_fBiteDamage = 10f;
        dino.m_vAlarmPos = new Vector3(0f, 4f, 0f);
        return dino;
    }

    private static AudioClip[] Clips(params string[] names)
    {
        return Array.ConvertAll(names, n => new AudioClip { name = n });
    }

    /// <summary>Finds or makes each object along the path under root and adds the components that the last one lacks.</summary>
    private static GameObject Add(Transform root, string path, params Type[] types)
    {
        Transform t = root;
        foreach (string name in path.Split('/'))
        {
            // With a null root every step is created at the top level without searching, so
            // Add(null, ...) always makes a new object even if one of that name exists.
            Transform next = t == null ? null : t.Find(name);
            if (next == null)
            {
                next = new GameObject(name).transform;
                next.SetParent(t, false);
            }
            t = next;
        }
        foreach (Type type in types)
        {
            // Components are added unconditionally, so naming a type the object already has adds a
            // second copy.
            t.gameObject.AddComponent(type);
        }
        return t.gameObject;
    }

}

/*
 * Runs the player's dinosaur in a Unity scene: touch-stick and keyboard input become a
 * camera-relative target point, and the body moves, turns and animates toward it through one
 * action state, m_iActionIndex, which only Set_Action switches. Update advances a per-action timer
 * each frame and hands control to the handler for the current state: jump, roar, start, eat, hit,
 * dodge, hold, or input plus normal play. Combat state is shared through the static pData and
 * through the current target (obj_HoldedOne, trans_HoldedOne, dinoHandler), which collisions and
 * Set_DinoHandler set and Init_ActionAttack clears. Timing coroutines poll health, enemy distance
 * and play time while the state is PLAY or COUNTWAIT. Awake must run before Start and before any
 * public call, because it builds pData and binds the UI delegates the rest of the class calls.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;

public class PlayerManager : MonoBehaviour
{
    /// <summary>
    /// Shared player state, created in Awake and set back to null in OnDestroy. It is public
    /// static, so it is null before Awake has run.
    /// </summary>
    public static PlayerManager.PlayerData pData;
    public GameObject myJaw;
    /// <summary>
    /// Set active in Set_PlayerValues once the saved level is above 4 and above 9 respectively.
    /// Nothing in this class turns them off again.
    /// </summary>
    public GameObject obj_Extra1, obj_Extra2;
    /// <summary>
    /// m_fHealthDepreciation is the HP that Check_Health drains every 0.5 s: once while idle, twice
    /// while walking, three times while running. m_fOffsetY is added to the terrain height whenever
    /// a ground-following target position is built.
    /// </summary>
    public float m_fHealthDepreciation, m_fOffsetY;
    /// <summary>
    /// Continues used in this run, reset to 0 by Start and Set_Start. Set_PopupContinue goes
    /// straight to game over once it exceeds 2. In Continue_Yes it also sets the jewel price of the
    /// next continue.
    /// </summary>
    public int m_iCount_Continue;
    /// <summary>
    /// When set, the next Continue_Yes grants a continue without checking or charging jewels, then
    /// clears the flag.
    /// </summary>
    public static bool isAd;

    /// <summary>
    /// These skill values are recomputed from the saved upgrade levels on every read. With
    /// Level_Skill_Cry 2, m_fRoarLast is 7 and m_fRoarWait is 50. Each cooldown loses 5 s per level
    /// and reaches 0 at level 12.
    /// </summary>
    public static float m_fRoarLast { get { return 5.0f + GameManager.savedGame.Level_Skill_Cry * 1.0f; } }
    public static float m_fRoarWait { get { return 60f - GameManager.savedGame.Level_Skill_Cry * 5f; } }
    /// <summary>
    /// Number of hits in a combo attack. Do_PlayerAction ends the combo once m_iComboAttackCount
    /// passes m_iComboAttack - 1, so Level_Skill_Combo 1 gives 4 hits.
    /// </summary>
    public static int m_iComboAttack { get { return 3 + GameManager.savedGame.Level_Skill_Combo; } }
    public static float m_fComboWait { get { return 60f - GameManager.savedGame.Level_Skill_Combo * 5f; } }
    public static float m_fShockWait { get { return 60f - GameManager.savedGame.Level_Skill_Shock * 5f; } }
    /// <summary>
    /// HP restored by an egg item in Get_Item. With Level_Item_Meat 2 it is 50 + 30 = 80.
    /// </summary>
    public static float m_fEggsValue { get { return 50 + GameManager.savedGame.Level_Item_Meat * 15; } }
    public static int m_iItemValue { get { return 1 + GameManager.savedGame.Level_Item_Multi; } }
    public static float m_fInvincible { get { return 20f + GameManager.savedGame.Level_Item_Bone * 5f; } }

    /// <summary>
    /// The references below are filled in Awake by scene lookups and are used for the rest of the
    /// object's life.
    /// </summary>
    private Animator m_Animator;
    private RectTransform m_StickTransform;
    private GameObject page_InGame, panel_GameHealth, panel_Invincible, panel_GameOver, pop_AskContinue;
    /// <summary>
    /// obj_HoldedOne is the current target, whether held or not. Set_DinoHandler sets it together
    /// with trans_HoldedOne, and Init_ActionAttack and End_Bite clear it. obj_Collided is only
    /// scratch space for the collision callbacks.
    /// </summary>
    private GameObject obj_HoldedOne, obj_Collided;
    private GameObject eff_Jewel, eff_SerialAttack, eff_ShockWave, eff_TextEffect, eff_Heal;
    private SpriteRenderer sr_Mark;
    /// <summary>
    /// Attack component on the jaw. Check_Bite reads its isAttack, and End_Bite and
    /// Init_ActionAttack reset it.
    /// </summary>
    private ActionAttack action_Attack;
    private InGameManager inGameManager;
    /// <summary>
    /// Handler of the current target. Init_ActionAttack does not clear it, so after a target is
    /// dropped it still refers to the last one.
    /// </summary>
    private DinoHandler dinoHandler;
    private Transform trans_HoldedOne;

    /// <summary>
    /// Current action. It is changed through Set_Action, which also resets m_fTime_Action.
    /// </summary>
    public GameManager.ACTION_IDX m_iActionIndex;
    private Vector3 m_vMoveDirection;
    /// <summary>
    /// Goal position for each frame's Vector3.Lerp. Its y is replaced by terrain height plus
    /// m_fOffsetY before use.
    /// </summary>
    private Vector3 m_vTargetPosition;
    /// <summary>
    /// World point the input aims at. The stick or axis offset is rotated by camera or body yaw and
    /// then added to the player position, and Do_Move turns toward it.
    /// </summary>
    private Vector3 m_vStartPosition;
    /// <summary>
    /// Local position of the Mark_Alarm child, passed as the offset for numbers shown above the
    /// player.
    /// </summary>
    private Vector3 m_vAlarmPos;
    private Vector2 axisDistance;
    /// <summary>
    /// One row per dinosaur type, looked up through GameManager.m_DinoTypes: local x, y, z
    /// position, then Euler x, y, z rotation of a held target on the jaw.
    /// </summary>
    private float[,] posCatching;
    private float m_fWalkSpeed;
    private float m_fRunSpeed;
    private float m_fHP;
    /// <summary>
    /// Yaw in degrees, kept in 0 to 360 where it is computed with atan2, that the body slerps
    /// toward.
    /// </summary>
    private float m_fTargetAngle;
    /// <summary>
    /// Seconds since the last Set_Action. Update adds GameManager.m_fDeltaTime each frame, and
    /// every timed action (roar, hit, dodge, eat, bite steps) compares against it.
    /// </summary>
    private float m_fTime_Action;
    /// <summary>
    /// Length of the EAT action. Get_Item sets it to 2 s. Is_ButtonUsable also reads it to let
    /// buttons work again after eating.
    /// </summary>
    private float m_fTime_Eating;
    private float m_fDamage;
    /// <summary>
    /// Squared horizontal distance from jaw to target, refreshed every 0.1 s by Check_Enemy. That
    /// is why it is compared with the squared m_fAttackRange and with 625, which is 25 units.
    /// </summary>
    private float m_fDistance;
    /// <summary>
    /// Body pitch in degrees used in the slerp targets. Do_Bite clamps it to ±30 and most actions
    /// reset it to 0.
    /// </summary>
    private float m_fHeadAngle;
    /// <summary>
    /// Squared reach: (5 × body scale)², so that it compares directly with the squared m_fDistance.
    /// </summary>
    private float m_fAttackRange;
    /// <summary>
    /// Angle of the input from the body's facing. It comes from Vector3.Angle (0 to 180) with a
    /// fixed camera and from a signed atan2 in follow-cam mode; Do_Move uses it to detect a dodge.
    /// </summary>
    private float m_fStickDirection;
    /// <summary>
    /// Squared knob offset in pixels, set by Get_StickMove. 25 is the dead zone and 3600 is the
    /// walk/run boundary.
    /// </summary>
    private float stickDistance;
    private float stickAngle;
    /// <summary>
    /// One row per dinosaur type: experience, score and coin base values, which Check_GameHealth
    /// scales by the kill's level.
    /// </summary>
    private int[,] killPoints;
    /// <summary>
    /// Consecutive landed hits. Each hit after the first adds 10% damage, and any miss or empty
    /// bite resets it to 0.
    /// </summary>
    private int m_iComboCount;
    private int m_iComboAttackCount;
    /// <summary>
    /// isStick is true while a touch drags the stick. isArrowKey is true while the keyboard axes
    /// are non-zero. isMovable goes false after a collision push so the next movement step is
    /// skipped rather than undoing it.
    /// </summary>
    private bool isStick;
    private bool isArrowKey;
    private bool isMovable;
    /// <summary>
    /// isBitten marks that the current bite has already been resolved, so Check_Bite acts once per
    /// bite. isCharging marks a running bite (BITEINDEX 4).
    /// </summary>
    private bool isBitten;
    private bool isCharging;
    /// <summary>
    /// isDodgeable is disarmed when a new target is taken or a dodge starts, and rearmed when a
    /// bite ends or a hit lands on the player. isRoaring blocks Set_Action for the roar's length.
    /// </summary>
    private bool isRoaring, isDodgeable;
    /// <summary>
    /// isTargetChanged forces Set_DamageToDino to refresh the health panel for a new target.
    /// isMoving drives the water-splash coroutine.
    /// </summary>
    private bool isTargetChanged, isMoving;

    /// <summary>
    /// Flags shared between this class and any code that reads PlayerManager.pData, together with
    /// the player's transforms.
    /// </summary>
    public class PlayerData
    {
        public Transform myTransform, myTransJaw;
        public float m_fTurnSpeed;
        public bool isFight, isAttack, isRoar, isCatching, isSerialAttack, isJumping;
        public bool isDodging, isShockwave, isInvincible, isStarting, isContinued;
        public int m_iExpCurrent;
        /// <summary>
        /// Reads and writes go straight to the transform, so setting this moves the object.
        /// </summary>
        public Vector3 myPosition { get { return myTransform.position; } set { myTransform.position = value; } }
        public Quaternion myRotation { get { return myTransform.rotation; } set { myTransform.rotation = value; } }
        /// <summary>
        /// True only when the player is not attacking, not holding prey and not dodging. Item
        /// pickup, dodging and every button depend on it.
        /// </summary>
        public bool isAttackable
        {
            get
            {
                if (isAttack) return false;
                if (isCatching) return false;
                if (isDodging) return false;
                return true;
            }
        }
        /// <summary>
        /// Groups four flags. The getter is true if any one of them is set, and the setter writes
        /// all four, so assigning false ends a roar, a hold, a combo and a jump together.
        /// </summary>
        public bool isEffect
        {
            get
            {
                if (isRoar) return true;
                if (isCatching) return true;
                if (isSerialAttack) return true;
                if (isJumping) return true;
                return false;
            }
            set
            {
                isRoar = value;
                isCatching = value;
                isSerialAttack = value;
                isJumping = value;
            }
        }
        /// <summary>
        /// Assigning isEffect = false here also clears isRoar, isCatching, isSerialAttack and
        /// isJumping.
        /// </summary>
        public PlayerData()
        {
            m_fTurnSpeed = 2.0f;
            isFight = false; isAttack = false; isEffect = false; isDodging = false;
            isShockwave = false; isInvincible = false; isStarting = false; isContinued = false;
            m_iExpCurrent = 0;
        }
    }

    // delegates
    private delegate bool dlg_CheckQuest(GameManager.DINO_IDX dinoIndex);
    /// <summary>
    /// These delegates are bound in Awake to methods on UI and effect components, so the rest of
    /// the class calls those methods through fields instead of component references.
    /// </summary>
    private delegate void dlg_SetGameHealth(GameManager.DINO_IDX dinoIndex, int _level, float _health);
    private delegate void dlg_SetGameHealthBar(float _hp);
    private delegate void dlg_SetWaterStep();
    private delegate void dlg_SetDamageDigits(Transform _parent, int textIdx, int _value, int _colorIdx, Vector3 _pos, bool _hit, int comboCount);
    public delegate void dlg_SetBloodEffect(Transform _parent);
    /// <summary>
    /// The three skill-button delegates take a cooldown in seconds and return whether the press was
    /// accepted; the button handlers go on only when it is true.
    /// </summary>
    private delegate bool dlg_SetRoarButton(float delay);
    private delegate bool dlg_SetComboButton(float delay);
    private delegate bool dlg_SetJumpButton(float delay);
    private delegate void dlg_SetTextEffect(int txtIdx);
    public delegate void dlg_SetBabyReady();
    public delegate void dlg_BabyUpdater();
    public delegate void dlg_SetShockWaveDamage(GameObject _obj);

    private dlg_CheckQuest check_Quest;
    private dlg_SetGameHealth set_GameHealth;
    private dlg_SetGameHealthBar set_GameHealthBar;
    private dlg_SetWaterStep set_WaterStep;
    private dlg_SetDamageDigits set_DamageDigits;
    /// <summary>
    /// Static and bound in Awake, so blood splashes can be triggered without a PlayerManager
    /// reference.
    /// </summary>
    public static dlg_SetBloodEffect set_BloodEffect;
    private dlg_SetRoarButton set_RoarButton;
    private dlg_SetComboButton set_ComboButton;
    private dlg_SetJumpButton set_JumpButton;
    private dlg_SetTextEffect set_TextEffect;
    /// <summary>
    /// Both are public static hooks. Awake clears set_BabyReady, which Set_Ready and Continue_Yes
    /// call only when non-null; Update calls babyUpdater each frame when it is non-null. Being
    /// static, they keep their values across scene loads until cleared.
    /// </summary>
    public static dlg_SetBabyReady set_BabyReady;
    public static dlg_BabyUpdater babyUpdater;
    /// <summary>
    /// Awake points this at the private Set_ShockWaveDamage so that shockwave damage can be applied
    /// from outside the class.
    /// </summary>
    public static dlg_SetShockWaveDamage set_ShockWaveDamage;

    // ===================================================
    // MonoBehaviour functions
    // ===================================================


    private void Awake()
    {
        //去掉血
        GameObject.Find("Player/trex_1_all/Blood_Splash_Sphere/Blood_Main").SetActive(false);
        Debug.Log("去掉暴血");

        // pData is built first because the lookups below and every later method read it.
        PlayerManager.pData = new PlayerManager.PlayerData();
        PlayerManager.pData.myTransform = transform;
        PlayerManager.pData.myTransJaw = myJaw.transform;
        PlayerManager.set_ShockWaveDamage = new PlayerManager.dlg_SetShockWaveDamage(Set_ShockWaveDamage);

        action_Attack = myJaw.GetComponent<ActionAttack>();
        // GetComponentInChildren takes the first Animator found on this object or its children.
        m_Animator = gameObject.GetComponentInChildren<Animator>();
        // GameObject.Find only finds active objects, so the popup and the game-over panel must be
        // active when the scene loads; Start then hides them and later code toggles them through
        // these references.
        pop_AskContinue = GameObject.Find("Pop_AskContinue");
        panel_GameOver = GameObject.Find("Panel_GameOver");

        // UIManager 
        m_StickTransform = GameObject.Find("Img_Joystick").GetComponent<RectTransform>();
        page_InGame = GameObject.Find("Page_InGame");
        // Transform.Find also finds inactive children, so these lookups under Page_InGame work
        // whatever their active state.
        eff_Jewel = page_InGame.transform.Find("Eff_Jewel").gameObject;
        eff_Jewel.SetActive(false);
        panel_Invincible = page_InGame.transform.Find("Panel_Invincible").gameObject;
        panel_GameHealth = page_InGame.transform.Find("Panel_GameHealth").gameObject;

        UIGameHealth ctrl_GameHealth = panel_GameHealth.GetComponent<UIGameHealth>();
        // The health panel's two methods are bound here and shown through set_GameHealth and
        // set_GameHealthBar in Set_DamageToDino and Check_GameHealth.
        set_GameHealth = new dlg_SetGameHealth(ctrl_GameHealth.Set_GameHealth);
        set_GameHealthBar = new dlg_SetGameHealthBar(ctrl_GameHealth.Set_GameHealthBar);

        check_Quest = new dlg_CheckQuest(page_InGame.transform.Find("Panel_Quest").GetComponent<QuestManager>().Check_Quest);
        inGameManager = page_InGame.GetComponent<InGameManager>();

        eff_SerialAttack = myJaw.transform.Find("Eff_Skill").gameObject;
        eff_SerialAttack.SetActive(false);

        eff_ShockWave = GameObject.Find("Effect20");
        eff_ShockWave.SetActive(false);

        // The splash sound belongs to the PlayerSoundMgr on the first child and is fired by the
        // Set_WaterStep coroutine.
        set_WaterStep = new dlg_SetWaterStep(transform.GetChild(0).GetComponent<PlayerSoundMgr>().Set_Splash);

        set_DamageDigits = new dlg_SetDamageDigits(GameObject.Find("Eff_DamageDigits").GetComponent<DamageDigitCtrl>().Set_DamageDigits);

        PlayerManager.set_BloodEffect = new dlg_SetBloodEffect(GameObject.Find("Eff_BloodSplash").GetComponent<BloodSplashCtrl>().Set_BloodEffect);

        eff_TextEffect = page_InGame.transform.Find("Eff_Text").gameObject;
        set_TextEffect = new dlg_SetTextEffect(eff_TextEffect.GetComponent<TextEffectCtrl>().Set_TextEffect);
        eff_TextEffect.SetActive(false);
        eff_Heal = transform.GetChild(0).Find("Heal1").gameObject;
        eff_Heal.SetActive(false);

        // Skill panels 0, 1 and 2 back the roar, combo and jump buttons respectively.
        set_RoarButton = new dlg_SetRoarButton(page_InGame.transform.Find("Panel_Buttons/Panel_Skill_0").GetComponent<UISkillButtonCtrl>().Set_Pressed);
        set_ComboButton = new dlg_SetComboButton(page_InGame.transform.Find("Panel_Buttons/Panel_Skill_1").GetComponent<UISkillButtonCtrl>().Set_Pressed);
        set_JumpButton = new dlg_SetJumpButton(page_InGame.transform.Find("Panel_Buttons/Panel_Skill_2").GetComponent<UISkillButtonCtrl>().Set_Pressed);

        // Static field, so it is reset here to drop any handler bound before this load.
        set_BabyReady = null;

        // GetInt returns 0 for a missing key, so the turn speed is 1 only when FollowCam is stored
        // as 1 and 2 otherwise. Do_Move uses it when the player is not fighting.
        if (PlayerPrefs.GetInt("FollowCam").Equals(1))
        {
            PlayerManager.pData.m_fTurnSpeed = 1.0f;
        }
        else
        {
            PlayerManager.pData.m_fTurnSpeed = 2.0f;
        }
    }
    private void Start()
    {
        
        // Each row is experience, score, coin. Check_GameHealth adds level/10 of the base with
        // integer division: row {50, 500, 40} at level 3 gives 65 experience, 650 score and 52
        // coins.
        killPoints = new int[,]{    { 22, 70, 30 }, { 50, 500, 40 }, { 70, 1000, 70 }, { 24, 50, 20 },
                                    { 10, 30, 2 }, { 20, 200, 10 }, { 10, 30, 2 }, { 75, 700, 50 },
                                    { 22, 70, 30 }, { 24, 50, 20 }, { 80, 1200, 100 }, { 15, 100, 5 },
                                    { 30, 100, 10 }, { 10, 30, 2 }, { 15, 100, 5 } };
        // Each row holds the held target's local position and Euler rotation on the jaw, and
        // Set_ActionHold and Do_Hold both apply it.
        posCatching = new float[,]{  { -18, 0, -6, 0, 0, 270 }, { -27, 0, -15, 0, 0, 270 }, { -20, 0, -3, 0, 0, 270 }, { -25, 0, 8, 0, 0, 270 },
                                    { -22, 0, 4, 0, 180, 90 }, { -10, -0, 0, 0, 0, 270 }, { -19, -2.5f, -0, 0, 0, 270 }, 
                                    { -30, -0, -10, 0, 0, 270 }, { -21, 0, -8, 0, 0, 270 }, { -21, 0, -8, 0, 0, 270 },
                                    { -23, 0, 00, 0, 0, 270 }, { -12, 0, 0, 0, 0, 270 }, { -14, 18, 0, 0, 270, 180 }, { -8, 0, -3, 0, 0, 270 },
                                    { -20, 0, 0, 0, 0, 270 }   };

        // Set_Action returns at once if the action is already IDLE, so this only matters when the
        // field starts on another action.
        Set_Action(GameManager.ACTION_IDX.IDLE, 0);

        isMovable = true;
        isStick = false;
        isArrowKey = false;
        isCharging = false;
        isRoaring = false;
        isDodgeable = false;
        isMoving = false;
        // Started once here and loops until play stops, splashing only while isMoving.
        Timing.RunCoroutine(Set_WaterStep());    // timing plugin 
        m_fTargetAngle = 180.0f;

        panel_GameHealth.SetActive(false);
        panel_Invincible.SetActive(false);
        panel_GameOver.SetActive(false);
        pop_AskContinue.SetActive(false);
        m_iCount_Continue = 0;
        m_fStickDirection = 0;
        // The in-game page stays hidden until Set_Start shows it.
        page_InGame.SetActive(false);
        isTargetChanged = false;

        // Set_PlayerValues runs before Init_ActionAttack, and Init_ActionAttack calls
        // set_GameHealthBar, which Awake has already bound.
        Set_PlayerValues();
        Init_ActionAttack();
    }

    //角色特性属性，根据当前界面的play等级来，乘上各种
    public void Set_PlayerValues()
    {
        // Scale grows 5% per saved level and is capped at 2 from level 20. At level 6 the scale is
        // 1.3, the reach 6.5, and the stored squared reach 42.25.
        float playerScale = 1f + GameManager.savedGame.Level * 0.05f;
        if (playerScale > 2f)
        {
            playerScale = 2f;
        }
        PlayerManager.pData.myTransform.localScale = new Vector3(playerScale, playerScale, playerScale);
        m_fAttackRange = 5f * playerScale;
        m_fAttackRange *= m_fAttackRange;

        GameObject mkAlarm = transform.Find("Mark_Alarm").gameObject;
        m_vAlarmPos = mkAlarm.transform.localPosition;
        sr_Mark = mkAlarm.GetComponent<SpriteRenderer>();
        sr_Mark.enabled = false;
        // Derived stats are written back into savedGame each call. At level 10 they are health
        // 300, attack 30, run speed 21 and walk speed 10.5. m_fHP is refilled to the full value.
        GameManager.savedGame.Health = 200f + GameManager.savedGame.Level * 10f;
        GameManager.savedGame.Attack = 20f + GameManager.savedGame.Level * 1f;
        GameManager.savedGame.Speed = 20f + GameManager.savedGame.Level * 0.1f;
        m_fHP = GameManager.savedGame.Health;
        m_fDamage = GameManager.savedGame.Attack;
        m_fRunSpeed = GameManager.savedGame.Speed;
        m_fWalkSpeed = m_fRunSpeed * 0.5f;
        if (GameManager.savedGame.Level > 4)
        {
            obj_Extra1.SetActive(true);
        }
        if (GameManager.savedGame.Level > 9)
        {
            obj_Extra2.SetActive(true);
        }
    }

    /// <summary>
    /// The branches on jump, roar and start run first. The action checks below still run in the
    /// same frame, and EAT, HIT, dodging and holding each take the rest of the frame while they
    /// last.
    /// </summary>
    void Update()
    {
        // The timer moves first so every handler this frame compares against the updated time.
        m_fTime_Action += GameManager.m_fDeltaTime;
        if (babyUpdater != null)
        {
            babyUpdater();
        }
        // Jumping wins over everything else. Do_Shockwave moves the body until Set_Shockwave
        // clears isJumping.
        if (PlayerManager.pData.isJumping)
        {
            Do_Shockwave();
        }
        else if (isRoaring)
        {
            // The roar lasts 1.5 s. isRoaring must be cleared before Set_Action, because
            // Set_Action ignores every call while it is set.
            if (m_fTime_Action < 1.5f)
            {
            }
            else
            {
                isRoaring = false;
                PlayerManager.pData.isRoar = false;
                if (isStick || isArrowKey)
                {
                    Set_Action(GameManager.ACTION_IDX.MOVE, 0);
                }
                else
                {
                    Set_Action(GameManager.ACTION_IDX.IDLE, 0);
                }
            }
        }
        else if (GameManager.m_iGameState.Equals(GameManager.GAME_STATE.START))
        {
            // The start phase runs 1.8 s from the roar set by Set_Start, and isStarting drops at
            // 0.9 s. At the end the action goes to IDLE before the state becomes PLAY.
            if (m_fTime_Action < 1.8f)
            {
                if (PlayerManager.pData.isStarting && m_fTime_Action >= 0.9f)
                {
                    PlayerManager.pData.isStarting = false;
                }
            }
            else
            {
                Set_Action(GameManager.ACTION_IDX.IDLE, 0);
                GameManager.Set_GameState(GameManager.GAME_STATE.PLAY);
                // These coroutines are started here. Each one ends on its own once the state
                // leaves PLAY or COUNTWAIT; only Check_Health also stops on death, so a continue
                // starts that one again.
                Timing.RunCoroutine(Check_Health());    // timing plugin
                Timing.RunCoroutine(Check_Enemy());    // timing plugin
                Timing.RunCoroutine(Count_PlayTime(), Segment.LateUpdate);    // timing plugin
            }
        }
        if (m_iActionIndex.Equals(GameManager.ACTION_IDX.EAT))
        {
            Do_Eat();
            return;
        }
        if (m_iActionIndex.Equals(GameManager.ACTION_IDX.HIT))
        {
            // A critical hit from Get_DamageFromDino stuns for 3 s, after which the alarm mark is
            // hidden and the player idles.
            if (m_fTime_Action < 3.0f)
            {
                return;
            }
            sr_Mark.enabled = false;
            Set_Action(GameManager.ACTION_IDX.IDLE, 0);
            return;
        }
        else
        {
            if (PlayerManager.pData.isDodging)
            {
                Do_Dodge();
                return;
            }
            if (PlayerManager.pData.isCatching)
            {
                // While holding prey the body keeps turning toward m_fTargetAngle at rate 2.
                // Do_Hold pins the prey, and input is not read at all.
                PlayerManager.pData.myRotation = Quaternion.Slerp(PlayerManager.pData.myRotation, Quaternion.Euler(0, m_fTargetAngle, 0), 2f * GameManager.m_fDeltaTime);
                Do_Hold();
                return;
            }
            if (GameManager.m_iGameState.Equals(GameManager.GAME_STATE.PLAY))
            {
                Get_UserInput();
                Do_PlayerAction();
            }
            return;
        }
    }

    /// <summary>
    /// The statics are cleared only when the component is still enabled as it is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (enabled)
        {
            PlayerManager.babyUpdater = null;
            PlayerManager.pData = null;
        }
    }

    // ===================================================
    // MonoBehaviour functions
    // ===================================================

    // ===================================================
    // Stick
    // ===================================================

    private void Get_UserInput()
    {
        // Keyboard axes are polled only while no touch drags the stick, so touch input wins.
        if (!isStick)
        {
            Get_AxisMove();
            // When no stick or key is held, a knob left off centre is snapped back and the move
            // stops.
            if (!isArrowKey && !((Vector2)m_StickTransform.localPosition).sqrMagnitude.Equals(0))
            {
                m_StickTransform.localPosition = new Vector2(0, 0);
                if (m_iActionIndex.Equals(GameManager.ACTION_IDX.MOVE))
                {
                    Set_Action(GameManager.ACTION_IDX.IDLE, 0);

                }
            }
        }
        // Button_Attack only sets pData.isAttack, and this turns it into a bite once. It becomes a
        // charged running bite (BITEINDEX 4) when Is_Chargeable allows it, or a standing bite
        // (index 0, re-aimed by Set_ActionBite) otherwise.
        if (!m_iActionIndex.Equals(GameManager.ACTION_IDX.BITE) && PlayerManager.pData.isAttack)
        {
            if (Is_Chargeable())
            {
                Set_Action(GameManager.ACTION_IDX.BITE, 4);
                isCharging = true;
            }
            else
            {
                isCharging = false;
                Set_Action(GameManager.ACTION_IDX.BITE, 0);
            }
        }
    }

    /// <summary>
    /// True only when all of these hold: dodging is armed, the squared distance is inside the sum
    /// of both reaches, the target is mid-bite and is not a MAIASAURA or PARASAUROLOPHUS, the
    /// player is attackable and not invincible, and buttons are usable.
    /// </summary>
    private bool is_Dodgeable()
    {
        if (!isDodgeable)
        {
            return false;
        }
        if (m_fDistance >= m_fAttackRange + dinoHandler.m_fAttackRange)
        {
            return false;
        }
        if (!dinoHandler.isBiting || dinoHandler.m_iDinoType.Equals(GameManager.DINO_IDX.MAIASAURA) || dinoHandler.m_iDinoType.Equals(GameManager.DINO_IDX.PARASAUROLOPHUS))
        {
            return false;
        }
        if (!PlayerManager.pData.isAttackable)
        {
            return false;
        }
        if (PlayerManager.pData.isInvincible || !Is_ButtonUsable())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Requires movement input and no running effect or dodge. With no target it is true. With a
    /// target it needs the target alive and the squared distance between 1 and 1.5 times the summed
    /// reaches: for a sum of 60, a distance between 60 and 90.
    /// </summary>
    private bool Is_Chargeable()
    {
        if(m_iActionIndex.Equals(GameManager.ACTION_IDX.BITE))
        {
            return false;
        }
        if(!isStick && !isArrowKey)
        {
            return false;
        }
        if(PlayerManager.pData.isEffect || PlayerManager.pData.isDodging)
        {
            return false;
        }
        if(obj_HoldedOne != null)
        {
            if(m_fDistance > (m_fAttackRange + dinoHandler.m_fAttackRange) && m_fDistance < (m_fAttackRange + dinoHandler.m_fAttackRange) * 1.5f && dinoHandler.m_fHP > 0)
            {
                return true;
            }
        }
        else
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Accepts a new press only in PLAY and only when the stick is not already held and the player
    /// is not holding prey or dodging. The return value tells the caller whether it was accepted.
    /// </summary>
    public bool Set_StickDown()
    {
        if (!GameManager.m_iGameState.Equals(GameManager.GAME_STATE.PLAY))
        {
            return false;
        }
        if (!isStick && !PlayerManager.pData.isCatching && !PlayerManager.pData.isDodging)
        {
            isStick = true;
            return true;
        }
        return false;
    }
    /// <summary>
    /// Releasing recentres the knob and turns a MOVE into IDLE. Other actions such as a bite run
    /// on.
    /// </summary>
    public void Set_StickUp()
    {
        if (isStick)
        {
            isStick = false;
            m_StickTransform.localPosition = new Vector2(0, 0);
            if (m_iActionIndex.Equals(GameManager.ACTION_IDX.MOVE))
            {
                Set_Action(GameManager.ACTION_IDX.IDLE, 0);
            }
        }
    }
    /// <summary>
    /// moved is the knob offset in pixels. A squared length of 25 (5 px) or less changes no
    /// direction. Above 3600 (60 px) the knob is clamped to radius 50 along the same angle and a
    /// run starts: (80, 0) becomes (50, 0) with MOVEINDEX 1, while (30, 0) walks with index 0.
    /// </summary>
    public void Get_StickMove(Vector2 moved)
    {
        if (!isStick || PlayerManager.pData.isCatching || PlayerManager.pData.isDodging || m_iActionIndex.Equals(GameManager.ACTION_IDX.EAT))
        {
            return;
        }
        stickDistance = moved.sqrMagnitude;
        if (stickDistance > 25)
        {
            if (stickDistance > 3600)
            {
                stickAngle = Mathf.Atan2(moved.y, moved.x) * Mathf.Rad2Deg;
                moved.x = Mathf.Cos(stickAngle * Mathf.Deg2Rad) * (10 + 40);
                moved.y = Mathf.Sin(stickAngle * Mathf.Deg2Rad) * (10 + 40);
                if (!m_iActionIndex.Equals(GameManager.ACTION_IDX.MOVE) && !m_iActionIndex.Equals(GameManager.ACTION_IDX.BITE))
                {
                    Set_Action(GameManager.ACTION_IDX.MOVE, 1);
                }
            }
            else if (!m_iActionIndex.Equals(GameManager.ACTION_IDX.MOVE) && !m_iActionIndex.Equals(GameManager.ACTION_IDX.BITE))
            {
                Set_Action(GameManager.ACTION_IDX.MOVE, 0);
            }
            // The direction is read from the knob's localPosition, which still holds the previous
            // call's offset; moved is only written to it at the end.
            if (GameManager.gData.isFollowCam)
            {
                Vector3 axisChange = m_StickTransform.localPosition;
                // The knob's signed angle from its up, which is the body's facing in this mode.
                m_fStickDirection = Mathf.Atan2(axisChange.x, axisChange.y) * Mathf.Rad2Deg;
                // The offset is rotated by 360 minus the body's yaw so that stick-up means
                // forward. At yaw 90 the angle is 270 (cos 0, sin -1), so stick (0, 1) maps to
                // world (1, 0, 0), the way the body faces.
                float camAngleTemp = 360 - PlayerManager.pData.myTransform.eulerAngles.y;
                m_vStartPosition.x = axisChange.x * Mathf.Cos(camAngleTemp * Mathf.Deg2Rad) - axisChange.y * Mathf.Sin(camAngleTemp * Mathf.Deg2Rad);
                m_vStartPosition.y = 0;
                m_vStartPosition.z = axisChange.x * Mathf.Sin(camAngleTemp * Mathf.Deg2Rad) + axisChange.y * Mathf.Cos(camAngleTemp * Mathf.Deg2Rad);
            }
            else
            {
                // With a fixed camera the same rotation uses the camera's yaw, and the dodge angle
                // is the unsigned angle to the body's forward.
                m_vStartPosition.x = m_StickTransform.localPosition.x * Mathf.Cos(GameManager.gData.m_vCameraAngle.y * Mathf.Deg2Rad) - m_StickTransform.localPosition.y * Mathf.Sin(GameManager.gData.m_vCameraAngle.y * Mathf.Deg2Rad);
                m_vStartPosition.y = 0;
                m_vStartPosition.z = m_StickTransform.localPosition.x * Mathf.Sin(GameManager.gData.m_vCameraAngle.y * Mathf.Deg2Rad) + m_StickTransform.localPosition.y * Mathf.Cos(GameManager.gData.m_vCameraAngle.y * Mathf.Deg2Rad);
                m_fStickDirection = Vector3.Angle(m_vStartPosition, PlayerManager.pData.myTransform.forward);
            }
            // The rotated offset becomes a world point in front of the player, which Do_Move aims
            // at.
            m_vStartPosition += PlayerManager.pData.myPosition;
        }
        m_StickTransform.localPosition = moved;
    }

    private void Get_AxisMove()
    {
        // Axes are scaled by run speed and the knob is drawn at twice that. At speed 20, full
        // right gives axis (20, 0) and the knob at (40, 0).
        axisDistance.x = Input.GetAxis("Horizontal") * m_fRunSpeed;
        axisDistance.y = Input.GetAxis("Vertical") * m_fRunSpeed;

        if (!axisDistance.sqrMagnitude.Equals(0))
        {
            m_StickTransform.localPosition = (axisDistance * 2f);

            if (GameManager.gData.isFollowCam)
            {
                float camAngleTemp = 360 - PlayerManager.pData.myTransform.eulerAngles.y;
                // The keys' signed angle from up, which is the body's facing in this mode.
                m_fStickDirection = Mathf.Atan2(axisDistance.x, axisDistance.y) * Mathf.Rad2Deg;
                // In follow-cam mode, backward input becomes a sideways turn: down-left becomes
                // left, down-right becomes right, and y is zeroed. m_fStickDirection was taken
                // before this fold, so pure down, (0, -20), still reads 180 for the dodge test
                // while the body turns right.
                if (axisDistance.y < 0)
                {
                    if (axisDistance.x < 0)
                    {
                        axisDistance.x = axisDistance.y;
                    }
                    else
                    {
                        axisDistance.x = -axisDistance.y;
                    }
                    axisDistance.y = 0;
                }
                m_vStartPosition.x = axisDistance.x * Mathf.Cos(camAngleTemp * Mathf.Deg2Rad) - axisDistance.y * Mathf.Sin(camAngleTemp * Mathf.Deg2Rad);
                m_vStartPosition.y = 0;
                m_vStartPosition.z = axisDistance.x * Mathf.Sin(camAngleTemp * Mathf.Deg2Rad) + axisDistance.y * Mathf.Cos(camAngleTemp * Mathf.Deg2Rad);
            }
            else
            {
                m_vStartPosition.x = axisDistance.x * Mathf.Cos(GameManager.gData.m_vCameraAngle.y * Mathf.Deg2Rad) - axisDistance.y * Mathf.Sin(GameManager.gData.m_vCameraAngle.y * Mathf.Deg2Rad);
                m_vStartPosition.y = 0;
                m_vStartPosition.z = axisDistance.x * Mathf.Sin(GameManager.gData.m_vCameraAngle.y * Mathf.Deg2Rad) + axisDistance.y * Mathf.Cos(GameManager.gData.m_vCameraAngle.y * Mathf.Deg2Rad);
                m_fStickDirection = Vector3.Angle(m_vStartPosition, PlayerManager.pData.myTransform.forward);
            }
            m_vStartPosition += PlayerManager.pData.myPosition;

            if (!m_iActionIndex.Equals(GameManager.ACTION_IDX.MOVE) && !m_iActionIndex.Equals(GameManager.ACTION_IDX.BITE))
            {
                Set_Action(GameManager.ACTION_IDX.MOVE, 1);
            }
            // isArrowKey falls on the first frame the axes read zero, and Get_UserInput then
            // recentres the knob.
            isArrowKey = true;
        }
        else if (isArrowKey)
        {
            isArrowKey = false;
        }
    }

    // ===================================================
    // Stick
    // ===================================================


    private void Do_Shockwave()
    {
        // While jumping, input moves the body at run speed. The lerp then pulls toward
        // m_vTargetPosition at the same rate, and without input that target stays where the last
        // step left it.
        if (isStick || isArrowKey)
        {
            Do_Move(m_fRunSpeed);
        }
        PlayerManager.pData.myPosition = Vector3.Lerp(PlayerManager.pData.myPosition, m_vTargetPosition, GameManager.m_fDeltaTime * m_fRunSpeed);
    }
    /// <summary>
    /// Ends the jump and sets isShockwave for 0.3 s, during which Get_DamageFromDino ignores
    /// incoming hits. Clearing isJumping also lets Set_Action work again.
    /// </summary>
    public void Set_Shockwave()
    {
        eff_ShockWave.transform.position = PlayerManager.pData.myPosition + Vector3.up;
        eff_ShockWave.SetActive(true);
        PlayerManager.pData.isShockwave = true;
        PlayerManager.pData.isJumping = false;
        isMoving = true;
        Timing.RunCoroutine(Do_WaitForShockWave());
    }
    private IEnumerator<float> Do_WaitForShockWave()
    {
        yield return Timing.WaitForSeconds(0.3f);
        PlayerManager.pData.isShockwave = false;
        yield break;
    }

    /// <summary>
    /// Three modes, in order of priority: a combo attack, a charging bite, or the current action's
    /// own movement.
    /// </summary>
    private void Do_PlayerAction()
    {
        if (PlayerManager.pData.isSerialAttack)
        {
            if (isArrowKey || isStick)
            {
                Do_Move(m_fWalkSpeed);
            }
            // The combo ends once m_iComboAttack steps are done and the last step's 0.5 s has
            // passed. isSerialAttack is cleared first because End_Bite returns early while it is
            // set.
            if (m_iComboAttackCount > (m_iComboAttack - 1))
            {
                if (m_fTime_Action >= 0.5f)
                {
                    PlayerManager.pData.isSerialAttack = false;
                    m_iComboAttackCount = 0;
                    End_Bite();
                }
            }
            else
            {
                // Each combo step is a BITE lasting 0.5 s. It hits the target if there is one,
                // counts, and goes to IDLE, and the next frame starts the next BITE. Three steps
                // take about 1.5 s.
                if (m_iActionIndex.Equals(GameManager.ACTION_IDX.IDLE) || m_iActionIndex.Equals(GameManager.ACTION_IDX.MOVE))
                {
                    Set_Action(GameManager.ACTION_IDX.BITE, 0);
                }
                if (m_fTime_Action >= 0.5f)
                {
                    if (obj_HoldedOne != null)
                    {
                        Set_DamageToDino(m_fDamage, -1);
                    }
                    m_iComboAttackCount++;
                    Set_Action(GameManager.ACTION_IDX.IDLE, 0);
                    if (!eff_SerialAttack.activeSelf)
                    {
                        eff_SerialAttack.SetActive(true);
                    }
                }
            }
        }
        else if (isCharging)
        {
            if (isStick || isArrowKey)
            {
                Do_Move(m_fRunSpeed * 1.3f);
            }
            // A charge that has not connected within 1.25 s is ended.
            if (m_fTime_Action > 1.25f)
            {
                Debug.Log("Force stop charging. biteIdx = " + m_Animator.GetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITEINDEX]).ToString()
                    + ", isAttack = " + action_Attack.isAttack.ToString() + ", pAttack = " + PlayerManager.pData.isAttack.ToString()
                    + ", action = " + m_iActionIndex);
                End_Bite();
            }
        }
        else
        {
            if (m_iActionIndex.Equals(GameManager.ACTION_IDX.BITE))
            {
                Do_Bite(m_fWalkSpeed);
                return;
            }
            if (m_iActionIndex.Equals(GameManager.ACTION_IDX.IDLE))
            {
                // When idle only the height settles toward the terrain, with a lerp factor of
                // deltaTime.
                m_vTargetPosition = PlayerManager.pData.myPosition;
                m_vTargetPosition.y = TerrainManager.get_MyHeight.Invoke(m_vTargetPosition) + m_fOffsetY;
                PlayerManager.pData.myPosition = Vector3.Lerp(PlayerManager.pData.myPosition, m_vTargetPosition, GameManager.m_fDeltaTime);
                return;
            }
            if (m_iActionIndex.Equals(GameManager.ACTION_IDX.MOVE))
            {
                // MOVEINDEX 0 is the walk. Indices 1 to 3 are the run and its turns.
                if (m_Animator.GetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVEINDEX]).Equals(0))
                {
                    Do_Move(m_fWalkSpeed);
                    return;
                }
                else
                {
                    Do_Move(m_fRunSpeed);
                }
            }
        }
    }

    /// <summary>
    /// The dodge backs off toward a point one unit behind the facing, at rate 2, for 1.5 s and then
    /// ends itself.
    /// </summary>
    private void Do_Dodge()
    {
        m_vTargetPosition = PlayerManager.pData.myPosition - PlayerManager.pData.myTransform.forward;
        m_vTargetPosition.y = TerrainManager.get_MyHeight.Invoke(m_vTargetPosition) + m_fOffsetY;
        PlayerManager.pData.myPosition = Vector3.Lerp(PlayerManager.pData.myPosition, m_vTargetPosition, 2f * GameManager.m_fDeltaTime);
        if (m_fTime_Action < 1.5f)
        {
            return;
        }
        End_Dodge();
    }

    /// <summary>
    /// Also public. It returns to MOVE or IDLE depending on whether input is still held.
    /// </summary>
    public void End_Dodge()
    {
        if (isStick || isArrowKey)
        {
            Set_Action(GameManager.ACTION_IDX.MOVE, 0);
        }
        else
        {
            Set_Action(GameManager.ACTION_IDX.IDLE, 0);
        }
        PlayerManager.pData.isDodging = false;
    }

    /// <summary>
    /// The body turns toward the item. Once m_fTime_Eating passes, the EAT bool is cleared and the
    /// BITE and MOVE bools, which Set_Action left untouched on entering EAT, decide what resumes.
    /// </summary>
    private void Do_Eat()
    {
        PlayerManager.pData.myRotation = Quaternion.Slerp(PlayerManager.pData.myRotation,
            Quaternion.Euler(0, m_fTargetAngle, 0), 2f * GameManager.m_fDeltaTime);
        if (m_fTime_Action >= m_fTime_Eating)
        {
            m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.EAT], false);
            if (m_Animator.GetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITE]))
            {
                Set_Action(GameManager.ACTION_IDX.BITE, 0);
                return;
            }
            if (m_Animator.GetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVE]))
            {
                Set_Action(GameManager.ACTION_IDX.MOVE, 0);
                return;
            }
            Set_Action(GameManager.ACTION_IDX.IDLE, 0);
        }
    }

    /// <summary>
    /// With input held, a bite just walks and does not lunge. Without input and with a live target,
    /// the body steps toward it, aims its yaw at it and pitches the head by 8× the height
    /// difference clamped to ±30: jaw 2 units above the target's alarm point gives 16°, 5 units
    /// gives 30°.
    /// </summary>
    private void Do_Bite(float walkSpeed)
    {
        m_fHeadAngle = 0;
        m_fTargetAngle = PlayerManager.pData.myTransform.eulerAngles.y;
        if (isStick || isArrowKey)
        {
            Do_Move(m_fWalkSpeed);
            return;
        }
        m_vTargetPosition = PlayerManager.pData.myPosition;
        if (obj_HoldedOne != null)
        {
            // A collision push in OnCollisionStay leaves isMovable false, which costs one lunge
            // step before it is restored.
            if (isMovable)
            {
                if (dinoHandler.m_fHP > 0f)
                {
                    m_vMoveDirection = trans_HoldedOne.position - PlayerManager.pData.myTransJaw.position;
                    m_vMoveDirection.Normalize();
                    m_vTargetPosition += m_vMoveDirection;
                    m_vTargetPosition.y = TerrainManager.get_MyHeight.Invoke(m_vTargetPosition) + m_fOffsetY;
                    m_fTargetAngle = Mathf.Atan2(m_vMoveDirection.x, m_vMoveDirection.z) * Mathf.Rad2Deg;
                    if (m_fTargetAngle < 0f)
                    {
                        m_fTargetAngle += 360f;
                    }
                    m_fHeadAngle = (PlayerManager.pData.myTransJaw.position.y - (trans_HoldedOne.position.y + dinoHandler.m_vAlarmPos.y)) * 8f;
                    if (m_fHeadAngle > 30)
                    {
                        m_fHeadAngle = 30;
                    }
                    else if (m_fHeadAngle < -30)
                    {
                        m_fHeadAngle = -30;
                    }
                    // BITEINDEX 6 lunges at run speed instead of the walk speed passed in.
                    if (m_Animator.GetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITEINDEX]).Equals(6))
                    {
                        walkSpeed = m_fRunSpeed;
                    }
                    PlayerManager.pData.myPosition = Vector3.Lerp(PlayerManager.pData.myPosition, m_vTargetPosition, walkSpeed * GameManager.m_fDeltaTime);
                }
                else
                {
                    Init_ActionAttack();
                    return;
                }
            }
            else
            {
                isMovable = true;
            }
        }
        // A positive X Euler angle tilts Unity's forward downward, so a jaw above the target bends
        // the head down.
        PlayerManager.pData.myRotation = Quaternion.Slerp(PlayerManager.pData.myRotation, Quaternion.Euler(m_fHeadAngle, m_fTargetAngle, 0f), 2f * GameManager.m_fDeltaTime);
    }

    /// <summary>
    /// Resolves a bite once, using isBitten. If the jaw is attacking or charging and no grab
    /// starts, it deals damage; when invincible it deals HP + 1, a sure kill. With no target, or a
    /// jaw that is not attacking, the combo count resets.
    /// </summary>
    public void Check_Bite()
    {
        if (isBitten || !PlayerManager.pData.isAttack || PlayerManager.pData.isSerialAttack || PlayerManager.pData.isJumping)
        {
            return;
        }
        if (obj_HoldedOne != null)
        {
            if (action_Attack.isAttack || isCharging)
            {
                if (!Determine_ActionHold())
                {
                    isBitten = true;
                    if (PlayerManager.pData.isInvincible)
                    {
                        Set_DamageToDino(dinoHandler.m_fHP + 1, -1);
                        return;
                    }
                    Set_DamageToDino(m_fDamage, -1);
                    return;
                }
            }
            else
            {
                m_iComboCount = 0;
                return;
            }
        }
        else
        {
            m_iComboCount = 0;
        }
    }

    /// <summary>
    /// isCharging is always cleared. During a combo, a hold or a jump the method stops there so
    /// those flows keep their attack flags. Otherwise it ends the bite, rearms dodging, drops a
    /// dead target and returns to MOVE or IDLE by input.
    /// </summary>
    public void End_Bite()
    {
        isCharging = false;
        if (PlayerManager.pData.isSerialAttack || PlayerManager.pData.isCatching || PlayerManager.pData.isJumping)
        {
            return;
        }
        PlayerManager.pData.isAttack = false;
        action_Attack.isAttack = false;
        if (!isDodgeable)
        {
            isDodgeable = true;
        }
        if (obj_HoldedOne != null)
        {
            if (dinoHandler.m_fHP <= 0f)
            {
                obj_HoldedOne = null;
            }
        }
        else
        {
            PlayerManager.pData.isFight = false;
        }
        m_Animator.SetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITEINDEX], 0);
        m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITE], false);
        if (isStick || isArrowKey)
        {
            Set_Action(GameManager.ACTION_IDX.MOVE, 0);
            return;
        }
        Set_Action(GameManager.ACTION_IDX.IDLE, 0);
    }

    /// <summary>
    /// Returns true when a grab starts. A dead target, one out of reach or an invincible player
    /// drops the target and returns false.
    /// </summary>
    private bool Determine_ActionHold()
    {
        if (dinoHandler.m_fHP <= 0f || m_fDistance > m_fAttackRange)
        {
            isBitten = false;
            Init_ActionAttack();
            return isBitten;
        }
        if (PlayerManager.pData.isInvincible)
        {
            isBitten = false;
            Init_ActionAttack();
            return isBitten;
        }

        // Only a grab below sets it true again: a bite's earlier hit must not read as a grab.
        isBitten = false;
        // Random.Range(0, 100) gives 0 to 99. A panicking target is forced to 99, which passes
        // both thresholds below.
        int chance = UnityEngine.Random.Range(0, 100);
        if (dinoHandler.isPanic)
        {
            chance = 99;
        }
        switch (dinoHandler.m_iDinoType)
        {
            case GameManager.DINO_IDX.MAIASAURA:
            case GameManager.DINO_IDX.VELOCIRAPTOR:
            case GameManager.DINO_IDX.PARASAUROLOPHUS:
                // Above 50 means 49 of the 100 rolls grab these three types.
                if (chance > 50)
                {
                    isBitten = true;
                    isCharging = false;
                    Set_Action(GameManager.ACTION_IDX.HOLD, 0);
                }
                break;
            case GameManager.DINO_IDX.COMPSOGNATHUS:
            case GameManager.DINO_IDX.ICHTHYOSTEGA:
            // These three types are grabbed on every bite that reaches this point.
            case GameManager.DINO_IDX.OVIRAPTOR:
                isBitten = true;
                isCharging = false;
                Set_Action(GameManager.ACTION_IDX.HOLD, 0);
                break;
            case GameManager.DINO_IDX.PTERANODON:
                // A PTERANODON needs a roll above 70 (29 of 100) and the upward bite, BITEINDEX 3,
                // chosen in Set_ActionBite.
                if (chance > 70)
                {
                    if (m_Animator.GetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITEINDEX]).Equals(3))
                    {
                        isBitten = true;
                        isCharging = false;
                        Set_Action(GameManager.ACTION_IDX.HOLD, 0);
                    }
                }
                break;
            default:
                isBitten = false;
                break;
        }
        return isBitten;
    }

    /// <summary>
    /// Turns toward m_vStartPosition and steps forward. While attacking with the target inside the
    /// summed reaches, the body instead steps along m_vMoveDirection without turning or changing
    /// animation. With a target, not attacking, and the input more than 120° off the facing, a
    /// dodge starts if is_Dodgeable agrees.
    /// </summary>
    private void Do_Move(float speed)
    {
        if (!isMovable)
        {
            isMovable = true;
            return;
        }
        Set_MoveDirection(m_vStartPosition);
        bool isPassed = true;
        if (isCharging)
        {
            isPassed = true;
        }
        // Try to attack
        else if (PlayerManager.pData.isAttack)
        {
            if (obj_HoldedOne != null && m_fDistance < (m_fAttackRange + dinoHandler.m_fAttackRange))
            {
                isPassed = false;
            }
        }
        // Try to dodge
        else if (obj_HoldedOne != null)
        {
            if (is_Dodgeable())
            {
                // Pulling the stick more than 120 degrees away from the facing triggers a dodge.
                // In follow-cam mode the value is signed from atan2.
                if (m_fStickDirection > 120 || m_fStickDirection < -120)
                {
                    Set_Action(GameManager.ACTION_IDX.DODGE, 0);
                    return;
                }
            }
        }
        if (isPassed)
        {
            // In a fight, while invincible, jumping or charging, the body turns at a fixed rate of
            // 2. Otherwise the FollowCam setting decides.
            if (PlayerManager.pData.isFight || PlayerManager.pData.isInvincible || PlayerManager.pData.isJumping || isCharging)
            {
                PlayerManager.pData.myRotation = Quaternion.Slerp(PlayerManager.pData.myRotation, Quaternion.Euler(m_fHeadAngle, m_fTargetAngle, 0), 2f * GameManager.m_fDeltaTime);
            }
            else
            {                
                PlayerManager.pData.myRotation = Quaternion.Slerp(PlayerManager.pData.myRotation, // player
                                                                  Quaternion.Euler(m_fHeadAngle, m_fTargetAngle, 0), 
                                                                  PlayerManager.pData.m_fTurnSpeed * GameManager.m_fDeltaTime); 
                /*PlayerManager.pData.m_fTurnSpeed 为 1 or 2 */
            }

            // How far the current yaw is past the target yaw, wrapped to 0 to 360. Yaw 90 with
            // target 30 gives 60, index 2. Yaw 30 with target 90 gives 300, index 3. Within 30°
            // either side gives 1, the straight run.
            float angle = (PlayerManager.pData.myTransform.eulerAngles.y + 360 - m_fTargetAngle) % 360f;
            int moveIndex = m_Animator.GetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVEINDEX]);

            // The step is always one unit along the current facing, so the direction changes only
            // as fast as the slerp turns the body.
            m_vTargetPosition = PlayerManager.pData.myPosition + PlayerManager.pData.myTransform.forward;
            // A stick held within 60 px walks (index 0); the turn and straight indices are the run's.
            if (isStick && stickDistance <= 3600)
            {
                m_Animator.SetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVEINDEX], 0);
            }
            else if (angle > 30 && angle <= 180)
            {
                if (!moveIndex.Equals(2))
                {
                    m_Animator.SetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVEINDEX], 2);
                }
            }
            else if (angle > 180 && angle < 330)
            {
                if (!moveIndex.Equals(3))
                {
                    m_Animator.SetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVEINDEX], 3);
                }
            }
            else
            {
                m_Animator.SetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVEINDEX], 1);
            }


        }
        else
        {
            m_vTargetPosition = PlayerManager.pData.myPosition + m_vMoveDirection;
        }
        // Ground height is sampled 0.3 units ahead of the body, so slopes are picked up before the
        // feet reach them.
        m_vTargetPosition.y = TerrainManager.get_MyHeight.Invoke(PlayerManager.pData.myPosition + PlayerManager.pData.myTransform.forward * 0.3f) 
                                    + m_fOffsetY;
        // The lerp factor is speed × deltaTime: at speed 20 and 0.02 s the body covers 0.4 of the
        // remaining unit.
        PlayerManager.pData.myPosition = Vector3.Lerp(PlayerManager.pData.myPosition, m_vTargetPosition, speed * GameManager.m_fDeltaTime);
    }
    /// <summary>
    /// Calls for the current action, or any call during a jump or roar, do nothing. Callers that
    /// end a jump or roar must clear the flag before switching. Each case sets the animator
    /// parameters for its state, and _actionIdx goes into MOVEINDEX or BITEINDEX.
    /// </summary>
    private void Set_Action(GameManager.ACTION_IDX _action, int _actionIdx)
    {
        if (m_iActionIndex.Equals(_action))
        {
            return;
        }
        if (PlayerManager.pData.isJumping || isRoaring)
        {
            return;
        }
        m_iActionIndex = _action;
        m_fTime_Action = 0f;
        switch (m_iActionIndex)
        {
            case GameManager.ACTION_IDX.IDLE:
                isMoving = false;
                // During a combo, isAttack is kept so the next step can start.
                if (!PlayerManager.pData.isSerialAttack)
                {
                    m_fHeadAngle = 0;
                    PlayerManager.pData.isAttack = false;
                }
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITE], false);
                m_Animator.SetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITEINDEX], 0);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.DIE], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVE], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.ROAR], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.EAT], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.HOLD], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.HIT], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.DODGE], false);
                m_Animator.SetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVEINDEX], 0);
                break;
            case GameManager.ACTION_IDX.MOVE:
                isMoving = true;
                PlayerManager.pData.isAttack = false;
                m_fHeadAngle = 0;
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITE], false);
                m_Animator.SetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITEINDEX], 0);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVE], true);
                m_Animator.SetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVEINDEX], _actionIdx);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.ROAR], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.HIT], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.DODGE], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.HOLD], false);
                isCharging = false;
                break;
            case GameManager.ACTION_IDX.BITE:
                isMoving = true;
                isBitten = false;
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITE], true);
                m_Animator.SetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITEINDEX], _actionIdx);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVE], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.DIE], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.ROAR], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.HOLD], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.HIT], false);
                // Only plain bites with index below 3 are re-aimed, and Set_ActionBite may
                // overwrite BITEINDEX.
                if (!isCharging && _actionIdx < 3)
                {
                    Set_ActionBite();
                }
                break;
            case GameManager.ACTION_IDX.DIE:
                isMoving = false;
                m_fHeadAngle = 0;
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVE], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITE], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.ROAR], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.EAT], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.HOLD], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.HIT], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.DODGE], false);
                m_Animator.SetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITEINDEX], 0);
                m_Animator.SetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVEINDEX], 0);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.DIE], true);
                if (sr_Mark.enabled)
                {
                    sr_Mark.enabled = false;
                }
                PlayerManager.pData.isAttack = false;
                PlayerManager.pData.isFight = false;
                break;
            case GameManager.ACTION_IDX.EAT:
                isMoving = false;
                // Eating stops all movement input, and a current target is dropped.
                if (isStick || isArrowKey)
                {
                    isStick = false;
                    isArrowKey = false;
                    m_StickTransform.localPosition = Vector2.zero;
                }
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.EAT], true);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.HIT], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.DODGE], false);
                if (obj_HoldedOne != null)
                {
                    Init_ActionAttack();
                }
                break;
            case GameManager.ACTION_IDX.ROAR:
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVE], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITE], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.DIE], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.ROAR], true);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.HIT], false);
                break;
            case GameManager.ACTION_IDX.HOLD:
                isMoving = false;
                // Set_ActionHold needs trans_HoldedOne and dinoHandler to refer to the prey being
                // grabbed.
                Set_ActionHold();
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.HOLD], true);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITE], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.HIT], false);
                break;
            case GameManager.ACTION_IDX.HIT:
                isMoving = false;
                isCharging = false;
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.DIE], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVE], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITE], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.EAT], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.HIT], true);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.DODGE], false);
                break;
            case GameManager.ACTION_IDX.DODGE:
                isMoving = true;
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.DODGE], true);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITE], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVE], false);
                m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.HIT], false);
                PlayerManager.pData.isDodging = true;
                isDodgeable = false;
                PlayerManager.pData.isAttack = false;
                set_DamageDigits(PlayerManager.pData.myTransform, 3, 10000, 5, m_vAlarmPos, false, m_iComboCount);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// With a target, an OVIRAPTOR whose alarm point is more than 1 unit above the jaw, or a
    /// PTERANODON above the jaw, gets the upward bite, index 3. Any other live target gets a side
    /// bite chosen by its bearing. With no target nothing changes.
    /// </summary>
    private void Set_ActionBite()
    {
        if (obj_HoldedOne != null)
        {
            if (dinoHandler.m_iDinoType.Equals(GameManager.DINO_IDX.OVIRAPTOR))
            {
                if (trans_HoldedOne.position.y + dinoHandler.m_vAlarmPos.y > PlayerManager.pData.myTransJaw.position.y + 1f)
                {
                    m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITE], true);
                    m_Animator.SetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITEINDEX], 3);
                    return;
                }
            }
            else if (dinoHandler.m_iDinoType.Equals(GameManager.DINO_IDX.PTERANODON))
            {
                if (trans_HoldedOne.position.y + dinoHandler.m_vAlarmPos.y > PlayerManager.pData.myTransJaw.position.y)
                {
                    m_Animator.SetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITE], true);
                    m_Animator.SetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITEINDEX], 3);
                    return;
                }
            }
            else if (dinoHandler.m_fHP > 0f)
            {
                m_vMoveDirection = trans_HoldedOne.position + dinoHandler.m_vAlarmPos - PlayerManager.pData.myTransJaw.position;
                m_vMoveDirection.Normalize();
                m_fTargetAngle = Mathf.Atan2(m_vMoveDirection.x, m_vMoveDirection.z) * Mathf.Rad2Deg;
                if (m_fTargetAngle < 0f)
                {
                    m_fTargetAngle += 360f;
                }
                // Bearing relative to the facing, wrapped to 0 to 360. Facing 0 with the target at
                // 40 gives 2, at 300 gives 1, and at 10 gives 0, the straight bite.
                float angle = m_fTargetAngle - PlayerManager.pData.myTransform.eulerAngles.y;
                if (angle < 0f)
                {
                    angle += 360f;
                }
                int biteIdx = 0;
                if (angle > 15f && angle < 345f)
                {
                    if (angle < 180f)
                    {
                        biteIdx = 2;
                    }
                    else
                    {
                        biteIdx = 1;
                    }
                }
                m_Animator.SetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITEINDEX], biteIdx);
            }
        }
    }

    /// <summary>
    /// Parents the prey to the jaw, flags it caught, and snaps it to its posCatching row.
    /// isCatching then makes Update call Do_Hold every frame.
    /// </summary>
    private void Set_ActionHold()
    {
        m_fHeadAngle = 0;
        trans_HoldedOne.SetParent(PlayerManager.pData.myTransJaw);
        dinoHandler.isCaught = true;
        trans_HoldedOne.localPosition = new Vector3(posCatching[GameManager.m_DinoTypes[dinoHandler.m_iDinoType], 0],
            posCatching[GameManager.m_DinoTypes[dinoHandler.m_iDinoType], 1], posCatching[GameManager.m_DinoTypes[dinoHandler.m_iDinoType], 2]);
        trans_HoldedOne.localRotation = Quaternion.Euler(posCatching[GameManager.m_DinoTypes[dinoHandler.m_iDinoType], 3],
            posCatching[GameManager.m_DinoTypes[dinoHandler.m_iDinoType], 4], posCatching[GameManager.m_DinoTypes[dinoHandler.m_iDinoType], 5]);
        isCharging = false;
        PlayerManager.pData.isCatching = true;
    }
    /// <summary>
    /// Lerp and Slerp with t = 1 reapply the row's pose exactly every frame. If the lookup throws,
    /// the hold is abandoned and the bite ends.
    /// </summary>
    private void Do_Hold()
    {
        try
        {
            if (obj_HoldedOne != null)
            {
                trans_HoldedOne.localPosition = Vector3.Lerp(trans_HoldedOne.localPosition, new Vector3(
                    posCatching[GameManager.m_DinoTypes[dinoHandler.m_iDinoType], 0], posCatching[GameManager.m_DinoTypes[dinoHandler.m_iDinoType], 1],
                    posCatching[GameManager.m_DinoTypes[dinoHandler.m_iDinoType], 2]), 1f);
                trans_HoldedOne.localRotation = Quaternion.Slerp(trans_HoldedOne.localRotation, Quaternion.Euler(
                    posCatching[GameManager.m_DinoTypes[dinoHandler.m_iDinoType], 3], posCatching[GameManager.m_DinoTypes[dinoHandler.m_iDinoType], 4],
                    posCatching[GameManager.m_DinoTypes[dinoHandler.m_iDinoType], 5]), 1f);
                return;
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning("Lost lifting game: " + ex);
            PlayerManager.pData.isCatching = false;
            End_Bite();
        }
    }

    /// <summary>
    /// isCatching is still true during the kill, so Set_DamageToDino heals half the prey's
    /// m_fHealth and Check_GameHealth skips its own heal. isCatching is cleared before End_Bite
    /// because End_Bite returns early while it is set.
    /// </summary>
    public void End_Hold()
    {
        if (obj_HoldedOne != null)
        {
            Set_DamageToDino(dinoHandler.m_fHP + 1, -1);
            trans_HoldedOne.SetParent(null);
        }
        else
        {
            Debug.LogWarning("holding error: object is null");
        }
        PlayerManager.pData.isCatching = false;
        End_Bite();
    }

    /// <summary>
    /// Damage is a random 0.5 to 1.5 times the attack plus 2 per shock level. With attack 30, level
    /// 2 and weight 0.8, that is 27.2, shown as 27. An invincible player deals HP + 1.
    /// Check_GameHealth then handles any kill.
    /// </summary>
    void Set_ShockWaveDamage(GameObject _obj)
    {
        DinoHandler shockedDino = _obj.GetComponent<DinoHandler>();
        if (shockedDino.m_fHP <= 0f)
        {
            return;
        }
        float randomWeight = UnityEngine.Random.Range(0.5f, 1.5f);
        float damageTotal = randomWeight * (m_fDamage + 2 * GameManager.savedGame.Level_Skill_Shock);

        if (PlayerManager.pData.isInvincible)
        {
            damageTotal = shockedDino.m_fHP + 1;
        }
        shockedDino.m_fHP -= damageTotal;
        int colorIdx = -1;
        if (shockedDino.m_fHP <= 0f)
        {
            colorIdx = 0;
        }
        else if (randomWeight > 1.5f)
        {
            colorIdx = -1;
        }
        set_DamageDigits(_obj.transform, colorIdx, (int)damageTotal, 2, shockedDino.m_vAlarmPos, true, m_iComboCount);
        Check_GameHealth(shockedDino);
    }

    /// <summary>
    /// A damage of 0, as sent by Set_DinoHandler, only shows or refreshes the health panel.
    /// Otherwise the damage is scaled, applied and shown, and Check_GameHealth handles the result.
    /// </summary>
    private void Set_DamageToDino(float damage, int txtIdx)
    {
        if (!panel_GameHealth.activeSelf || isTargetChanged)
        {
            if (dinoHandler.m_fHP > 0f)
            {
                panel_GameHealth.SetActive(true);
                set_GameHealth(dinoHandler.m_iDinoType, dinoHandler.m_iLevel, dinoHandler.m_fHealth);
                set_GameHealthBar(dinoHandler.m_fHP);
                if (isTargetChanged)
                {
                    isTargetChanged = false;
                }
            }
            else if (isCharging)
            {
                End_Bite();
                Debug.Log("End bite because there is no game to kill.");
                return;
            }
        }
        if (damage.Equals(0))
        {
            return;
        }
        // While holding prey, or while invincible and below full health, the player heals half the
        // target's m_fHealth and the damage passes through unscaled.
        if (PlayerManager.pData.isCatching)
        {
            m_fHP += dinoHandler.m_fHealth * 0.5f;
            set_DamageDigits(PlayerManager.pData.myTransform, -1, (int)(-dinoHandler.m_fHealth * 0.5f), 5, m_vAlarmPos, false, m_iComboCount);
            eff_Heal.SetActive(true);
        }
        else if (PlayerManager.pData.isInvincible)
        {
            if (m_fHP < GameManager.savedGame.Health)
            {
                m_fHP += dinoHandler.m_fHealth * 0.5f;
                set_DamageDigits(PlayerManager.pData.myTransform, -1, (int)(-dinoHandler.m_fHealth * 0.5f), 5, m_vAlarmPos, false, m_iComboCount);
                eff_Heal.SetActive(true);
            }
        }
        else
        {
            // Falloff uses the squared distance against the target's reach. Past the reach the
            // damage is 0. From 75% to 100% it is ×0.5 to 0.7, and from 50% to 75% it is ×0.75 to
            // 0.95.
            float randomDamage = UnityEngine.Random.Range(0f, 100f);
            if (m_fDistance > dinoHandler.m_fAttackRange)
            {
                damage = 0;
            }
            else if (m_fDistance > dinoHandler.m_fAttackRange * 0.75f)
            {
                damage *= 0.5f + randomDamage * 0.002f;
            }
            else if (m_fDistance > dinoHandler.m_fAttackRange * 0.5f)
            {
                damage *= 0.75f + randomDamage * 0.002f;
            }
            if (m_fDistance <= dinoHandler.m_fAttackRange * 0.5f)
            {
                // Within half reach, a roll below 10 is a critical at ×1.5 to 1.6 that also makes
                // class 0 or 2 targets run action 4 if it is not lethal. Other rolls give ×1.25 to
                // 1.65.
                if (randomDamage < 10f)
                {
                    damage *= 1.5f + randomDamage * 0.01f;
                    if (dinoHandler.m_fHP > damage)
                    {
                        txtIdx = 1;
                        if (dinoHandler.itsClass.Equals(0) || dinoHandler.itsClass.Equals(2))
                        {
                            dinoHandler.Set_ThisAction(4, false);
                        }
                    }
                }
                else
                {
                    damage *= 1.25f + randomDamage * 0.004f;
                }
            }
            else if (randomDamage * randomDamage < dinoHandler.m_fAttackRange + m_fDistance || damage < 1f)
            {
                damage = 0f;
                txtIdx = 2;
            }
        }

        if (damage > 0f)
        {
            // Each hit after the first adds 10% per extra hit, so the third hit of 30 becomes 36.
            m_iComboCount++;
            if (m_iComboCount > 1)
            {
                damage += damage * 0.1f * (m_iComboCount - 1);
            }
            // A charging hit first tries a grab. If the grab starts, no damage is dealt; otherwise
            // it deals 1.3× as a critical.
            if (isCharging)
            {
                isCharging = false;
                if (Determine_ActionHold())
                {
                    return;
                }
                damage *= 1.3f;
                txtIdx = 1;
                isBitten = true;
                if (dinoHandler.itsClass.Equals(0) || dinoHandler.itsClass.Equals(2))
                {
                    dinoHandler.Set_ThisAction(4, false);
                }
            }
            dinoHandler.m_fHP = dinoHandler.m_fHP - damage;
            if (dinoHandler.m_fHP <= 0f)
            {
                txtIdx = 0;
            }
            set_BloodEffect(PlayerManager.pData.myTransJaw);
            if (PlayerManager.pData.isSerialAttack && action_Attack.isAttack)
            {
                // Each landed combo hit heals 20 to 34, because the int Range excludes 35, plus 2
                // per combo level.
                int recover = UnityEngine.Random.Range(20, 35) + GameManager.savedGame.Level_Skill_Combo * 2;
                m_fHP += recover;
                set_DamageDigits(PlayerManager.pData.myTransform, -1, -recover, 5, m_vAlarmPos, false, m_iComboCount);
                eff_Heal.SetActive(true);
            }
        }
        else
        {
            m_iComboCount = 0;
            damage = 10000;
            if (isCharging)
            {
                isCharging = false;
                isBitten = true;
                Check_GameHealth(dinoHandler);
            }
        }
        // Numbers over the prey are skipped while it is held.
        if (!PlayerManager.pData.isCatching)
        {
            set_DamageDigits(trans_HoldedOne, txtIdx, (int)damage, 2, dinoHandler.m_vAlarmPos, true, m_iComboCount);
        }
        Check_GameHealth(dinoHandler);
    }

    /// <summary>
    /// Returns false without effect outside PLAY or while the player is busy. Any other item index
    /// still returns true. Eggs and mushrooms both start a 2 s EAT facing the item.
    /// </summary>
    public bool Get_Item(GameManager.ITEM_IDX itemIndex, Vector3 itemPos)
    {
        if (!GameManager.m_iGameState.Equals(GameManager.GAME_STATE.PLAY))
        {
            return false;
        }
        if (!PlayerManager.pData.isAttackable)
        {
            return false;
        }
        if (!Is_ButtonUsable())
        {
            return false;
        }

        switch (itemIndex)
        {
            case GameManager.ITEM_IDX.JEWEL:
                UISoundManager.play_UISound(UISoundManager.UISOUND_IDX.GETITEM);
                eff_Jewel.SetActive(true);
                eff_TextEffect.SetActive(true);
                set_TextEffect(2);
                // The jewel count is saved to storage at once.
                GameManager.savedGame.Jewel++;
                inGameManager.Set_Jewel(1);
                GameManager.SaveGame();
                break;
            case GameManager.ITEM_IDX.EGGS:
                UISoundManager.play_UISound(UISoundManager.UISOUND_IDX.TADA);
                m_fHP += m_fEggsValue;
                set_DamageDigits(PlayerManager.pData.myTransform, -1, (int)(-m_fEggsValue), 5, m_vAlarmPos, false, m_iComboCount);
                eff_Heal.SetActive(true);
                eff_TextEffect.SetActive(true);
                set_TextEffect(0);
                m_fTime_Eating = 2f;
                Set_MoveDirection(itemPos);
                Set_Action(GameManager.ACTION_IDX.EAT, 1);
                break;
            case GameManager.ITEM_IDX.MUSHROOM:
                UISoundManager.play_UISound(UISoundManager.UISOUND_IDX.TADA);
                PlayerManager.pData.isInvincible = true;
                inGameManager.Start_InvincibleColor();
                // A second mushroom while the panel is open restarts its timer through
                // Init_Invincible.
                if (panel_Invincible.activeSelf)
                {
                    panel_Invincible.GetComponent<UIInvincible>().Init_Invincible();
                }
                else
                {
                    panel_Invincible.SetActive(true);
                }
                eff_TextEffect.SetActive(true);
                set_TextEffect(1);
                m_fTime_Eating = 2f;
                Set_MoveDirection(itemPos);
                Set_Action(GameManager.ACTION_IDX.EAT, 1);
                break;
            default:
                break;
        }
        return true;
    }

    /// <summary>
    /// Yaw comes from atan2(x, z), Unity's convention with 0 along +z, and negatives are wrapped.
    /// Direction (1, 0, 0) gives 90 and (-1, 0, 0) gives 270. A destination equal to the position
    /// gives 0.
    /// </summary>
    private void Set_MoveDirection(Vector3 destination)
    {
        m_vMoveDirection = destination - PlayerManager.pData.myPosition;
        m_vMoveDirection.Normalize();
        m_fTargetAngle = Mathf.Atan2(m_vMoveDirection.x, m_vMoveDirection.z) * Mathf.Rad2Deg;
        if (m_fTargetAngle < 0f)
        {
            m_fTargetAngle += 360f;
        }
    }

    // ===================================================
    // Get Colliders
    // ===================================================

    private void OnCollisionEnter(Collision other)
    {
        // Only in PLAY and when no effect or meal is running. An object with the tag at index 2
        // becomes the target through Set_DinoHandler unless it already is; a dead one drops the
        // current target.
        if (!GameManager.m_iGameState.Equals(GameManager.GAME_STATE.PLAY))
        {
            return;
        }
        else if (PlayerManager.pData.isEffect || m_iActionIndex.Equals(GameManager.ACTION_IDX.EAT))
        {
            return;
        }
        obj_Collided = other.gameObject;
        if (obj_Collided.CompareTag(GameManager.tagStrings[2]))
        {
            if (obj_HoldedOne != null)
            {
                if (obj_Collided.GetInstanceID().Equals(obj_HoldedOne.GetInstanceID()))
                {
                    return;
                }
            }
            if (!Set_DinoHandler(obj_Collided))
            {
                Init_ActionAttack();
            }
        }
    }

    private void OnCollisionStay(Collision other)
    {
        if (!GameManager.m_iGameState.Equals(GameManager.GAME_STATE.PLAY))
        {
            return;
        }
        else if (PlayerManager.pData.isEffect || m_iActionIndex.Equals(GameManager.ACTION_IDX.EAT))
        {
            return;
        }
        obj_Collided = other.gameObject;
        if (obj_Collided.CompareTag(GameManager.tagStrings[3]))
        {
            // Objects with the tag at index 3 push the body away from them at rate 10, and those
            // with the tag at index 2 at rate 3. isMovable = false makes the next movement step
            // skip so the push is not undone.
            isMovable = false;
            m_vMoveDirection = PlayerManager.pData.myTransJaw.position - obj_Collided.transform.position;
            m_vMoveDirection.Normalize();
            m_vTargetPosition = m_vMoveDirection + PlayerManager.pData.myPosition;
            m_vTargetPosition.y = TerrainManager.get_MyHeight.Invoke(m_vTargetPosition) + m_fOffsetY;
            PlayerManager.pData.myPosition = Vector3.Lerp(PlayerManager.pData.myPosition, m_vTargetPosition, 10f * GameManager.m_fDeltaTime);
            return;
        }
        if (obj_Collided.CompareTag(GameManager.tagStrings[2]))
        {
            isMovable = false;
            m_vMoveDirection = PlayerManager.pData.myTransJaw.position - obj_Collided.transform.position;
            m_vMoveDirection.Normalize();
            m_vTargetPosition = m_vMoveDirection + PlayerManager.pData.myPosition;
            m_vTargetPosition.y = TerrainManager.get_MyHeight.Invoke(m_vTargetPosition) + m_fOffsetY;
            PlayerManager.pData.myPosition = Vector3.Lerp(PlayerManager.pData.myPosition, m_vTargetPosition, 3f * GameManager.m_fDeltaTime);
        }
    }

    /// <summary>
    /// Starts a run in START state with counters and flags reset. Assigning isEffect clears all
    /// four effect flags. The roar action plays, and Update turns START into PLAY after 1.8 s.
    /// isRoaring stays false here, so Set_Action is not blocked.
    /// </summary>
    public void Set_Start()
    {
        page_InGame.SetActive(true);
        PlayerManager.pData.isStarting = true;
        PlayerManager.pData.isContinued = false;
        GameManager.Set_GameState(GameManager.GAME_STATE.START);
        GameManager.savedGame.Kill = 0;
        GameManager.savedGame.PlayTime = 0;
        panel_GameHealth.SetActive(false);
        if (panel_Invincible.activeSelf)
        {
            panel_Invincible.SetActive(false);
        }
        PlayerManager.pData.isInvincible = false;
        PlayerManager.pData.isEffect = false;
        isCharging = false;
        isDodgeable = true;
        isMoving = false;
        PlayerManager.pData.m_iExpCurrent = 0;
        m_iCount_Continue = 0;
        m_fHeadAngle = 0;
        m_iComboCount = 0;
        Set_Action(GameManager.ACTION_IDX.ROAR, 0);
    }

    /// <summary>
    /// Puts the game into READY with full HP, no target and the idle action, then signals the baby
    /// hook if one is set.
    /// </summary>
    public void Set_Ready()
    {
        GameManager.Set_GameState(GameManager.GAME_STATE.READY);
        m_fHP = GameManager.savedGame.Health;
        Init_ActionAttack();
        Set_Action(GameManager.ACTION_IDX.IDLE, 0);
        m_fHP = GameManager.savedGame.Health;
        m_fHeadAngle = 0;
        if (set_BabyReady != null)
        {
            set_BabyReady();
        }
    }

    /// <summary>
    /// Every 0.5 s it drains HP unless the player is invincible or an effect is running. Running
    /// with a depreciation of 0.5 costs 1.5 per tick, 3 per second. It also caps HP at the saved
    /// maximum and updates the bar.
    /// </summary>
    private IEnumerator<float> Check_Health()
    {
        while (GameManager.m_iGameState.Equals(GameManager.GAME_STATE.PLAY) || GameManager.m_iGameState.Equals(GameManager.GAME_STATE.COUNTWAIT))
        {
            if (!PlayerManager.pData.isInvincible && !PlayerManager.pData.isEffect)
            {
                if (m_iActionIndex.Equals(GameManager.ACTION_IDX.IDLE))
                {
                    m_fHP -= m_fHealthDepreciation;
                }
                else if (m_iActionIndex.Equals(GameManager.ACTION_IDX.MOVE))
                {
                    if (m_Animator.GetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.MOVEINDEX]).Equals(0))
                    {
                        m_fHP -= m_fHealthDepreciation * 2f;
                    }
                    else
                    {
                        m_fHP -= m_fHealthDepreciation * 3f;
                    }
                }
                // Death waits while eating. Otherwise HP is clamped to 0, the die action plays,
                // and the loop breaks, so Continue_Yes has to start this coroutine again.
                if (m_fHP <= 0f && !m_iActionIndex.Equals(GameManager.ACTION_IDX.EAT))
                {
                    m_fHP = 0f;
                    Set_Action(GameManager.ACTION_IDX.DIE, 0);
                    isStick = false;
                    m_StickTransform.localPosition = new Vector2(0, 0);
                    Set_PopupContinue();
                    PlayerManager.pData.isFight = false;
                    inGameManager.Set_HealthBar(0f);
                    break;
                }
            }
            if (m_fHP > GameManager.savedGame.Health)
            {
                m_fHP = GameManager.savedGame.Health;
            }
            inGameManager.Set_HealthBar(m_fHP);
            yield return Timing.WaitForSeconds(0.5f);
        }
        yield break;
    }

    public void Set_GameOver()
    {
        Debug.Log("====>Set_GameOver");
        // When the stored GAMETYPE matches, a static method on an Android Java class is called
        // with a key chosen from the stored PHONE value. The using block disposes the class
        // handle.
        if (PlayerPrefs.GetString("GAMETYPE") == "AD")    // 如果是广告组， 那么game over的时候就播放广告
        {
            string gapTypeKey = "native";

            if (PlayerPrefs.GetString("PHONE") == "OPPO" || PlayerPrefs.GetString("PHONE") == "4399")
            {
                gapTypeKey = "native";
            }
            if (PlayerPrefs.GetString("PHONE") == "VIVO" || PlayerPrefs.GetString("PHONE") == "XIAOMI")
            {
                gapTypeKey = "interstitial";
            }
            //从次， key需要自适应 native和interstitial
            using (AndroidJavaClass jc = new AndroidJavaClass("edu.Ka"))
            {
                jc.CallStatic("showKds", gapTypeKey, 6);
            }
        }

        inGameManager.Set_InGameResult();
        panel_GameOver.SetActive(true);
        GameManager.Set_GameState(GameManager.GAME_STATE.GAMEOVER);
    }

    /// <summary>
    /// More than two continues used leads straight to game over. Otherwise the continue popup opens
    /// with the target dropped and all effects cleared.
    /// </summary>
    public void Set_PopupContinue()
    {
        m_fHeadAngle = 0;
        Init_ActionAttack();
        PlayerManager.pData.isEffect = false;
        isCharging = false;
        if (m_iCount_Continue > 2)
        {
            Set_GameOver();
            return;
        }
        pop_AskContinue.SetActive(true);
        GameManager.Set_Popup(GameManager.POPUP_IDX.ASKCONTINUE);
    }

    /// <summary>
    /// The flag path and the paid path restore the player the same way: full HP, idle, COUNTWAIT,
    /// level pose on the ground, skill buttons reset, and health polling restarted.
    /// </summary>
    public bool Continue_Yes(bool isJewel)
    {
        if (PlayerManager.isAd)//游戏内视频产生的
        {
            UISoundManager.play_UISound(UISoundManager.UISOUND_IDX.LEVELUP);
            
            PlayerManager.isAd = false;
            m_iCount_Continue++;

            m_fHP = GameManager.savedGame.Health;
            Set_Action(GameManager.ACTION_IDX.IDLE, 0);
            GameManager.Set_GameState(GameManager.GAME_STATE.COUNTWAIT);
            GameManager.Set_Popup(GameManager.POPUP_IDX.COUNTWAIT);
            PlayerManager.pData.myRotation = Quaternion.Euler(0, PlayerManager.pData.myTransform.eulerAngles.y, 0);
            PlayerManager.pData.myPosition = new Vector3(PlayerManager.pData.myPosition.x,
                                                TerrainManager.get_MyHeight.Invoke(PlayerManager.pData.myPosition) + m_fOffsetY, PlayerManager.pData.myPosition.z);
            set_RoarButton(0f);
            set_ComboButton(0f);
            set_JumpButton(0f);
            if (set_BabyReady != null)
            {
                set_BabyReady();
            }
            Timing.RunCoroutine(Check_Health());    // timing plugin

            return true;
        }

        // A jewel continue costs its own number: the first costs 1, the second 2, the third 3.
        // With isJewel false the check is skipped and nothing is charged.
        if (!isJewel || GameManager.savedGame.Jewel >= m_iCount_Continue + 1)  // Continue: 1 jewel
        {
            UISoundManager.play_UISound(UISoundManager.UISOUND_IDX.LEVELUP);

            m_iCount_Continue++;
            if (isJewel)
            {
                GameManager.savedGame.Jewel -= m_iCount_Continue;
            }

            m_fHP = GameManager.savedGame.Health;
            Set_Action(GameManager.ACTION_IDX.IDLE, 0);
            GameManager.Set_GameState(GameManager.GAME_STATE.COUNTWAIT);
            GameManager.Set_Popup(GameManager.POPUP_IDX.COUNTWAIT);
            PlayerManager.pData.myRotation = Quaternion.Euler(0, PlayerManager.pData.myTransform.eulerAngles.y, 0);
            PlayerManager.pData.myPosition = new Vector3(PlayerManager.pData.myPosition.x, 
                                                TerrainManager.get_MyHeight.Invoke(PlayerManager.pData.myPosition) + m_fOffsetY, PlayerManager.pData.myPosition.z);
            set_RoarButton(0f);
            set_ComboButton(0f);
            set_JumpButton(0f);
            if (set_BabyReady != null)
            {
                set_BabyReady();
            }
            Timing.RunCoroutine(Check_Health());    // timing plugin

            return true;
        }

        // When jewels fall short, the popup closes, the jewel shop opens, and false is returned.
        GameManager.Set_Popup(GameManager.POPUP_IDX.NONE);	// Close AskContinue popup																 
        GameObject.Find("UI Manager").GetComponent<UIManager>().Open_PopBuyJewel();	// Buy Jewel popup
        Debug.Log("Insufficient Jewel");
        return false;
    }

    public void Continue_No()
    {
        UISoundManager.play_UISound(UISoundManager.UISOUND_IDX.SHOO);
        pop_AskContinue.GetComponent<ClosePopup>().Pop_Disappear();
        Set_GameOver();
    }

    /// <summary>
    /// Every 0.1 s it refreshes the squared jaw-to-target distance, unless jumping or holding. A
    /// live target more than 25 units away, outside a combo, is dropped and its panel hidden.
    /// </summary>
    private IEnumerator<float> Check_Enemy()
    {
        while (GameManager.m_iGameState.Equals(GameManager.GAME_STATE.PLAY) || GameManager.m_iGameState.Equals(GameManager.GAME_STATE.COUNTWAIT))
        {
            if (obj_HoldedOne != null)
            {
                if (!PlayerManager.pData.isJumping && !PlayerManager.pData.isCatching)
                {
                    m_fDistance = new Vector2(PlayerManager.pData.myTransJaw.position.x - trans_HoldedOne.position.x,
                        PlayerManager.pData.myTransJaw.position.z - trans_HoldedOne.position.z).sqrMagnitude;
                    if (!PlayerManager.pData.isSerialAttack && m_fDistance > 625 && dinoHandler.m_fHP > 0)
                    {
                        panel_GameHealth.SetActive(false);
                        Init_ActionAttack();
                    }
                }
            }
            Check_Mark();
            yield return Timing.WaitForSeconds(0.1f);
        }
        yield break;
    }
    /// <summary>
    /// The alarm mark is hidden once the game leaves PLAY or the HIT bool is off; otherwise it
    /// faces the camera.
    /// </summary>
    private void Check_Mark()
    {
        if (!sr_Mark.enabled)
        {
            return;
        }
        if (!GameManager.m_iGameState.Equals(GameManager.GAME_STATE.PLAY) || !m_Animator.GetBool(GameManager.m_AnimHashes[GameManager.ANIM_IDX.HIT]))
        {
            sr_Mark.enabled = false;
            return;
        }
        sr_Mark.transform.rotation = FollowTarget.cameraInfo.myRotation;
    }

    /// <summary>
    /// Updates the bar when the handler is the current target. The first time a dead handler is
    /// still isAlive, it scores the quest, kill, experience, score and coins. The 30% max-health
    /// heal applies on every call with a dead handler outside a hold or combo.
    /// </summary>
    public void Check_GameHealth(DinoHandler _Handler)
    {
        if (obj_HoldedOne != null)
        {
            if (_Handler.gameObject.GetInstanceID().Equals(obj_HoldedOne.GetInstanceID()))
            {
                set_GameHealthBar(dinoHandler.m_fHP);
            }
        }
        if (_Handler.m_fHP <= 0f)
        {
            if (_Handler.isAlive)
            {
                _Handler.m_fHP = 0f;
                check_Quest(_Handler.m_iDinoType);
                if (!PlayerManager.pData.isSerialAttack && !PlayerManager.pData.isCatching && !PlayerManager.pData.isJumping && !m_iActionIndex.Equals(GameManager.ACTION_IDX.EAT))
                {
                    m_Animator.SetInteger(GameManager.m_AnimHashes[GameManager.ANIM_IDX.BITEINDEX], 0);
                    Init_ActionAttack();
                }
                GameManager.savedGame.Kill++;
                // Integer division: base 22 at level 5 gives 22 + 110/10 = 33 experience.
                PlayerManager.pData.m_iExpCurrent += killPoints[GameManager.m_DinoTypes[_Handler.m_iDinoType], 0] + killPoints[GameManager.m_DinoTypes[_Handler.m_iDinoType], 0] * _Handler.m_iLevel / 10;
                inGameManager.Set_ExpCurrent(PlayerManager.pData.m_iExpCurrent);
                inGameManager.Set_Score(killPoints[GameManager.m_DinoTypes[_Handler.m_iDinoType], 1] + killPoints[GameManager.m_DinoTypes[_Handler.m_iDinoType], 1] * _Handler.m_iLevel / 10);
                inGameManager.Set_Coin(killPoints[GameManager.m_DinoTypes[_Handler.m_iDinoType], 2] + killPoints[GameManager.m_DinoTypes[_Handler.m_iDinoType], 2] * _Handler.m_iLevel / 10);
            }
            if (!PlayerManager.pData.isCatching && !PlayerManager.pData.isSerialAttack)
            {
                // ♥ heal by killing a dinoasaur.
                m_fHP += _Handler.m_fHealth * 0.3f;
                set_DamageDigits(PlayerManager.pData.myTransform, -1, (int)(-_Handler.m_fHealth * 0.3f), 5, m_vAlarmPos, false, m_iComboCount);
                eff_Heal.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Returns false when the hit is ignored or fatal, and true after showing the damage. A fatal
    /// hit leaves HP at 0 for Check_Health to turn into death on its next tick.
    /// </summary>
    public bool Get_DamageFromDino(float damage, float range, float distance, Vector3 jawPosition, bool _critical)
    {
        if (PlayerManager.pData.isEffect || PlayerManager.pData.isDodging || PlayerManager.pData.isInvincible || PlayerManager.pData.isShockwave
          || m_iActionIndex.Equals(GameManager.ACTION_IDX.ROAR) || m_iActionIndex.Equals(GameManager.ACTION_IDX.EAT))
        {
            return false;
        }
        if (m_fHP <= 0f)
        {
            return false;
        }
        bool isCritical = false;
        float randomDamage = UnityEngine.Random.Range(0f, 100f);
        int txtIdx = -1;
        // Within half reach, a critical needs _critical and a roll below 20, and deals ×2 to 2.2.
        // Otherwise the damage is ×1.3 to 1.7: 10 damage with roll 50 becomes 15.
        if (distance <= range * 0.5f)
        {
            if (_critical && randomDamage < 20f)
            {
                damage *= 2f + randomDamage * 0.01f;
                if (damage < m_fHP)
                {
                    txtIdx = 1;
                    isCritical = true;
                }
            }
            else
            {
                damage *= 1.3f + randomDamage * 0.004f;
            }
        }
        else
        {
            // Outside half reach the falloff and miss chance match those in Set_DamageToDino.
            if (distance > range)
            {
                damage = 0;
            }
            else if (distance > range * 0.75f)
            {
                damage *= 0.5f + randomDamage * 0.002f;
            }
            else if (distance > range * 0.5f)
            {
                damage *= 0.75f + randomDamage * 0.002f;
            }
            if (randomDamage * randomDamage < range + distance || damage < 1f)
            {
                damage = 0f;
                txtIdx = 2;
            }
        }
        if (damage > 0f)
        {
            if (!isDodgeable)
            {
                isDodgeable = true;
            }
            if (damage >= m_fHP)
            {
                txtIdx = 0;
            }
            // A non-lethal critical stuns the player for 3 s and shows the alarm mark.
            if (isCritical)
            {
                Set_Action(GameManager.ACTION_IDX.HIT, 0);
                sr_Mark.enabled = true;
            }
        }
        m_fHP -= damage;
        if (m_fHP <= 0f)
        {
            m_fHP = 0f;
            damage = 10000;
            return false;
        }
        set_DamageDigits(PlayerManager.pData.myTransform, txtIdx, (int)damage, 4, m_vAlarmPos, false, m_iComboCount);
        return true;
    }

    public bool Get_HP()
    {
        if (m_fHP <= 0f)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the target only while fighting and not holding it, otherwise null.
    /// </summary>
    public GameObject Get_AttackedOne()
    {
        if (!PlayerManager.pData.isFight || PlayerManager.pData.isCatching)
        {
            return null;
        }
        return obj_HoldedOne;
    }

    /// <summary>
    /// Does nothing while charging, jumping or roaring, so those flows keep their target. Otherwise
    /// it drops the target and empties the health bar, leaving dinoHandler as it was.
    /// </summary>
    private void Init_ActionAttack()
    {
        if (isCharging || PlayerManager.pData.isJumping || isRoaring)
        {
            return;
        }
        m_fHeadAngle = 0;
        PlayerManager.pData.isAttack = false;
        PlayerManager.pData.isFight = false;
        action_Attack.isAttack = false;
        obj_HoldedOne = null;
        set_GameHealthBar(0f);
    }

    /// <summary>
    /// During a jump or roar it returns true and changes nothing. A null or dead object returns
    /// false and drops the current target unless a combo is running. A new live target disarms
    /// dodging and shows its health panel through a zero-damage call.
    /// </summary>
    public bool Set_DinoHandler(GameObject obj)
    {
        if (PlayerManager.pData.isJumping || PlayerManager.pData.isRoar)
        {
            return true;
        }
        if (obj != null)
        {
            PlayerManager.pData.isFight = true;
            isTargetChanged = true;
            if (obj_HoldedOne != null)
            {
                if (obj.GetInstanceID().Equals(obj_HoldedOne.GetInstanceID()))
                {
                    isTargetChanged = false;
                    return true;
                }
            }
            dinoHandler = obj.GetComponent<DinoHandler>();
            if (dinoHandler.m_fHP <= 0f)
            {
                if (!PlayerManager.pData.isSerialAttack)
                {
                    Init_ActionAttack();
                }
                return false;
            }
            isDodgeable = false;
            obj_HoldedOne = obj;
            trans_HoldedOne = obj_HoldedOne.transform;
            Set_DamageToDino(0f, -1);
            return true;
        }
        if (!PlayerManager.pData.isSerialAttack)
        {
            Init_ActionAttack();
        }
        return false;
    }

    /// <summary>
    /// Only sets the flag. Get_UserInput turns it into a bite on its next PLAY frame.
    /// </summary>
    public void Button_Attack()
    {
        if (Is_ButtonUsable())
        {
            PlayerManager.pData.isAttack = true;
        }
    }

    public void Button_Jump()
    {
        if (!Is_ButtonUsable())
        {
            return;
        }
        if (!set_JumpButton(PlayerManager.m_fShockWait))
        {
            return;
        }
        isCharging = false;
        Init_ActionAttack();
        isMoving = false;
        // isJumping is set after Set_Action because Set_Action ignores calls while it is true.
        Set_Action(GameManager.ACTION_IDX.BITE, 5);
        PlayerManager.pData.isJumping = true;
    }

    /// <summary>
    /// Starts a combo, which Do_PlayerAction then runs step by step.
    /// </summary>
    public void Button_ComboAttack()
    {
        if (!Is_ButtonUsable())
        {
            return;
        }
        if (!set_ComboButton(PlayerManager.m_fComboWait))
        {
            return;
        }
        isCharging = false;
        eff_SerialAttack.SetActive(true);
        PlayerManager.pData.isAttack = true;
        PlayerManager.pData.isSerialAttack = true;
        m_iComboAttackCount = 0;
        if (!eff_SerialAttack.activeSelf)
        {
            eff_SerialAttack.SetActive(true);
        }
    }

    public void Button_Roar()
    {
        if (!Is_ButtonUsable())
        {
            return;
        }
        if (m_iActionIndex.Equals(GameManager.ACTION_IDX.ROAR))
        {
            return;
        }
        if (!set_RoarButton(PlayerManager.m_fRoarWait))
        {
            return;
        }
        isCharging = false;
        Init_ActionAttack();
        isStick = isArrowKey = false;
        isMoving = false;
        // The action is set before isRoaring because Set_Action is blocked while isRoaring is
        // true. Input is cleared so the player stands still.
        Set_Action(GameManager.ACTION_IDX.ROAR, 0);
        isRoaring = true;
        Timing.RunCoroutine(Set_Roar());
    }

    /// <summary>
    /// pData.isRoar turns on 0.9 s into the roar. From then until Update ends the roar at 1.5 s,
    /// isEffect blocks incoming damage and new targets.
    /// </summary>
    private IEnumerator<float> Set_Roar()
    {
        yield return Timing.WaitForSeconds(0.9f);
        PlayerManager.pData.isRoar = true;
        yield break;
    }

    /// <summary>
    /// Buttons work only in PLAY, while alive and while not busy. After eating they work again once
    /// m_fTime_Action reaches m_fTime_Eating.
    /// </summary>
    private bool Is_ButtonUsable()
    {
        if (!GameManager.m_iGameState.Equals(GameManager.GAME_STATE.PLAY))
        {
            return false;
        }
        if (m_fHP <= 0f)
        {
            return false;
        }
        if (isCharging || PlayerManager.pData.isSerialAttack || PlayerManager.pData.isJumping || !PlayerManager.pData.isAttackable)
        {
            return false;
        }
        if (m_iActionIndex.Equals(GameManager.ACTION_IDX.ROAR) || m_iActionIndex.Equals(GameManager.ACTION_IDX.BITE) 
            || m_iActionIndex.Equals(GameManager.ACTION_IDX.HIT) 
            || (m_iActionIndex.Equals(GameManager.ACTION_IDX.EAT) && m_fTime_Action < m_fTime_Eating))
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Adds one second of play time per second while no popup is open, running in the LateUpdate
    /// segment.
    /// </summary>
    private IEnumerator<float> Count_PlayTime()
    {
        while (GameManager.m_iGameState.Equals(GameManager.GAME_STATE.PLAY) || GameManager.m_iGameState.Equals(GameManager.GAME_STATE.COUNTWAIT))
        {
            if (GameManager.m_iPopupIndex.Equals(GameManager.POPUP_IDX.NONE))
            {
                GameManager.savedGame.PlayTime++;
            }
            yield return Timing.WaitForSeconds(1f);
        }
        yield break;
    }

    /// <summary>
    /// Every 0.3 s it fires a splash while moving where the ground height is below 1.
    /// </summary>
    private IEnumerator<float> Set_WaterStep()
    {
        while (Application.isPlaying)
        {
            if (isMoving && TerrainManager.get_MyHeight.Invoke(PlayerManager.pData.myPosition) < 1f)
            {
                set_WaterStep();
            }
            yield return Timing.WaitForSeconds(0.3f);
        }
        yield break;
    }
}

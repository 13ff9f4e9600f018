/*
 * Holds the game's shared static state: saved progress, the game state and open popup, this
 * frame's delta time, fonts, animator hashes and the creature table rows. Awake fills it from
 * PlayerPrefs and the inspector fields, so scripts that read savedGame, gData or the hash tables
 * depend on it having run. Set_GameState moves the state machine, and entering COUNTWAIT starts a
 * three-second wait that returns to PLAY. Set_Popup hides the previous popup when another index is
 * set but never shows the new one.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;

public class GameManager : MonoBehaviour
{
    public enum GAME_STATE { OPENING, READY, START, PLAY, COUNTWAIT, GAMEOVER }
    public enum POPUP_IDX { NONE, NOGOLD, NOJEWEL, ADREWARD, FAILEDREWARD, ADREMAIN, ASKCONTINUE, COUNTWAIT }
    public enum ACTION_IDX { IDLE, MOVE, BITE, DIE, EAT, ROAR, HOLD, HIT, DODGE }
    // The names double as the animator parameter names.
    public enum ANIM_IDX { MOVE, MOVEINDEX, BITE, BITEINDEX, DIE, EAT, ROAR, HOLD, HIT, DODGE }
    public enum DINO_IDX { MAIASAURA, VELOCIRAPTOR, PARASAUROLOPHUS, COMPSOGNATHUS, ICHTHYOSTEGA, OVIRAPTOR, PTERANODON }
    public enum ITEM_IDX { JEWEL, EGGS, MUSHROOM }

    [System.Serializable]
    public class SavedGame
    {
        public int Level, Jewel, Kill, PlayTime;
        public int Level_Skill_Cry, Level_Skill_Combo, Level_Skill_Shock, Level_Item_Meat, Level_Item_Multi, Level_Item_Bone;
        public float Health, Attack, Speed;
        public bool isRewarded;
        /// <summary>
        /// Kept as a round-trip "o" string, as JsonUtility serializes strings but not DateTime; a
        /// new save starts at DateTime.MinValue.
        /// </summary>
        public string RewardedTime = System.DateTime.MinValue.ToString("o");
    }

    public class GameData
    {
        public bool isFollowCam;
        public Vector3 m_vCameraAngle;
    }

    public static SavedGame savedGame;
    public static GameData gData;
    public static GAME_STATE m_iGameState;
    public static POPUP_IDX m_iPopupIndex;
    public static float m_fDeltaTime;
    public static Font[] myFonts;
    public static Dictionary<ANIM_IDX, int> m_AnimHashes;
    public static Dictionary<DINO_IDX, int> m_DinoTypes;
    public static string[] tagStrings = { "Player", "Item", "Dino", "Obstacle" };
    private static GameObject[] m_objPopups;

    // Two fonts by language; popup objects by POPUP_IDX (entries may be null).
    public Font[] fonts;
    public GameObject[] popups;

    private delegate void dlg_PopAskQuit();
    private dlg_PopAskQuit pop_AskQuit;

    void Awake()
    {
        string json = PlayerPrefs.GetString("SavedGame");
        // PlayerPrefs returns an empty string for an absent key, so a first run starts from a new
        // SavedGame with every field at its default.
        GameManager.savedGame = json.Equals("") ? new SavedGame() : JsonUtility.FromJson<SavedGame>(json);
        GameManager.gData = new GameData();
        // An absent key reads as 0, so follow-cam starts off.
        GameManager.gData.isFollowCam = PlayerPrefs.GetInt("FollowCam").Equals(1);
        GameManager.myFonts = fonts;
        GameManager.m_objPopups = popups;
        GameManager.m_iPopupIndex = POPUP_IDX.NONE;
        GameManager.m_AnimHashes = new Dictionary<ANIM_IDX, int>();
        foreach (ANIM_IDX anim in System.Enum.GetValues(typeof(ANIM_IDX)))
        {
            GameManager.m_AnimHashes[anim] = Animator.StringToHash(anim.ToString());
        }
        // Rows of PlayerManager's reward and catching tables.
        int[] rows = { 1, 3, 2, 4, 6, 11, 12 };
        GameManager.m_DinoTypes = new Dictionary<DINO_IDX, int>();
        foreach (DINO_IDX dino in System.Enum.GetValues(typeof(DINO_IDX)))
        {
            // One row per DINO_IDX value, by position: COMPSOGNATHUS (3) maps to row 4 and
            // PTERANODON (6) to 12; a new enum value needs a new entry in rows.
            GameManager.m_DinoTypes[dino] = rows[(int)dino];
        }
        // Page_Start has to be active when this runs, as GameObject.Find skips inactive objects.
        pop_AskQuit = GameObject.Find("Page_Start").GetComponent<StartManager>().Pop_AskQuit;
        GameManager.Set_GameState(GAME_STATE.READY);
    }

    void Update()
    {
        // Timers, effects and creature bites read this shared value rather than Time.deltaTime.
        GameManager.m_fDeltaTime = Time.deltaTime;
    }

    public static void SaveGame()
    {
        PlayerPrefs.SetString("SavedGame", JsonUtility.ToJson(GameManager.savedGame));
    }

    public static void Set_GameState(GAME_STATE state)
    {
        GameManager.m_iGameState = state;
        if (state.Equals(GAME_STATE.COUNTWAIT))
        {
            Timing.RunCoroutine(GameManager.Count_Wait());
        }
    }

    public static void Set_Popup(POPUP_IDX idx)
    {
        int before = (int)GameManager.m_iPopupIndex;
        // With NOGOLD open, setting NOJEWEL hides popups[1]; setting the same index again hides
        // nothing, and indexes past the array or with a null entry are skipped.
        if (!idx.Equals(GameManager.m_iPopupIndex) && before < GameManager.m_objPopups.Length && GameManager.m_objPopups[before] != null)
        {
            GameManager.m_objPopups[before].SetActive(false);
        }
        GameManager.m_iPopupIndex = idx;
    }

    public void Open_AskQuitPopup()
    {
        pop_AskQuit();
    }

    private static IEnumerator<float> Count_Wait()
    {
        yield return Timing.WaitForSeconds(3f);
        // Leaving COUNTWAIT meanwhile (game over, home) cancels the return to play.
        if (GameManager.m_iGameState.Equals(GAME_STATE.COUNTWAIT))
        {
            GameManager.Set_GameState(GAME_STATE.PLAY);
            GameManager.Set_Popup(POPUP_IDX.NONE);
        }
    }
}

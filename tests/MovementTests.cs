/*
 * Checks how level, stick, keys, camera and collisions move and turn the player, by driving the
 * scene through simulated frames. Hold feeds the same stick offset before each frame and returns
 * how far the player moved, so per-frame speeds can be read off directly. Replay reloads the scene
 * with either the follow camera switched on through PlayerPrefs or a fixed camera pose, then
 * starts a run with the stick down. Near puts dinosaur 0 three units ahead, bumps it and seeds
 * Random so its bite comes at a known time.
 */
using UnityEngine;
using Xunit;

public class MovementTests : SceneFixture
{
    static float Yaw => PlayerManager.pData.myTransform.eulerAngles.y;
    static Vector3 Knob => UiObject("Img_Joystick").transform.localPosition;

    /// <summary>
    /// Get_StickMove is called before each step so the offset is in place for that frame; the
    /// result is the total displacement, for example 5 frames at 0.2 give 1 unit.
    /// </summary>
    static Vector3 Hold(float x, float y, int frames)
    {
        Vector3 start = PlayerManager.pData.myPosition;
        for (int i = 0; i < frames; i++)
        {
            Scene.player.Get_StickMove(new Vector2(x, y));
            Host.Step();
        }
        return PlayerManager.pData.myPosition - start;
    }

    static void Replay(bool follow, Quaternion cameraRotation = default)
    {
        // The default scene is cleared and loaded again so the camera set-up is in place before
        // Host.Play starts it.
        Host.Clear();
        Scene.Load();
        if (follow)
        {
            // The follow camera is picked through a saved preference, set before Host.Play runs
            // the scene.
            PlayerPrefs.SetInt("FollowCam", 1);
        }
        else
        {
            Transform cameraTransform = GameObject.Find("Main Camera").transform;
            cameraTransform.position = new Vector3(0, 20, 30);
            cameraTransform.rotation = cameraRotation;
        }
        Host.Play();
        Host.Step();
        StartRun();
        Scene.player.Set_StickDown();
    }

    static DinoHandler Near(int seed)
    {
        DinoHandler dino = Scene.dinos[0];
        dino.transform.position = PlayerManager.pData.myPosition + new Vector3(0, 0, 3);
        Scene.player.SendMessage("OnCollisionEnter", new Collision(dino.gameObject));
        Random.InitState(seed);
        return dino;
    }

    [Fact]
    public void Stats_FollowTheLevel()
    {
        void CheckLevel(int level, float scale, bool isExtra1, bool isExtra2)
        {
            GameManager.savedGame.Level = level;
            Scene.player.Set_PlayerValues();
            Assert.Equal(scale, PlayerManager.pData.myTransform.localScale.y, 4);
            Assert.Equal(isExtra1, Scene.player.obj_Extra1.activeSelf);
            Assert.Equal(isExtra2, Scene.player.obj_Extra2.activeSelf);
        }
        // The scale grows by 0.05 a level (1.2 at 4, 1.25 at 5, 1.5 at 10) but is 2 at level 30;
        // the first extra object appears at 5 and the second at 10.
        CheckLevel(4, 1.2f, false, false);
        CheckLevel(5, 1.25f, true, false);
        CheckLevel(10, 1.5f, true, true);
        Assert.Equal(new[] { 300f, 30f, 21f }, new[] { GameManager.savedGame.Health, GameManager.savedGame.Attack, GameManager.savedGame.Speed });
        CheckLevel(30, 2f, true, true);
    }

    [Fact]
    public void StartRoar_LastsOnePoint8SecondsThenPlayRuns()
    {
        Host.Run(0.5f);
        Scene.Click("Page_Start/Panel_Buttons/Btn_Start");
        // Steps frame by frame until START so the roar's length is measured from its first frame.
        while (GameManager.m_iGameState != GameManager.GAME_STATE.START)
        {
            Host.Step();
        }
        Assert.Equal(GameManager.ACTION_IDX.ROAR, Scene.player.m_iActionIndex);
        // The roar still runs at 1.74 s and is over by 1.84 s, when the game enters PLAY.
        Host.Run(1.74f);
        Assert.Equal(GameManager.GAME_STATE.START, GameManager.m_iGameState);
        Host.Run(0.1f);
        Assert.Equal(GameManager.GAME_STATE.PLAY, GameManager.m_iGameState);
        Assert.Equal(GameManager.ACTION_IDX.IDLE, Scene.player.m_iActionIndex);
        Host.Run(1f);
        Assert.Equal(0.985f, HealthBar.fillAmount, 3);
        Assert.Equal(2, GameManager.savedGame.PlayTime);
    }

    [Fact]
    public void Stick_WalksRunsTurnsAndStops()
    {
        // The stick is refused before a run starts and accepted once the game is in play.
        Assert.False(Scene.player.Set_StickDown());
        StartRun();
        Assert.True(Scene.player.Set_StickDown());
        // An offset of 5 is too small to move the player, which stays IDLE.
        Hold(0, 5, 2);
        Assert.Equal(GameManager.ACTION_IDX.IDLE, Scene.player.m_iActionIndex);
        // An offset of 30 walks at 0.2 per frame and moves the knob to (0, 30, 0).
        Assert.Equal(1f, Hold(0, 30, 5).z, 4);
        Assert.Equal(GameManager.ACTION_IDX.MOVE, Scene.player.m_iActionIndex);
        Assert.Equal(new Vector3(0, 30, 0), Knob);
        Hold(0, 80, 1);
        // An offset of 80 runs at 0.4 per frame after its first frame, and the knob stops at 50.
        Assert.Equal(1.6f, Hold(0, 80, 4).z, 4);
        Assert.True(Knob == new Vector3(0, 50, 0));
        // 150 frames to the right give the player time to finish turning, after which it runs 0.4
        // per frame along +x.
        Hold(80, 0, 150);
        Assert.Equal(0.4f, Hold(80, 0, 1).x, 2);
        Scene.player.Set_StickUp();
        Host.Step();
        Assert.Equal(GameManager.ACTION_IDX.IDLE, Scene.player.m_iActionIndex);
        Assert.Equal(Vector3.zero, Knob);
    }

    [Fact]
    public void FollowCam_TurnsAtHalfSpeedAgainstTheBody()
    {
        Replay(true);
        Hold(80, 0, 1);
        // With the follow camera, 11 frames of stick to the right leave the yaw at 18 degrees.
        Hold(80, 0, 10);
        Assert.Equal(18f, Yaw, 2);
    }

    [Fact]
    public void Keys_RunTheDinoAndLettingGoStopsIt()
    {
        StartRun();
        Host.SetAxis("Horizontal", -1);
        Host.SetAxis("Vertical", 1);
        Host.Run(3f);
        Assert.Equal(GameManager.ACTION_IDX.MOVE, Scene.player.m_iActionIndex);
        // Keys move the knob as a stick would, 40 per axis; left and forward together set the yaw
        // to 315.
        Assert.Equal(new Vector3(-40, 40, 0), Knob);
        Assert.Equal(315f, Yaw, 0);
        Host.SetAxis("Horizontal", 0);
        Host.SetAxis("Vertical", 0);
        Host.Step();
        // The position is taken one frame after release, and z does not change over the next 0.2
        // s.
        Vector3 stopped = PlayerManager.pData.myPosition;
        Host.Run(0.2f);
        Assert.Equal(GameManager.ACTION_IDX.IDLE, Scene.player.m_iActionIndex);
        Assert.Equal(Vector3.zero, Knob);
        Assert.Equal(stopped.z, PlayerManager.pData.myPosition.z, 4);
    }

    [Fact]
    public void FollowCam_StickPulledBackDodgesABite()
    {
        Replay(true);
        // Seed 2 makes the dinosaur's bite start within 1.6 s, so the dodge is tried while it
        // bites.
        DinoHandler dino = Near(2);
        Host.Run(1.6f);
        Assert.True(dino.isBiting);
        Hold(0, -80, 2);
        Assert.Equal(GameManager.ACTION_IDX.DODGE, Scene.player.m_iActionIndex);
        Scene.player.Set_StickUp();
        // The stick is refused while the dodge runs.
        Assert.False(Scene.player.Set_StickDown());
    }

    [Fact]
    public void FollowCam_BackKeyDodgesABiteAndLeftKeyDoesNot()
    {
        Replay(true);
        Scene.player.Set_StickUp();
        DinoHandler dino = Near(2);
        Host.Run(1.6f);
        Assert.True(dino.isBiting);
        // The left key only moves the player; the back key dodges the bite.
        Host.SetAxis("Horizontal", -1);
        Host.Step();
        Assert.Equal(GameManager.ACTION_IDX.MOVE, Scene.player.m_iActionIndex);
        Host.SetAxis("Horizontal", 0);
        Host.SetAxis("Vertical", -1);
        Host.Step();
        Assert.Equal(GameManager.ACTION_IDX.DODGE, Scene.player.m_iActionIndex);
    }

    [Fact]
    public void Collisions_PushBackAndBlockOneMoveFrame()
    {
        StartRun();
        Scene.player.Set_StickDown();
        Hold(0, 80, 10);
        void Bump(GameObject obstacle, float pushBack)
        {
            // The obstacle is placed one unit in front of the jaw while the player runs at 0.4 per
            // frame.
            obstacle.transform.position = PlayerManager.pData.myTransJaw.position + Vector3.forward;
            float startZ = PlayerManager.pData.myPosition.z;
            Scene.player.SendMessage("OnCollisionStay", new Collision(obstacle));
            // A bump pushes the player back 0.2 from a rock and 0.06 from a dinosaur, and the next
            // move frame is blocked before running resumes at 0.4.
            Assert.Equal(startZ - pushBack, PlayerManager.pData.myPosition.z, 4);
            Assert.Equal(0f, Hold(0, 80, 1).z, 4);
            Assert.Equal(0.4f, Hold(0, 80, 1).z, 4);
        }
        Bump(new GameObject("Rock") { tag = GameManager.tagStrings[3] }, 0.2f);
        Bump(Scene.dinos[0].gameObject, 0.06f);
    }

    [Fact]
    public void Water_SplashesEveryPoint3SecondsOnLowGroundOnly()
    {
        StartRun();
        Scene.player.Set_StickDown();
        Hold(0, 80, 30);
        Assert.DoesNotContain("Sound: Splash", Host.Log);
        // The terrain is moved to the origin so the ground the player runs on becomes low enough
        // to splash; on the scene's own terrain no splash sound is logged.
        GameObject.Find("Terrain").transform.position = Vector3.zero;
        Hold(0, 80, 45);
        Scene.player.Set_StickUp();
        Host.Run(1f);
        Assert.Equal(3, Host.Log.FindAll(line => line == "Sound: Splash").Count);
    }

    [Fact]
    public void Stick_IgnoredWhileEatingAndRefusedDuringAHold()
    {
        StartRun();
        Scene.player.Get_Item(GameManager.ITEM_IDX.EGGS, PlayerManager.pData.myPosition + Vector3.forward);
        // Set_StickDown returns true while eating, but the knob stays at zero, so the stick input
        // is ignored.
        Assert.True(Scene.player.Set_StickDown());
        Hold(0, 80, 5);
        Assert.Equal(Vector3.zero, Knob);
        Host.Run(2f);
        Scene.player.Set_StickUp();
        DinoHandler dino = Scene.dinos[2];
        dino.transform.position = PlayerManager.pData.myTransJaw.position + Vector3.forward;
        Scene.player.SendMessage("OnCollisionEnter", new Collision(dino.gameObject));
        Scene.Click("Page_InGame/Panel_Buttons/Btn_Attack");
        Host.Step();
        PlayerManager.pData.myTransJaw.SendMessage("OnTriggerEnter", dino.GetComponent<Collider>());
        // Dinosaur 2 is grabbed by this bite, and during the hold the stick is refused.
        Scene.player.Check_Bite();
        Assert.True(PlayerManager.pData.isCatching);
        Assert.False(Scene.player.Set_StickDown());
    }

    [Fact]
    public void EnemyCheck_DropsAFarTargetAndTurnsTheHitMark()
    {
        StartRun();
        DinoHandler dino = Near(14);
        GameObject panel = UiObject("Page_InGame/Panel_GameHealth");
        Assert.True(panel.activeSelf);
        Host.Run(0.7f);
        Transform mark = Scene.player.transform.Find("Mark_Alarm");
        Assert.True(mark.GetComponent<SpriteRenderer>().enabled);
        // The alarm mark is turned to 30 degrees about x while the bite is coming.
        Assert.Equal(30f, mark.eulerAngles.x, 3);
        // A target 40 units off is dropped: the panel is hidden and the fight flag cleared.
        dino.transform.position = new Vector3(0, 2, 40);
        Host.Run(0.2f);
        Assert.False(panel.activeSelf);
        Assert.False(PlayerManager.pData.isFight);
    }

    [Fact]
    public void Camera_FollowsAndItsYawTurnsTheStick()
    {
        // The camera starts at offset (0, 20, 30) with its yaw turned by 180 degrees.
        Replay(false, Quaternion.Euler(30, 180, 0));
        Hold(0, 80, 150);
        // With the camera turned around, forward on the stick runs the player along -z at 0.4 per
        // frame, and the camera keeps its offset from the player.
        Assert.Equal(-0.4f, Hold(0, 80, 1).z, 2);
        Assert.True(GameObject.Find("Main Camera").transform.position == PlayerManager.pData.myPosition + new Vector3(0, 20, 30));
    }
}

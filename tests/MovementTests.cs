using UnityEngine;
using Xunit;
using A = GameManager.ACTION_IDX;
using G = GameManager.GAME_STATE;

public class MovementTests : SceneFixture
{
    static PlayerManager P => Scene.player;
    static Vector3 Pos => PlayerManager.pData.myPosition;
    static float Yaw => PlayerManager.pData.myTransform.eulerAngles.y;
    static Vector3 Knob => Ui("Img_Joystick").transform.localPosition;

    static Vector3 Hold(float x, float y, int n)
    {
        Vector3 a = Pos;
        for (int i = 0; i < n; i++)
        {
            P.Get_StickMove(new Vector2(x, y));
            Host.Step();
        }
        return Pos - a;
    }

    static void Replay(bool follow, Quaternion cam = default)
    {
        Host.Clear();
        Scene.Load();
        if (follow)
        {
            PlayerPrefs.SetInt("FollowCam", 1);
        }
        else
        {
            Transform c = GameObject.Find("Main Camera").transform;
            c.position = new Vector3(0, 20, 30);
            c.rotation = cam;
        }
        Host.Play();
        Host.Step();
        StartRun();
        P.Set_StickDown();
    }

    static DinoHandler Near(int seed)
    {
        DinoHandler d = Scene.dinos[0];
        d.transform.position = Pos + new Vector3(0, 0, 3);
        P.SendMessage("OnCollisionEnter", new Collision(d.gameObject));
        Random.InitState(seed);
        return d;
    }

    [Fact]
    public void Stats_FollowTheLevel()
    {
        GameManager.SavedGame s = GameManager.savedGame;
        void L(int lv, float scale, bool e1, bool e2)
        {
            s.Level = lv;
            P.Set_PlayerValues();
            Assert.Equal(scale, PlayerManager.pData.myTransform.localScale.y, 4);
            Assert.Equal(e1, P.obj_Extra1.activeSelf);
            Assert.Equal(e2, P.obj_Extra2.activeSelf);
        }
        L(4, 1.2f, false, false);
        L(5, 1.25f, true, false);
        L(10, 1.5f, true, true);
        Assert.Equal(new[] { 300f, 30f, 21f }, new[] { s.Health, s.Attack, s.Speed });
        L(30, 2f, true, true);
    }

    [Fact]
    public void StartRoar_LastsOnePoint8SecondsThenPlayRuns()
    {
        Host.Run(0.5f);
        Scene.Click("Page_Start/Panel_Buttons/Btn_Start");
        while (GameManager.m_iGameState != G.START)
        {
            Host.Step();
        }
        Assert.Equal(A.ROAR, P.m_iActionIndex);
        Host.Run(1.74f);
        Assert.Equal(G.START, GameManager.m_iGameState);
        Host.Run(0.1f);
        Assert.Equal(G.PLAY, GameManager.m_iGameState);
        Assert.Equal(A.IDLE, P.m_iActionIndex);
        Host.Run(1f);
        Assert.Equal(0.985f, Ui("Page_InGame/Img_HealthBar").GetComponent<UnityEngine.UI.Image>().fillAmount, 3);
        Assert.Equal(2, GameManager.savedGame.PlayTime);
    }

    [Fact]
    public void Stick_WalksRunsTurnsAndStops()
    {
        Assert.False(P.Set_StickDown());
        StartRun();
        Assert.True(P.Set_StickDown());
        Hold(0, 5, 2);
        Assert.Equal(A.IDLE, P.m_iActionIndex);
        Assert.Equal(1f, Hold(0, 30, 5).z, 4);
        Assert.Equal(A.MOVE, P.m_iActionIndex);
        Assert.Equal(new Vector3(0, 30, 0), Knob);
        Hold(0, 80, 1);
        Assert.Equal(1.6f, Hold(0, 80, 4).z, 4);
        Assert.True(Knob == new Vector3(0, 50, 0));
        Hold(80, 0, 150);
        Assert.Equal(0.4f, Hold(80, 0, 1).x, 2);
        P.Set_StickUp();
        Host.Step();
        Assert.Equal(A.IDLE, P.m_iActionIndex);
        Assert.Equal(Vector3.zero, Knob);
    }

    [Fact]
    public void FollowCam_TurnsAtHalfSpeedAgainstTheBody()
    {
        Replay(true);
        Hold(80, 0, 1);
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
        Assert.Equal(A.MOVE, P.m_iActionIndex);
        Assert.Equal(new Vector3(-40, 40, 0), Knob);
        Assert.Equal(315f, Yaw, 0);
        Host.SetAxis("Horizontal", 0);
        Host.SetAxis("Vertical", 0);
        Host.Step();
        Vector3 a = Pos;
        Host.Run(0.2f);
        Assert.Equal(A.IDLE, P.m_iActionIndex);
        Assert.Equal(Vector3.zero, Knob);
        Assert.Equal(a.z, Pos.z, 4);
    }

    [Fact]
    public void FollowCam_StickPulledBackDodgesABite()
    {
        Replay(true);
        DinoHandler d = Near(2);
        Host.Run(1.6f);
        Assert.True(d.isBiting);
        Hold(0, -80, 2);
        Assert.Equal(A.DODGE, P.m_iActionIndex);
        P.Set_StickUp();
        Assert.False(P.Set_StickDown());
    }

    [Fact]
    public void Collisions_PushBackAndBlockOneMoveFrame()
    {
        StartRun();
        P.Set_StickDown();
        Hold(0, 80, 10);
        void Bump(GameObject o, float k)
        {
            o.transform.position = PlayerManager.pData.myTransJaw.position + Vector3.forward;
            float z = Pos.z;
            P.SendMessage("OnCollisionStay", new Collision(o));
            Assert.Equal(z - k, Pos.z, 4);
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
        P.Set_StickDown();
        Hold(0, 80, 30);
        Assert.DoesNotContain("Sound: Splash", Host.Log);
        GameObject.Find("Terrain").transform.position = Vector3.zero;
        Hold(0, 80, 45);
        P.Set_StickUp();
        Host.Run(1f);
        Assert.Equal(3, Host.Log.FindAll(l => l == "Sound: Splash").Count);
    }

    [Fact]
    public void Stick_IgnoredWhileEatingAndRefusedDuringAHold()
    {
        StartRun();
        P.Get_Item(GameManager.ITEM_IDX.EGGS, Pos + Vector3.forward);
        Assert.True(P.Set_StickDown());
        Hold(0, 80, 5);
        Assert.Equal(Vector3.zero, Knob);
        Host.Run(2f);
        P.Set_StickUp();
        DinoHandler d = Scene.dinos[2];
        d.transform.position = PlayerManager.pData.myTransJaw.position + Vector3.forward;
        P.SendMessage("OnCollisionEnter", new Collision(d.gameObject));
        Scene.Click("Page_InGame/Panel_Buttons/Btn_Attack");
        Host.Step();
        PlayerManager.pData.myTransJaw.SendMessage("OnTriggerEnter", d.GetComponent<Collider>());
        P.Check_Bite();
        Assert.True(PlayerManager.pData.isCatching);
        Assert.False(P.Set_StickDown());
    }

    [Fact]
    public void EnemyCheck_DropsAFarTargetAndTurnsTheHitMark()
    {
        StartRun();
        DinoHandler d = Near(14);
        GameObject panel = Ui("Page_InGame/Panel_GameHealth");
        Assert.True(panel.activeSelf);
        Host.Run(0.7f);
        Transform m = P.transform.Find("Mark_Alarm");
        Assert.True(m.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(30f, m.eulerAngles.x, 3);
        d.transform.position = new Vector3(0, 2, 40);
        Host.Run(0.2f);
        Assert.False(panel.activeSelf);
        Assert.False(PlayerManager.pData.isFight);
    }

    [Fact]
    public void Camera_FollowsAndItsYawTurnsTheStick()
    {
        Replay(false, Quaternion.Euler(30, 180, 0));
        Hold(0, 80, 150);
        Assert.Equal(-0.4f, Hold(0, 80, 1).z, 2);
        Assert.True(GameObject.Find("Main Camera").transform.position == Pos + new Vector3(0, 20, 30));
    }
}

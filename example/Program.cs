/*
 * Seeds the random generator, builds the scene, starts play and walks one short session step by
 * step: it starts the game, runs the dinosaur forward with the stick, runs it into the first
 * creature and bites it. After each step Show prints the active on-screen texts, the bars that are
 * not full and any native calls made since the previous print.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: loads the scene, plays, and runs one short session as a player would, printing
/// what the screen shows (the active texts and bars) and the native calls after each step.
/// </summary>
public static class Program
{
    /// <summary>
    /// Index of the first native call not yet printed; Show moves it forward so each call is
    /// printed once.
    /// </summary>
    private static int s_iNativeShown;

    public static void Main()
    {
        UnityEngine.Random.InitState(7);
        Scene.Load();
        Host.Play();
        Host.Run(1f);
        Show("The start page opens");

        Scene.Click("Page_Start/Panel_Buttons/Btn_Start");
        Host.Run(0.5f);
        Show("Start is clicked: the page slides out and the dinosaur roars (" + GameManager.m_iGameState + ")");
        Host.Run(2f);
        Show("The roar ends in play (" + GameManager.m_iGameState + ")");

        Scene.player.Set_StickDown();
        for (int i = 0; i < 50; i++)
        {
            Scene.player.Get_StickMove(new Vector2(0f, 80f));
            Host.Step();
        }
        Scene.player.Set_StickUp();
        Host.Run(0.2f);
        Show("The stick runs the dinosaur forward to " + PlayerManager.pData.myPosition);

        DinoHandler prey = Scene.dinos[0];
        // The collision message goes straight to the player object, with the velociraptor as the
        // thing it hit.
        Scene.player.SendMessage("OnCollisionEnter", new Collision(prey.gameObject));
        Host.Run(0.2f);
        Show("It runs into a " + prey.m_iDinoType + " in its path: the target's health shows");

        Scene.Click("Page_InGame/Panel_Buttons/Btn_Attack");
        Host.Step();
        // ActionAttack counts this trigger only while PlayerManager.pData.isAttack holds and the
        // collider bears the Dino tag that Scene.Dino gives every creature.
        PlayerManager.pData.myTransJaw.SendMessage("OnTriggerEnter", prey.GetComponent<Collider>());
        Scene.player.Check_Bite();
        Host.Run(0.1f);
        Show("It bites: " + prey.m_fHP.ToString("0") + " of " + prey.m_fHealth + " health left");
        Scene.player.End_Bite();
        Host.Run(0.5f);
        Show("The bite ends (" + Scene.player.m_iActionIndex + ")");
        Host.Clear();
    }

    private static void Show(string step)
    {
        Console.WriteLine();
        Console.WriteLine("== " + step);
        Print(GameObject.Find("UI Canvas").transform, "");
        // The digit effects form a root object outside the canvas, so they are printed on their
        // own; the null-conditional covers a failed find.
        Print(GameObject.Find("Eff_DamageDigits")?.transform, "");
        for (; s_iNativeShown < Host.NativeCalls.Count; s_iNativeShown++)
        {
            Console.WriteLine("   native: " + Host.NativeCalls[s_iNativeShown]);
        }
    }

    private static void Print(Transform node, string path)
    {
        // An inactive node hides its whole subtree, so its children are not visited.
        if (node == null || !node.gameObject.activeSelf)
        {
            return;
        }
        path += "/" + node.name;
        Text text = node.GetComponent<Text>();
        if (text != null && text.enabled && text.text != "")
        {
            Console.WriteLine("   " + path + ": " + text.text.Replace("\n", " "));
        }
        Image bar = node.GetComponent<Image>();
        // Only partly filled images are printed, as a percentage: a fill of 0.75 prints as bar
        // 75%.
        if (bar != null && bar.fillAmount < 1f)
        {
            Console.WriteLine("   " + path + ": bar " + (bar.fillAmount * 100f).ToString("0") + "%");
        }
        for (int i = 0; i < node.childCount; i++)
        {
            Print(node.GetChild(i), path);
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test loads the example's scene and plays it; the game keeps static state, so tests run
/// one at a time and the scene is cleared after each.
/// </summary>
public abstract class SceneFixture : IDisposable
{
    protected SceneFixture()
    {
        UnityEngine.Random.InitState(1);
        Scene.Load();
        Host.Play();
        Host.Step();
    }

    public void Dispose()
    {
        Host.Clear();
    }

    protected static GameObject UiObject(string path)
    {
        return GameObject.Find("UI Canvas").transform.Find(path).gameObject;
    }

    protected static string Text(string path)
    {
        return UiObject(path).GetComponent<UnityEngine.UI.Text>().text;
    }

    /// <summary>The player's health bar in play; the scene's dinosaur has 200 health.</summary>
    protected static UnityEngine.UI.Image HealthBar => UiObject("Page_InGame/Img_HealthBar").GetComponent<UnityEngine.UI.Image>();
    protected static float PlayerHealth => HealthBar.fillAmount * 200f;

    /// <summary>The texts of the damage digits shown, in the digits' order, joined by ", ".</summary>
    protected static string ShownDigits()
    {
        return string.Join(", ", ShownDigitTexts().ConvertAll(digit => digit.text));
    }

    protected static List<UnityEngine.UI.Text> ShownDigitTexts()
    {
        Transform digits = GameObject.Find("Eff_DamageDigits").transform;
        List<UnityEngine.UI.Text> shown = new List<UnityEngine.UI.Text>();
        for (int i = 0; i < digits.childCount; i++)
        {
            if (digits.GetChild(i).gameObject.activeSelf)
            {
                shown.Add(digits.GetChild(i).GetComponent<UnityEngine.UI.Text>());
            }
        }
        return shown;
    }

    /// <summary>Clicks Start and waits out the slide and the start roar: the game is in PLAY.</summary>
    protected static void StartRun()
    {
        Host.Run(0.5f);
        Scene.Click("Page_Start/Panel_Buttons/Btn_Start");
        Host.Run(2.2f);
    }
}

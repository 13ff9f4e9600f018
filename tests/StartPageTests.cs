using UnityEngine;
using Xunit;

public class StartPageTests : SceneFixture
{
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
}

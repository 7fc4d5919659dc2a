using UnityEngine;
using UnityEngine.UI;

/// <summary>The loading screen: its controller fills the slider over the loading time and goes on to the Novella.</summary>
public static class LoadingScene
{
    public static void Build()
    {
        GameObject canvas = Kit.Ui("Canvas", null, typeof(Canvas));
        var slider = Kit.Ui("LoadingSlider", canvas.transform).AddComponent<Slider>();
        Kit.Add<LoadingSceneController>(Kit.Obj("LoadingSceneController"), "_nextSceneName", "Novella", "_loadingSlider", slider);
    }
}

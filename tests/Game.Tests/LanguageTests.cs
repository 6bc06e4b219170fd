using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LanguageTests
{
    const string Langs = @"{""langs"": {""kind"": ""ScriptableObject"", ""type"": ""LocalizationsObject"", ""fields"": {""list"": [
        {""key"": ""key"", ""list"": [""key"", ""hello""]},
        {""key"": ""en"", ""list"": [""en"", ""Hello""]},
        {""key"": ""ru"", ""list"": [""ru"", ""Привет""]}]}}}";

    [Fact]
    public void ChoosingTheLanguageOnFirstRunAppliesItAndGoesOnToSignIn()
    {
        Scene.Reset();
        Scene.CacheBundle("langs", Langs);
        Scene.Add<Core>("Core");
        PanelLangs panel = null;
        Text label = null;
        Gui gui = null;
        void Build(UnityEngine.SceneManagement.Scene s, LoadSceneMode m)
        {
            var root = Scene.Add<Awaker>("Canvas", null, false);
            panel = Scene.Add<PanelLangs>("Langs", root.transform, false);
            panel.image = Scene.Add<Image>("Flag", panel.transform);
            label = Scene.Add<Text>("Label", root.transform);
            label.gameObject.AddComponent<Localization>().phrase = "hello";
            var login = Scene.Add<LoginPanel>("Login", root.transform);
            login.gp_login = Scene.Add<Localization>("GP", login.transform);
            gui = Scene.Add<Gui>("Gui", root.transform);
            gui.loadingOverlay = Scene.Object("Overlay", root.transform);
            root.gameObject.SetActive(true);
        }
        SceneManager.sceneLoaded += Build;
        try
        {
            SceneManager.LoadScene("Main");
            Scene.StepUntil(() => panel && panel.gameObject.activeSelf);
        }
        finally
        {
            SceneManager.sceneLoaded -= Build;
        }

        Assert.Equal("en", Localization.currentLang);
        Assert.Equal("Hello", label.text);
        Assert.Equal("en", panel.image.sprite.name);

        panel.Next();
        Assert.Equal("Привет", label.text);
        Assert.Equal("ru", PlayerPrefs.GetString("lang"));
        panel.Prev();
        panel.Prev();
        Assert.Equal("ru", panel.image.sprite.name);

        panel.Select();
        Assert.False(panel.gameObject.activeSelf);
        Assert.False(gui.loadingOverlay.activeSelf);
    }
}

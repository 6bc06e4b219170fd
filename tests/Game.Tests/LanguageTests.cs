/*
 * Starts a first run with no saved language and checks the language panel. English is the default,
 * and Next switches to Russian at once for live labels, lookups and the saved preference. Select
 * closes the panel and overlay to show the sign-in screen.
 */
using UnityEngine;
using Xunit;

public class LanguageTests
{
    [Fact]
    public void ChoosingTheLanguageOnFirstRunAppliesItAndGoesOnToSignIn()
    {
        using (Scene.Start(null))
        {
            var panel = Scene.Get<PanelLangs>();
            Scene.StepUntil(() => panel.gameObject.activeSelf);
            var label = Scene.Get<UnityEngine.UI.Text>("Login/GP");

            Assert.Equal("en", Localization.currentLang);
            Assert.Equal("Google Play", label.text);
            Assert.Equal("en", panel.image.sprite.name);
            Localization Field()
            {
                var field = Scene.Add<UnityEngine.UI.Text>("Field").gameObject.AddComponent<Localization>();
                field.phrase = "loading";
                return field;
            }
            // One of two localized fields is destroyed and ClearEmptyFields is called before the
            // switch, which must still update the remaining one.
            Localization live = Field(), gone = Field();
            Scene.Step();
            Object.Destroy(gone.gameObject);
            Scene.Step();
            Localization.ClearEmptyFields();

            panel.Next();
            Assert.Equal("Загрузка", live.text.text);
            Assert.Equal("Загрузка", Localization.Get("loading"));
            Assert.Equal("ru", PlayerPrefs.GetString("lang"));
            panel.Prev();
            // From ru, two Prev steps come back to ru, so the list wraps past its start.
            panel.Prev();
            Assert.Equal("ru", panel.image.sprite.name);

            panel.Select();
            Assert.False(panel.gameObject.activeSelf);
            Assert.False(Scene.Find("Overlay").activeSelf);
            Assert.True(Scene.Find("Login").activeSelf);
        }
    }
}

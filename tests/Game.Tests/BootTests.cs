/*
 * Starts without the usual boot and loads the Boot scene by hand, then steps frames until Main is
 * active. It checks that the preload progress bar ended full at its maximum of 3 and that the lab
 * and flag bundles were loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests
{
    [Fact]
    public void TheStartPreloadsTheBundlesWithProgressThenLoadsMain()
    {
        using (Scene.Start(boot: false))
        {
            SceneManager.LoadNow("Boot");
            UpdatesChecker checker = Program.CreateFirstScene();
            ProgressBar bar = checker.progress;
            Scene.StepUntil(() => SceneManager.GetActiveScene().name == "Main");

            Assert.Equal(3, bar.Max);
            Assert.Equal("3", bar.label.text);
            Assert.Equal(1f, bar.fill.fillAmount);
            Assert.NotNull(BundlesManager.Get<TextAsset>("lab"));
            Assert.NotNull(Flag.Bundle);
        }
    }
}

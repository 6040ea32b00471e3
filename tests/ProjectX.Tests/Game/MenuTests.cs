/*
 * Drives the shared game through its menus with simulated key presses. It checks the options read
 * at start, that toggling options saves the options file, the stats and credits screens, the exit
 * confirmation, a stats file round trip and the popup shown when the save folder vanishes. Each
 * test begins and ends at the main menu through ToMainMenu.
 */
using System.IO;
using Microsoft.Xna.Framework.Input;
using ProjectX;
using ProjectX.ScreenManagment;
using ProjectX.ScreenManagment.Screens;
using Xunit;

namespace ProjectX.Tests.Game
{
    [Collection("Game")]
    public class MenuTests
    {
        readonly GameFixture g;

        public MenuTests(GameFixture fixture)
        {
            g = fixture;
        }

        [Fact]
        public void StartReadsOptionsWithoutTheFullscreenLineAndPressStartOpensTheMenu()
        {
            g.ToMainMenu();
            Assert.True(GlobalShare.ScreenManager.PastPressStart);
            Assert.NotNull(GlobalShare.SaveDevice);
            // The seeded file has no fullscreen line, yet fullscreen reads false. The last two
            // values are the computed brightness and contrast the game held at start.
            Assert.Equal(new object[] { false, 70, 30, true, false, 0.08f, 0.8f }, g.LoadedOptions);
        }

        [Fact]
        public void OptionsToggleAndBackSavesTheOptionsFile()
        {
            g.ToMainMenu();
            bool music = GlobalShare.UserMusic;
            g.Choose(2);
            g.Until(() => g.Top is OptionsScreen && g.Top.ScreenState == ScreenState.Active);
            g.Choose(1);
            g.Choose(4);
            Assert.NotEqual(music, GlobalShare.UserMusic);
            g.Press(Keys.Escape);
            g.ToMainMenu();
            string file = Path.Combine(g.SaveDir, "TakeArms", GlobalShare.containerName, GlobalShare.fileName_options);
            // Music is flipped and auto-hide HUD, seeded True, now reads False. A seventh line for
            // fullscreen is written even though the seeded file lacked one.
            Assert.Equal(new[] { (!music).ToString(), "70", "30", "False", "0", "0", "False" }, File.ReadAllLines(file));
        }

        [Fact]
        public void StatsAndCreditsOpenAndCloseWithBack()
        {
            g.ToMainMenu();
            g.Choose(1);
            g.Until(() => g.Top is StatsScreen);
            g.Press(Keys.Escape);
            g.ToMainMenu();
            g.Choose(3);
            g.Until(() => g.Top is CreditsScreen);
            g.Press(Keys.Escape);
            g.ToMainMenu();
        }

        [Fact]
        public void ExitGameAsksFirstAndNoReturnsToTheMenu()
        {
            g.ToMainMenu();
            g.Choose(4);
            g.Until(() => g.Top is MessageBoxScreen);
            g.Press(Keys.Escape);
            g.ToMainMenu();
        }

        [Fact]
        public void StatsFileRoundTrips()
        {
            g.ToMainMenu();
            // The assertions use uint for Kills and XP and ulong for TimeGrunt, matching the field
            // types.
            PlayerStats stats = PlayerStats.Load(false);
            stats.Kills = 12;
            stats.XP = 3456;
            stats.TimeGrunt = 789;
            stats.Save();
            PlayerStats loaded = PlayerStats.Load(false);
            Assert.Equal(12u, loaded.Kills);
            Assert.Equal(3456u, loaded.XP);
            Assert.Equal(789ul, loaded.TimeGrunt);
        }

        [Fact]
        public void RemovingTheSaveDeviceOpensItsPopupAndEscapeClosesIt()
        {
            g.ToMainMenu();
            // Deleting the whole save folder is what the game must notice as a removed storage
            // device.
            Directory.Delete(g.SaveDir, true);
            try
            {
                g.Until(() => g.Top is SaveDeviceRemovedScreen);
                Assert.True(GlobalShare.StorageDeviceRemoved);
                g.Frames(30);
                g.Press(Keys.Escape);
                g.Until(() => g.Find<SaveDeviceRemovedScreen>() == null);
            }
            finally
            {
                // Recreates the folder and clears the flag even when an assertion fails, so later
                // tests can still save.
                Directory.CreateDirectory(g.SaveDir);
                GlobalShare.StorageDeviceRemoved = false;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using ProjectX;
using ProjectX.ScreenManagment;
using ProjectX.ScreenManagment.Screens;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectX.Tests.Game
{
    /// <summary>
    /// One running game for the whole test run (the game keeps its state in statics), started
    /// under Xvfb with its saves in a fresh folder that holds an options file without the
    /// optional fullscreen line. Keys are fed through MonoGame's own keyboard state, which the
    /// game's InputState reads each frame.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public readonly string SaveDir = Directory.CreateTempSubdirectory().FullName;
        public readonly ProjectXGame Game;
        readonly List<Keys> _keys;
        TimeSpan _played;

        /// <summary>
        /// The options as the game read them at start: music, brightness, contrast, auto-hide
        /// HUD, fullscreen, and the shader's brightness and contrast.
        /// </summary>
        public readonly object[] LoadedOptions;

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("PROJECTX_SAVE_DIR", SaveDir);
            Environment.SetEnvironmentVariable("ALSOFT_DRIVERS", "null");
            string options = Path.Combine(SaveDir, "TakeArms", GlobalShare.containerName, GlobalShare.fileName_options);
            Directory.CreateDirectory(Path.GetDirectoryName(options));
            File.WriteAllText(options, "False\n70\n30\nTrue\n0\n0\n");
            Game = new ProjectXGame();
            LoadedOptions = new object[] { GlobalShare.UserMusic, GlobalShare.UserBrightness, GlobalShare.UserContrast,
                GlobalShare.UserAutoHideHUD, GlobalShare.UserFullscreen, GlobalShare.ComputedBrightness, GlobalShare.ComputedContrast };
            Game.RunOneFrame();
            // No window manager gives the window focus under Xvfb, so the game is told it has it.
            object platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            platform.GetType().GetProperty("IsActive").SetValue(platform, true);
            _keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Until(() => Top is ChooseIndexScreen, 900);
        }

        public GameScreen Top
        {
            get { return GlobalShare.ScreenManager.screens.LastOrDefault(); }
        }

        public T Find<T>() where T : GameScreen
        {
            return GlobalShare.ScreenManager.screens.OfType<T>().LastOrDefault();
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Game.RunOneFrame();
        }

        public void Until(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                Game.RunOneFrame();
            Assert.True(condition(), "the game did not get there in " + maxFrames + " frames; screens: " +
                string.Join(", ", GlobalShare.ScreenManager.screens.Select(s => s.GetType().Name + " " + s.ScreenState)));
        }

        /// <summary>
        /// Runs the game's own update in steps of 1/60 s without drawing, faster than real time,
        /// with the given keys held, until the condition holds or the given seconds of play have
        /// passed.
        /// </summary>
        public void Play(Func<bool> condition, int maxSeconds, params Keys[] keys)
        {
            Step(maxSeconds * 60, condition, keys);
            Assert.True(condition(), "the game did not get there in " + maxSeconds + " s of play");
        }

        /// <summary>
        /// Holds the keys down for the given number of 1/60 s steps of the game's own update.
        /// </summary>
        public void Hold(int steps, params Keys[] keys)
        {
            Step(steps, () => false, keys);
        }

        void Step(int steps, Func<bool> until, Keys[] keys)
        {
            MethodInfo update = typeof(Microsoft.Xna.Framework.Game).GetMethod("DoUpdate", BindingFlags.NonPublic | BindingFlags.Instance);
            var step = TimeSpan.FromSeconds(1 / 60.0);
            _keys.AddRange(keys);
            for (int i = 0; i < steps && !until(); i++)
            {
                _played += step;
                update.Invoke(Game, new object[] { new Microsoft.Xna.Framework.GameTime(_played, step) });
            }
            foreach (Keys key in keys)
                _keys.Remove(key);
        }

        /// <summary>
        /// Holds each key down for two frames and lets it go for two.
        /// </summary>
        public void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                _keys.Add(key);
                Frames(2);
                _keys.Remove(key);
                Frames(2);
            }
        }

        /// <summary>
        /// Moves the top menu's highlight to an entry with the arrow keys and selects it.
        /// </summary>
        public void Choose(int entry)
        {
            var menu = (MenuScreen)Top;
            while (menu.selectedEntry < entry)
                Press(Keys.Down);
            while (menu.selectedEntry > entry)
                Press(Keys.Up);
            Press(Keys.Enter);
        }

        /// <summary>
        /// Esc opens the pause menu; Quit Match asks first, and yes leaves the match.
        /// </summary>
        public void QuitMatch()
        {
            Press(Keys.Escape);
            Until(() => Top is GameMenuScreen && Top.ScreenState == ScreenState.Active);
            Choose(2);
            Until(() => Top is MessageBoxScreen && Top.ScreenState == ScreenState.Active);
            Press(Keys.Enter);
            Until(() => Find<GameplayScreen>() == null, 900);
        }

        public MainMenuScreen ToMainMenu()
        {
            if (Find<GameplayScreen>() != null)
                QuitMatch();
            if (Top is ChooseIndexScreen)
            {
                Frames(20);
                Press(Keys.Enter);
            }
            for (int i = 0; i < 5 && Find<LobbyScreen>() != null; i++)
            {
                Press(Keys.Escape);
                Frames(30);
            }
            Until(() => Top is MainMenuScreen && Top.ScreenState == ScreenState.Active);
            return (MainMenuScreen)Top;
        }

        public void Dispose()
        {
            Game.Dispose();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}

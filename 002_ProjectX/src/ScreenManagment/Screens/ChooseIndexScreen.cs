/*
 * The title screen waits for a Start press on any pad, Enter on the keyboard, or a click on the
 * "Press Start" band. It then requires that controller's player to be signed in, and attaches a
 * save-device component that prompts for storage. When a device is selected, the handler only sets
 * a static flag, and the next Update swaps this screen for the main menu. If the controlling
 * player signs out, every screen is torn down and rebuilt with a background and a fresh copy of
 * this screen. State is shared through the static GlobalShare members.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using EasyStorage;

namespace ProjectX.ScreenManagment.Screens {
  public class ChooseIndexScreen : GameScreen, IDisposable {
    /// <summary>
    /// Static, so the SignedOut handler is attached once per process even though the sign-out
    /// handler keeps creating new instances of this screen.
    /// </summary>
    static bool AttachSignoutEvent = true;

    MainMenuScreen _mainMenuScreen;


    Rectangle srcgreenDestroyerTexture;
    Texture2D greenDestroyerTexture;
    Texture2D redStrikerTexture;
    Rectangle srcredStrikerTexture;
    string directions = "Press Start";
    /// <summary>
    /// Static because the DeviceSelected handler sets it; Update checks it first and the
    /// constructor resets it.
    /// </summary>
    static bool KillScreen = false;
    KeyboardState previousKeyboardState;
    /// <summary>
    /// One slot per PlayerIndex, used to detect the frame on which Start goes from released to
    /// pressed.
    /// </summary>
    GamePadState[] previousGamePadStates;
    bool overPressStart = false;
    bool triggered = false;
    /// <summary>
    /// Seconds during which no selection is read; Update counts this down to exactly 0.
    /// </summary>
    float lockoutTime = 0.2f;

    /// <summary>
    /// Seeds the previous pad and keyboard states, so a button already held when the screen is
    /// created does not count as a new press. It also removes any save-device component left over
    /// from an earlier pass through this screen.
    /// </summary>
    public ChooseIndexScreen()
      : base() {
      Guide.ShowSignIn(0, false);
      GlobalShare.ShowMouse = true;

      this.TransitionOnTime = TimeSpan.FromSeconds(0.5);
      this.TransitionOffTime = TimeSpan.FromSeconds(1.0);
      previousGamePadStates = new GamePadState[4];
      for (int i = 0; i < 4; i++)
        previousGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
      previousKeyboardState = Keyboard.GetState(PlayerIndex.One);
      if (GlobalShare.UserMusic)
        GlobalShare.Soundtrack.Play(1.5f);
      KillScreen = false;
       GlobalShare.StorageDeviceRemoved = false;
       // The component is removed and nulled so that Update can create a new one bound to
       // whichever player presses Start next.
       if (GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS != null) {
         GlobalShare.Game.Components.Remove(GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS);
         GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS.DeviceSelectorCanceled -= (s, e) => e.Response = SaveDeviceEventResponse.Force;
         GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS.DeviceDisconnected -= (s, e) => e.Response = SaveDeviceEventResponse.Force;
         GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS.DeviceSelected -= SaveDeviceComponentDONTSAVEWITHTHIS_DeviceSelected;
         GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS = null;
       }
    }

    /// <summary>
    /// Keeps the last MainMenuScreen found in the manager's list; if there is none, the field keeps
    /// its previous value.
    /// </summary>
    public void FindScreens() {
      foreach (GameScreen screen in ScreenManager.GetScreens()) {
        if (screen as MainMenuScreen != null)
          _mainMenuScreen = (screen as MainMenuScreen);
      }
    }

    public override void LoadContent() {
      // Stays false while this screen is active; Kill sets it back to true.
      ScreenManager.PastPressStart = false;
			Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "char_striker_red", out srcredStrikerTexture, out redStrikerTexture);
			Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "char_destroyer_green", out srcgreenDestroyerTexture, out greenDestroyerTexture);

			base.LoadContent();
    }

    public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen) {
      if (KillScreen) {
        Kill();
        return;
      }
      // The value is clamped so the equality test below can pass, for example 0.2 - 0.25 = -0.05
      // becomes 0.
      if (lockoutTime > 0) {
        lockoutTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
        lockoutTime = lockoutTime < 0 ? 0 : lockoutTime;
      }
      KeyboardState keyboardState = Keyboard.GetState(PlayerIndex.One);

      if (!triggered && lockoutTime == 0) {
        bool select = false;
        // Pads are checked in order One to Four, and the first one with a fresh Start press
        // becomes the controlling player.
        for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; ++i) {
          GamePadState currentStates = GamePad.GetState(i);
          if (currentStates.Buttons.Start == ButtonState.Pressed && previousGamePadStates[(int)i].Buttons.Start == ButtonState.Released) {
            GlobalShare.ControllingPlayer = i;
            select = true;
            break;
          }
          previousGamePadStates[(int)i] = currentStates;
        }
        // Enter always maps to PlayerIndex.One, even if a pad was also chosen in the same frame.
        if (keyboardState.IsKeyDown(Keys.Enter)
                && previousKeyboardState.IsKeyUp(Keys.Enter)) {
          GlobalShare.ControllingPlayer = PlayerIndex.One;
          select = true;
        }

        Vector2 mousePosition = new Vector2(GlobalShare.InputState.CurrentMouseState.X, GlobalShare.InputState.CurrentMouseState.Y);
        bool over = false;
        // The hit box sits inside the band that Draw paints from y 450 to 508 across the full
        // width.
        if (mousePosition.X >= 510 && mousePosition.X <= 770 && mousePosition.Y >= 455 && mousePosition.Y <= 500) {
          over = true;
        }
        // The move cue plays both when the cursor enters the box and when it leaves.
        if (over != overPressStart) {
          overPressStart = over;
          GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
        }
        if (overPressStart) {
          if (GlobalShare.InputState.CurrentMouseState.LeftButton == ButtonState.Pressed && GlobalShare.InputState.LastMouseState.LeftButton == ButtonState.Released)
            select = true;
        }
        if (select) {
          // With no signed-in gamer, the sign-in guide opens and triggered stays false, so a later
          // press tries again.
          SignedInGamer signedInGamer = Gamer.SignedInGamers[GlobalShare.ControllingPlayer];
          if (signedInGamer == null) {
            if (!Guide.IsVisible) {
              Guide.ShowSignIn(1, false);
            }
          } else {
            // Setting triggered blocks any further selection while the storage prompt is pending.
            if (AttachSignoutEvent) {
              SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);
              AttachSignoutEvent = false;
            }
            triggered = true;

            GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS = new PlayerSaveDevice(GlobalShare.ControllingPlayer);
            ScreenManager.Game.Components.Add(GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS);

            // Cancelling the selector or disconnecting the device both answer with Force.
            GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS.DeviceSelectorCanceled += (s, e) => e.Response = SaveDeviceEventResponse.Force;
            GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS.DeviceDisconnected += (s, e) => e.Response = SaveDeviceEventResponse.Force;
            GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS.DeviceSelected += SaveDeviceComponentDONTSAVEWITHTHIS_DeviceSelected;

            GlobalShare.SaveDeviceComponentDONTSAVEWITHTHIS.PromptForDevice();
          }
        }
      }      
      // This is stored every frame, including during the lockout, so an Enter held through the
      // lockout is not read as a new press.
      previousKeyboardState = keyboardState;
      // False is passed for coveredByOtherScreen.
      base.Update(gameTime, otherScreenHasFocus, false);
    }

    /// <summary>
    /// The sender is the save device and is kept globally. Closing the screen is left to the next
    /// Update through KillScreen rather than done here.
    /// </summary>
    void SaveDeviceComponentDONTSAVEWITHTHIS_DeviceSelected(object sender, EventArgs e) {
      GlobalShare.SaveDevice = (IAsyncSaveDevice)sender;
      GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_SelectAlt);
      KillScreen = true;
    }

    /// <summary>
    /// Only the controlling player's sign-out reacts. The loop keeps removing the screen at index 0
    /// until the list is empty, unloading and disposing each one.
    /// </summary>
    void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e){
      if (e.Gamer.PlayerIndex == GlobalShare.ControllingPlayer) {
        ScreenManager.PastPressStart = false;
        while (ScreenManager.screens.Count > 0) {
          GameScreen screen = ScreenManager.screens[0];
          screen.UnloadContent();
          GlobalShare.ScreenManager.RemoveScreen(screen);

          if(screen as IDisposable != null){
            IDisposable Screen = screen as IDisposable;
            Screen.Dispose();
          }
        }
        ScreenManager.AddScreen(new BackgroundScreen());
        ScreenManager.AddScreen(new ChooseIndexScreen());
      }
    }

    /// <summary>
    /// The main menu is added before this screen removes itself, so the manager never holds zero
    /// screens.
    /// </summary>
    void Kill() {
      ScreenManager.AddScreen(new MainMenuScreen());
      ScreenManager.PastPressStart = true;
      ScreenManager.RemoveScreen(this);
      Dispose();
    }

    public override void HandleInput(InputState input) {
      base.HandleInput(input);
    }
    public override void Draw(SpriteBatch spritebatch, GameTime gameTime) {
      // Both character sprites are drawn mirrored using the source rectangles loaded in
      // LoadContent.
      spritebatch.Draw(greenDestroyerTexture, new Vector2(310, 220), srcgreenDestroyerTexture, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 1);
      spritebatch.Draw(redStrikerTexture, new Vector2(550, 140), srcredStrikerTexture, Color.White, 0, Vector2.Zero, 1f, SpriteEffects.FlipHorizontally, 1);

      int pressAY = 450;
      this.ScreenManager.DrawRectangle(spritebatch, new Rectangle(0, pressAY, 1280, 58), new Color(80, 80, 80, (int)TransitionAlpha));
			GraphicUtil.DrawRectangle(spritebatch, new Rectangle(0, pressAY + 1, 1280, 58 - 2), new Color(0, 0, 0, (int)TransitionAlpha));

      // (sin + 1) ranges from 0 to 2, so dividing by π gives a blend of 0 to about 0.64 that
      // pulses at 6 radians per second; at sin = 1 it is 2/π ≈ 0.637.
      float sineNumber = (float)(Math.Sin(gameTime.TotalGameTime.TotalSeconds * 6.0f) + 1) / MathHelper.Pi;
      Color newColor = Color.Lerp(Color.White, Color.Gray, sineNumber);
      if (overPressStart)
        newColor = Color.Lerp(Color.Red, Color.Gray, sineNumber);
      // The alpha follows TransitionAlpha, so the text fades with the screen transition.
      newColor = new Color((int)newColor.R, (int)newColor.B, (int)newColor.G, TransitionAlpha);

      // x is half the text width at 0.9 scale, which centres the text on 640; for example, a width
      // of 200 gives x = 90 and a draw position of 550.
      float x = this.ScreenManager.Font.MeasureString(directions).X / 2 * 0.9f;
      spritebatch.DrawString(this.ScreenManager.Font, directions, new Vector2(320 * 2 - x, pressAY - 4), newColor, 0, Vector2.Zero, 0.9f, SpriteEffects.None, 1);

      // The logo is centred horizontally through LogoOrigin and drawn 10 pixels below the
      // manager's logo position.
      spritebatch.Draw(this.ScreenManager.gameLogoTexture, new Vector2(320 * 2, this.ScreenManager.LogoPosition.Y + 10), this.ScreenManager.srcgameLogoTexture, new Color(255, 255, 255, (int)TransitionAlpha), 0, this.ScreenManager.LogoOrigin, 1.25f, SpriteEffects.None, 1f);
      spritebatch.Draw(this.ScreenManager.botwarTexture, new Vector2(312, 65 * 3), null, new Color(255, 255, 255, (int)TransitionAlpha), 0, Vector2.Zero, 1.1f, SpriteEffects.None, 1f);
    }

    /// <summary>
    /// The public Dispose runs the disposing path and suppresses the finalizer, which otherwise
    /// calls Dispose(false).
    /// </summary>
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    ~ChooseIndexScreen() {
      Dispose(false);
    }

    protected virtual void Dispose(bool disposing) {
      if (disposing) {
        lock (this) {
        }
      }
    }
  }
}

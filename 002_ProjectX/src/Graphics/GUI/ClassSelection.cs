/*
 * Runs the pre-spawn class picker for the local player. Update moves through three phases in
 * order: it waits out displayDelay, counts spawnWait down one second at a time, then takes input
 * to choose one of three soldier classes and, in Deathmatch, to swap between red and green. Once
 * the choice is confirmed it sets State to Ready. Draw reads the same fields (displayDelay,
 * spawnWait, SelectedIndex, WaitingForPlayers) to show nothing, a countdown line, a waiting line
 * or the three class cards. Init reopens the picker by resetting that shared state, and all
 * positions are fixed pixels on a 1280-wide layout centred on x 640.
 */
using Discord;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectX.Graphics.GUI;
using System;
using System.Text;
using PlayerClass = ProjectX.Gameplay.Soldier.SoldierType;

namespace ProjectX.Graphics.GUI
{
    /// <summary>
    /// Holds the picker's phase state between frames; Update changes it and Draw only reads it,
    /// apart from the animation timers Draw keeps itself.
    /// </summary>
    public class ClassSelection
    {
        /// <summary>
        /// The text buffer is cleared and refilled on each Draw call rather than building a new
        /// string per frame.
        /// </summary>
        private StringBuilder spawnMessage = new StringBuilder();
        private readonly string markReady = "Spawn";
        private readonly string spawnMessage1 = "Ready to Spawn in ";
        private readonly string spawnMessage3 = "Waiting for Players..";
        /// <summary>
        /// Set from outside; when true, Draw shows the waiting line instead of the countdown or the
        /// cards.
        /// </summary>
        public bool WaitingForPlayers = false;
        private readonly string spawnMessage2 = "...";
        private static string striker = "Striker";
        private static string grunt = "Grunt";
        private static string destroyer = "Destroyer";
        private static string txtColor = "Color";
        private World world;

        #region background variables

        private readonly int charBackingWidth = 230;
        private readonly int charBackingHeight = 350;
        private readonly Texture2D highlightTexture;
        private readonly Rectangle srchighlightTexture;
        private Texture2D redStrikerTexture;
        private Texture2D greenStrikerTexture;
        private Texture2D redGruntTexture;
        private Texture2D greenGruntTexture;
        private Texture2D redDestroyerTexture;
        private Texture2D greenDestroyerTexture;
        private Rectangle srcredStrikerTexture;
        private Rectangle srcgreenStrikerTexture;
        private Rectangle srcredGruntTexture;
        private Rectangle srcgreenGruntTexture;
        private Rectangle srcredDestroyerTexture;
        private Rectangle srcgreenDestroyerTexture;
        /// <summary>
        /// Seconds added up by Draw to drive the pulsing outline; it wraps back to 0 past 360.
        /// </summary>
        private float highLightTime = 0f;
        private Texture2D blackBar;
        /// <summary>
        /// Opacity of the waiting line, raised by 0.01 on each Draw call until it reaches 1.
        /// </summary>
        private float alpha = 0f;

        private Texture2D strikerTexture;
        private Texture2D gruntTexture;
        private Texture2D destroyerTexture;
        private Rectangle srcstrikerTexture;
        private Rectangle srcgruntTexture;
        private Rectangle srcdestroyerTexture;
        /// <summary>
        /// Top edge of all three cards; Update's hit-testing and Draw's layout both use these same
        /// values, so changing one moves the clickable area and the art together.
        /// </summary>
        private int yBase = 195;
        /// <summary>
        /// Horizontal card centres; each card spans centre ± 115 (half of the 230 width), e.g.
        /// Striker covers x 215 to 445.
        /// </summary>
        private int strikerCenter = 330;
        private int gruntCenter = 640;
        private int destroyerCenter = 950;

        #endregion background variables

        /// <summary>
        /// Set by a confirm click, Enter or A; it stops mouse selection and team toggling and makes
        /// Update switch State to Ready.
        /// </summary>
        private bool IsReady;
        public int SelectedIndex;
        public SpawnState State;
        /// <summary>
        /// Seconds left before anything is shown; while above zero, Update does nothing else and
        /// Draw draws nothing.
        /// </summary>
        private float displayDelay;
        /// <summary>
        /// Running time within the current countdown second; it is set back to 0 each time a second
        /// ticks off.
        /// </summary>
        private float elapsed;
        private float elapsedAlpha;
        private ScreenManagment.ScreenManager screenManager;
        public bool Visible;
        /// <summary>
        /// Whole seconds left in the "Ready to Spawn in" countdown; 0 means the class cards are
        /// live.
        /// </summary>
        private int spawnWait;
        /// <summary>
        /// Whether the mouse was over a card on the previous Update, so the hover sound plays only
        /// when it first enters a card.
        /// </summary>
        private bool overSelection;
        /// <summary>
        /// Mouse position at the last keyboard or gamepad change; mouse hover may override the
        /// selection only after the mouse has moved away from this point.
        /// </summary>
        private Vector2 lastItemChangeMousePos;

        /// <summary>
        /// Loads the backdrop and the red and green art for each class once, and starts with Grunt
        /// selected and a 3-second countdown.
        /// </summary>
        public ClassSelection(World world, ScreenManagment.ScreenManager screenManager)
        {
            this.world = world;
            this.screenManager = screenManager;

            SelectedIndex = (int)PlayerClass.Grunt;

            spawnWait = 3;
            State = SpawnState.Waiting;

            // Each load fills a texture together with the source rectangle of that art inside it;
            // Draw later uses only the rectangle's X and Y.
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "spawnCharBackdrop", out srchighlightTexture, out highlightTexture);

            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "char_striker_red", out srcredStrikerTexture, out redStrikerTexture);
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "char_striker_green", out srcgreenStrikerTexture, out greenStrikerTexture);

            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "char_grunt_red", out srcredGruntTexture, out redGruntTexture);
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "char_grunt_green", out srcgreenGruntTexture, out greenGruntTexture);

            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "char_destroyer_red", out srcredDestroyerTexture, out redDestroyerTexture);
            Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "char_destroyer_green", out srcgreenDestroyerTexture, out greenDestroyerTexture);

            blackBar = GlobalShare.SharedContent.Load<Texture2D>("Textures/HUD/blackBar1");
        }

        /// <summary>
        /// Resets the picker for a new spawn: delay before showing, ready flag, countdown back to 3
        /// and the pre-selected class taken from the soldier's current type. It also makes the
        /// picker visible.
        /// </summary>
        public void Init(float delay, Gameplay.Soldier.Soldier soldier)
        {
            IsReady = false;
            State = SpawnState.Waiting;
            displayDelay = delay;
            elapsed = 0;
            spawnWait = 3;
            SelectedIndex = (byte)soldier.Type; // startup chosen indexs
            Visible = true;
        }

        /// <summary>
        /// Moves one phase per call. While displayDelay is positive it only counts down. Once
        /// spawnWait reaches 0 it handles selection input while State is Waiting. Otherwise it
        /// ticks the countdown. After State becomes Ready, every branch is inert until Init runs
        /// again.
        /// </summary>
        public void Update(float elapsedTime)
        {
            Vector2 mousePos = new Vector2(GlobalShare.InputState.CurrentMouseState.X, GlobalShare.InputState.CurrentMouseState.Y);

            // The call that brings the delay to or below zero still returns, so the countdown
            // starts on the next Update.
            if (displayDelay > 0)
            {
                displayDelay -= elapsedTime;
                // The cue plays only on the call where the subtraction goes below zero; the value
                // is then pinned at 0.
                if (displayDelay < 0)
                {
                    displayDelay = 0;
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select2Alt);
                }
                return;
            }
            else if (spawnWait == 0)
            {
                // Every input check below compares this frame's state with last frame's, so
                // holding a key or button acts only once.
                if (State == SpawnState.Waiting)
                {
                    GlobalShare.ShowMouse = true;

                    if (!IsReady)
                    {
                        // The hit boxes use the same layout numbers as Draw, e.g. Grunt covers x
                        // 525 to 755 and y 195 to 545; the edges count as inside.
                        Rectangle selectionStriker = new Rectangle(strikerCenter - charBackingWidth / 2, yBase, charBackingWidth, charBackingHeight);
                        Rectangle selectionGrunt = new Rectangle(gruntCenter - charBackingWidth / 2, yBase, charBackingWidth, charBackingHeight);
                        Rectangle selectionDestroyer = new Rectangle(destroyerCenter - charBackingWidth / 2, yBase, charBackingWidth, charBackingHeight);

                        bool tempOverSel = false;
                        // Mouse picks use the literal indices 1, 2 and 3, while the keyboard and
                        // Draw use the PlayerClass values, so the two have to stay in step.
                        int selectedIndex = -1;
                        if (mousePos.X >= selectionStriker.X && mousePos.X <= selectionStriker.Right &&
                            mousePos.Y >= selectionStriker.Y && mousePos.Y <= selectionStriker.Bottom)
                        {
                            selectedIndex = 1;
                            tempOverSel = true;
                        }
                        else if (mousePos.X >= selectionGrunt.X && mousePos.X <= selectionGrunt.Right &&
                            mousePos.Y >= selectionGrunt.Y && mousePos.Y <= selectionGrunt.Bottom)
                        {
                            selectedIndex = 2;
                            tempOverSel = true;
                        }
                        else if (mousePos.X >= selectionDestroyer.X && mousePos.X <= selectionDestroyer.Right &&
                            mousePos.Y >= selectionDestroyer.Y && mousePos.Y <= selectionDestroyer.Bottom)
                        {
                            selectedIndex = 3;
                            tempOverSel = true;
                        }

                        // While the game window is inactive, hovering neither plays sounds nor
                        // changes the selection, but overSelection is still updated below.
                        if (selectedIndex > -1 && GlobalShare.Game.IsActive)
                        {
                            // Inside this branch tempOverSel is true, so this fires only when the
                            // mouse moves onto a card from empty space.
                            if (tempOverSel != overSelection)
                                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);

                            // After a keyboard or pad change, a mouse resting over another card
                            // does not take the selection back until the mouse moves.
                            if (selectedIndex != SelectedIndex && lastItemChangeMousePos != mousePos)
                            {
                                SelectedIndex = selectedIndex;
                                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
                            }
                        }

                        overSelection = tempOverSel;

                        // A click while over any card confirms SelectedIndex as it stands. If
                        // hover did not change the selection (inactive window, or the mouse has
                        // not moved since a key change), the click confirms the earlier choice.
                        if (overSelection) //ready confirm with click
                        {
                            if (GlobalShare.InputState.CurrentMouseState.LeftButton == ButtonState.Pressed &&
                                GlobalShare.InputState.LastMouseState.LeftButton == ButtonState.Released)
                            {
                                IsReady = true;
                                elapsedAlpha = 0;
                                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_SelectAlt);
                            }
                        }

                        // && binds tighter than ||, so this reads as "Enter newly pressed, or A
                        // newly pressed"; it confirms no matter where the mouse is.
                        if (GlobalShare.InputState.CurrentKeyboardState.IsKeyDown(Keys.Enter) &&
                            GlobalShare.InputState.LastKeyboardState.IsKeyUp(Keys.Enter) ||
                            (GlobalShare.InputState.CurrentGamePadState.IsButtonDown(Buttons.A) &&
                            GlobalShare.InputState.LastGamePadState.IsButtonUp(Buttons.A)))
                        {
                            IsReady = true;
                            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_SelectAlt);
                            elapsedAlpha = 0;
                        }

                        // X only flips the team in Deathmatch; any team other than Red becomes
                        // Red, and Red becomes Green.
                        if (GlobalShare.InputState.CurrentKeyboardState.IsKeyDown(Keys.X) &&
                            GlobalShare.InputState.LastKeyboardState.IsKeyUp(Keys.X) ||
                            (GlobalShare.InputState.CurrentGamePadState.IsButtonDown(Buttons.X) &&
                            GlobalShare.InputState.LastGamePadState.IsButtonUp(Buttons.X)))
                        {
                            if (GlobalShare.world.GameType == GameType.Deathmatch)
                            {
                                GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select2);

                                if (GlobalShare.LocalPlayer.Team == Team.Red)
                                {
                                    GlobalShare.LocalPlayer.Team = Team.Green;
                                }
                                else
                                {
                                    GlobalShare.LocalPlayer.Team = Team.Red;
                                }
                            }
                        }

                    }

                    // Left/right stepping sits outside the !IsReady check, so a press in the same
                    // frame as a confirm still moves SelectedIndex before State turns Ready. The
                    // stick counts only when it crosses 0.8 in this frame.
                    if (GlobalShare.InputState.CurrentKeyboardState.IsKeyDown(Keys.D) &&
                        GlobalShare.InputState.LastKeyboardState.IsKeyUp(Keys.D) ||
                        (GlobalShare.InputState.CurrentGamePadState.ThumbSticks.Left.X > .8f &&
                        GlobalShare.InputState.LastGamePadState.ThumbSticks.Left.X < .8f) ||
                        (GlobalShare.InputState.CurrentGamePadState.IsButtonDown(Buttons.DPadRight) &&
                        GlobalShare.InputState.LastGamePadState.IsButtonUp(Buttons.DPadRight)))
                    {
                        SelectedIndex++;

                        // Stepping right from Destroyer wraps to Striker, and stepping left from
                        // Striker wraps to Destroyer below.
                        if (SelectedIndex > (int)PlayerClass.Destroyer)
                            SelectedIndex = (int)PlayerClass.Striker;

                        GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
                        // Records where the mouse was, so a stationary mouse over a different card
                        // does not undo this change.
                        lastItemChangeMousePos = mousePos;
                        elapsedAlpha = 0;
                    }
                    else if (GlobalShare.InputState.CurrentKeyboardState.IsKeyDown(Keys.A) &&
                        GlobalShare.InputState.LastKeyboardState.IsKeyUp(Keys.A) ||
                        GlobalShare.InputState.CurrentGamePadState.ThumbSticks.Left.X < -.8f &&
                        GlobalShare.InputState.LastGamePadState.ThumbSticks.Left.X > -.8f ||
                        (GlobalShare.InputState.CurrentGamePadState.IsButtonDown(Buttons.DPadLeft) &&
                        GlobalShare.InputState.LastGamePadState.IsButtonUp(Buttons.DPadLeft)))
                    {
                        SelectedIndex--;

                        if (SelectedIndex < (int)PlayerClass.Striker)
                            SelectedIndex = (int)PlayerClass.Destroyer;

                        GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Move);
                        lastItemChangeMousePos = mousePos;
                        elapsedAlpha = 0;
                    }

                    // Leaving the Waiting state means later Updates skip all input until Init sets
                    // State back.
                    if (IsReady)
                    {
                        State = SpawnState.Ready;
                        GlobalShare.ShowMouse = false;
                    }
                }

            }
            else
            {
                // Leftover time past one second is dropped when elapsed resets, so each tick takes
                // at least one full second of accumulated time.
                if (spawnWait > 0)
                {
                    elapsed += elapsedTime;
                    if (elapsed >= 1f)
                    {
                        spawnWait--;
                        elapsed = 0;

                        // The cue marks the moment the cards become selectable.
                        if (spawnWait == 0)
                            GlobalShare.AudioEngine.PlayCue(SoundEffects.Menu_Select2Alt);
                    }
                }
            }
        }

        /// <summary>
        /// Draws nothing while hidden or during the delay. After the delay it shows, in priority
        /// order, the waiting line, the countdown line or the selection screen; all draws use layer
        /// depth 1.
        /// </summary>
        public void Draw(SpriteBatch sb, float elapsedTime)
        {
            if (!Visible)
                return;

            if (displayDelay <= 0)
            {
                if (WaitingForPlayers)
                {
                    spawnMessage.Remove(0, spawnMessage.Length);
                    spawnMessage.Append(spawnMessage3);

                    Color messageColor = new Color(1, 1, 1, alpha);
                    // The fade is per Draw call, not per second, so it takes about 100 frames to
                    // reach full opacity.
                    if (alpha < 1)
                        alpha += .01f;

                    var mesasureMessage = screenManager.Font.MeasureString(spawnMessage);
                    // 640 is the centre of the 1280-wide layout, so subtracting half the measured
                    // width centres the line.
                    var messagePosition = new Vector2(640 - mesasureMessage.X / 2, 280);
                    sb.DrawString(screenManager.Font, spawnMessage, messagePosition, messageColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
                }
                else if (spawnWait > 0)
                {
                    // With spawnWait 3 the line reads "Ready to Spawn in " followed by the
                    // helper's formatting of 3, then "...".
                    spawnMessage.Remove(0, spawnMessage.Length);
                    spawnMessage.Append(spawnMessage1);
                    Discord.Utility.TwoDigitFormat(spawnMessage, spawnWait);
                    spawnMessage.Append(spawnMessage2);

                    var mesasureMessage = screenManager.Font.MeasureString(spawnMessage);
                    var messagePosition = new Vector2(640 - mesasureMessage.X / 2, 280);
                    sb.DrawString(screenManager.Font, spawnMessage, messagePosition, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
                }
                else
                {
                    var backingColor = Color.LightGray;
                    byte bcAlpha = 255;
                    backingColor.A = bcAlpha;

                    Color highlightColor = ColorScheme.GreenTeamColor;
                    if (GlobalShare.LocalPlayer.Team == Team.Red)
                        highlightColor = ColorScheme.RedTeamColor;

                    // Counting up only while the cards are shown, so the pulse pauses during the
                    // delay and the countdown.
                    highLightTime += elapsedTime;
                    if (highLightTime > 360)
                        highLightTime = 0;

                    // (sin + 1) / π lies between 0 and about 0.64. For example, at highLightTime 0
                    // it is 1/π ≈ 0.32, and at its peak 2/π ≈ 0.64, so the outline below never
                    // goes fully black.
                    float highLightSin = ((float)Math.Sin((double)(highLightTime * 4)) + 1) / (float)Math.PI;

                    // The selected card's outline and label pulse between white and about 64 % of
                    // the way to black, at four radians per unit of highLightTime.
                    var backingHighlightColor = Color.Lerp(Color.White, new Color(0, 0, 0, 255), highLightSin);

                    // Two draws over the same band from y 153 (yBase − 42) that is 442 pixels
                    // tall: a translucent black one a pixel wider on each side, then one in solid
                    // black at screen width.
                    GraphicUtil.DrawRectangle(sb,
                        new Rectangle(-1, yBase - 42, 1282, 442),
                        new Color(0f, 0f, 0f, .4f));
                    GraphicUtil.RectangleDrawer.Draw(sb,
                        new Rectangle(0, yBase - 42, 1280, 442),
                        Color.Black);

                    // Green art is the default, and the red set replaces it only when the local
                    // team is Red, so any other team shows green.
                    strikerTexture = greenStrikerTexture;
                    gruntTexture = greenGruntTexture;
                    destroyerTexture = greenDestroyerTexture;

                    srcstrikerTexture = srcgreenStrikerTexture;
                    srcgruntTexture = srcgreenGruntTexture;
                    srcdestroyerTexture = srcgreenDestroyerTexture;

                    if (GlobalShare.LocalPlayer.Team == Team.Red)
                    {
                        strikerTexture = redStrikerTexture;
                        gruntTexture = redGruntTexture;
                        destroyerTexture = redDestroyerTexture;

                        srcstrikerTexture = srcredStrikerTexture;
                        srcgruntTexture = srcredGruntTexture;
                        srcdestroyerTexture = srcredDestroyerTexture;
                    }

                    // Sprite tints multiply the texture colour, so black turns unselected
                    // characters into silhouettes and white shows the selected one in full colour.
                    Color strikerTextureTint = Color.Black;
                    Color gruntTextureTint = Color.Black;
                    Color destroyerTextureTint = Color.Black;

                    // Any index other than Striker or Grunt lights the Destroyer card.
                    if (SelectedIndex == (int)PlayerClass.Striker) strikerTextureTint = Color.White;
                    else if (SelectedIndex == (int)PlayerClass.Grunt) gruntTextureTint = Color.White;
                    else destroyerTextureTint = Color.White;

                    //striker
                    float strikerTextWidth = screenManager.Font.MeasureString(striker).X * .7f;

                    // The selected card takes the team colour; the others use light grey, with the
                    // Grunt and Destroyer backings 10 and 20 steps lighter per channel.
                    GraphicUtil.DrawRectangle(sb,
                        new Rectangle(strikerCenter - charBackingWidth / 2, yBase, charBackingWidth, charBackingHeight),
                        SelectedIndex == (int)PlayerClass.Striker ? highlightColor : backingColor);
                    GraphicUtil.RectangleDrawer.Draw(sb,
                        new Rectangle(strikerCenter - charBackingWidth / 2, yBase, charBackingWidth, charBackingHeight),
                        SelectedIndex == (int)PlayerClass.Striker ? backingHighlightColor : Color.Black);

                    sb.DrawString(screenManager.Font, striker,
                        new Vector2(strikerCenter - strikerTextWidth / 2, yBase - 5),
                        SelectedIndex == (int)PlayerClass.Striker ? backingHighlightColor : Color.Black,
                        0, Vector2.Zero, .7f, SpriteEffects.None, 1);

                    // The source rectangle keeps only the X and Y of the loaded art and uses a
                    // fixed 300×433 size. The offsets (−155, −40) and scale 0.9 place the figure
                    // over the card.
                    sb.Draw(strikerTexture,
                        new Vector2(strikerCenter - 155, yBase - 40),
                        new Rectangle(srcstrikerTexture.X, srcstrikerTexture.Y, 300, 433),
                        strikerTextureTint,
                        0,
                        Vector2.Zero, .9f, SpriteEffects.None, 1);

                    //grunt
                    float gruntTextWidth = screenManager.Font.MeasureString(grunt).X * .7f;

                    GraphicUtil.DrawRectangle(sb,
                        new Rectangle(gruntCenter - charBackingWidth / 2, yBase, charBackingWidth, charBackingHeight),
                        SelectedIndex == (int)PlayerClass.Grunt ? highlightColor : new Color(backingColor.R + 10, backingColor.G + 10, backingColor.B + 10, backingColor.A));
                    GraphicUtil.RectangleDrawer.Draw(sb,
                        new Rectangle(gruntCenter - charBackingWidth / 2, yBase, charBackingWidth, charBackingHeight),
                        SelectedIndex == (int)PlayerClass.Grunt ? backingHighlightColor : Color.Black);

                    sb.DrawString(screenManager.Font, grunt,
                        new Vector2(gruntCenter - gruntTextWidth / 2, yBase - 5),
                        SelectedIndex == (int)PlayerClass.Grunt ? backingHighlightColor : Color.Black,
                        0, Vector2.Zero, .7f, SpriteEffects.None, 1);

                    // Grunt art is cut at a fixed 400×347, drawn at 0.89 scale and mirrored
                    // horizontally; its offsets are tuned for that flipped image.
                    sb.Draw(gruntTexture,
                        new Vector2(gruntCenter - 168, yBase + 41),
                        new Rectangle(srcgruntTexture.X, srcgruntTexture.Y, 400, 347),
                        gruntTextureTint,
                        0,
                        Vector2.Zero, .89f, SpriteEffects.FlipHorizontally, 1);

                    //destroyer
                    float destroyerTextWidth = screenManager.Font.MeasureString(destroyer).X * .7f;

                    GraphicUtil.DrawRectangle(sb,
                        new Rectangle(destroyerCenter - charBackingWidth / 2, yBase, charBackingWidth, charBackingHeight),
                        SelectedIndex == (int)PlayerClass.Destroyer ? highlightColor : new Color(backingColor.R + 20, backingColor.G + 20, backingColor.B + 20, backingColor.A));
                    GraphicUtil.RectangleDrawer.Draw(sb,
                        new Rectangle(destroyerCenter - charBackingWidth / 2, yBase, charBackingWidth, charBackingHeight),
                        SelectedIndex == (int)PlayerClass.Destroyer ? backingHighlightColor : Color.Black);

                    sb.DrawString(screenManager.Font, destroyer,
                        new Vector2(destroyerCenter - destroyerTextWidth / 2, yBase - 5),
                        SelectedIndex == (int)PlayerClass.Destroyer ? backingHighlightColor : Color.Black,
                        0, Vector2.Zero, .7f, SpriteEffects.None, 1);

                    // Destroyer art takes its width from the loaded rectangle and a fixed height
                    // of 351.
                    sb.Draw(destroyerTexture, new Vector2(destroyerCenter - 164, yBase + 34), new Rectangle(srcdestroyerTexture.X, srcdestroyerTexture.Y, srcredDestroyerTexture.Width, 351), destroyerTextureTint, 0f, Vector2.Zero, .9f, SpriteEffects.None, 1f);


                    // The prompt bar sits below the cards: the button is at y 575 (yBase + 380)
                    // and its label is 20 pixels right and 24 pixels up.
                    var buttonXConfirmPos = new Vector2(226, yBase + 380);

                    Vector2 buttonXConfirmTextPos = new Vector2(buttonXConfirmPos.X + 20, buttonXConfirmPos.Y - 24);

                    // The bar starts 19 pixels above the button centre and is 40 pixels tall, so
                    // the button icons sit inside it.
                    var barRect = new Rectangle(0, (int)(buttonXConfirmPos.Y - 19), 1280, 40);

                    GraphicUtil.DrawRectangle(sb, barRect, new Color(0f, 0f, 0f, .9f));
                    GraphicUtil.RectangleDrawer.Draw(sb, barRect, new Color(0f, 0f, 0f, .8f));

                    // The Spawn prompt always shows the A-button icon at 0.4 scale, along with its
                    // label.
                    GraphicUtil.DrawButton(sb, buttonXConfirmPos, Buttons.A, 0.4f);
                    sb.DrawString(screenManager.Font, markReady, buttonXConfirmTextPos, Color.White, 0, Vector2.Zero, .65f, SpriteEffects.None, 1);

                    var colorButtonPos = new Vector2(buttonXConfirmPos.X + 180, buttonXConfirmPos.Y);

                    Vector2 textPos = new Vector2(colorButtonPos.X + 20, colorButtonPos.Y - 24);

                    // The team colour prompt is drawn only in Deathmatch, which is also the only
                    // game type where Update honours X.
                    if (GlobalShare.world.GameType == GameType.Deathmatch)
                    {
                        GraphicUtil.DrawButton(sb, colorButtonPos, Buttons.X, 0.4f);
                        sb.DrawString(screenManager.Font, txtColor, textPos, Color.White, 0, Vector2.Zero, .65f, SpriteEffects.None, 1);

                        Color col = ColorScheme.GreenTeamColor;
                        if (GlobalShare.LocalPlayer.Team == Team.Red)
                        {
                            col = ColorScheme.RedTeamColor;
                        }

                        // The swatch is placed 120 pixels right of the X icon: a 20×20 square in
                        // the local team's colour, centred on the button's y.
                        colorButtonPos.X += 120;

                        GraphicUtil.DrawRectangle(sb, new Rectangle((int)colorButtonPos.X, (int)colorButtonPos.Y - 9, 20, 20),
                            col);
                        GraphicUtil.RectangleDrawer.Draw(sb, new Rectangle((int)colorButtonPos.X, (int)colorButtonPos.Y - 9, 20, 20),
                            Color.Black);
                    }

                }
            }
        }
    }
}

/*
 * Base class for screens. It tracks a transition position running from 1 (fully off) to 0 (fully
 * on), which Update moves each frame depending on whether the screen is exiting, covered or
 * uncovered. ScreenState, TransitionAlpha and IsActive are all derived from that position.
 * Subclasses override the content, input and drawing hooks. ExitScreen either removes the screen
 * at once or sets the exiting flag so that Update fades it off and then removes it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectX.ScreenManagment
{
    public abstract class GameScreen
    {
        protected GameScreen()
        {
        }

	    protected bool isExiting;

	    protected bool otherScreenHasFocus;

	    protected ScreenState screenState = ScreenState.TransitionOn;

	    protected TimeSpan transitionOffTime = TimeSpan.Zero;

	    protected TimeSpan transitionOnTime = TimeSpan.Zero;

	    /// <summary>
	    /// Starts at 1, fully transitioned off, so a new screen fades in from invisible.
	    /// </summary>
	    protected float transitionPosition = 1f;
        public bool ForceHidden = false;
        public bool AlwaysTop = false;
        public bool IsPopup { get; protected set; }
        public TimeSpan TransitionOnTime { get { return transitionOnTime; } protected set { transitionOnTime = value; } }
        public TimeSpan TransitionOffTime { get { return transitionOffTime; } protected set { transitionOffTime = value; } }
        public float TransitionPosition { get { return transitionPosition; } set { transitionPosition = value; } }
        /// <summary>
        /// Alpha is the inverse of the position: 0 gives 255, 1 gives 0, and 0.5 gives 127 because
        /// the byte cast truncates 127.5.
        /// </summary>
        public byte TransitionAlpha { get { return (byte) (255 - (TransitionPosition*255)); } }
        public ScreenState ScreenState { get { return screenState; } set { screenState = value; } }
        public bool IsExiting { get { return isExiting; } set { isExiting = value; } }
        public bool IsActive { get { return !otherScreenHasFocus && (screenState == ScreenState.TransitionOn || screenState == ScreenState.Active); } }
        public ScreenManager ScreenManager { get; internal set; }

	    public virtual void LoadContent()
        {
        }

	    public virtual void UnloadContent()
        {
        }

	    /// <summary>
	    /// Exiting is checked before covering, so a covered screen that is exiting still completes
	    /// its fade and removal; the flag is cleared only after RemoveScreen has been called.
	    /// </summary>
	    public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            this.otherScreenHasFocus = otherScreenHasFocus;
            if (isExiting)
            {
                screenState = ScreenState.TransitionOff;
                if (!UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    ScreenManager.RemoveScreen(this);
                    isExiting = false;
                }
            }
            else if (coveredByOtherScreen)
            {
                if (UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    screenState = ScreenState.TransitionOff;
                }
                else
                {
                    screenState = ScreenState.Hidden;
                }
            }
            else
            {
                if (UpdateTransition(gameTime, transitionOnTime, -1))
                {
                    screenState = ScreenState.TransitionOn;
                }
                else
                {
                    screenState = ScreenState.Active;
                }
            }
        }

	    /// <summary>
	    /// Moves the position by elapsed time divided by the duration, in the given direction.
	    /// Returns false once the position reaches or passes 0 or 1, clamping it there. A zero
	    /// duration gives a step of 1 and finishes in one call; with 250 ms and 16.7 ms frames each
	    /// step is about 0.067, so the transition takes about 15 frames.
	    /// </summary>
	    protected bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float transitionDelta;
            if (time == TimeSpan.Zero)
                transitionDelta = 1f;
            else
                transitionDelta = (float) (gameTime.ElapsedGameTime.TotalMilliseconds/time.TotalMilliseconds);
            transitionPosition += transitionDelta*direction;
            if ((transitionPosition <= 0) || (transitionPosition >= 1))
            {
                transitionPosition = MathHelper.Clamp(transitionPosition, 0f, 1f);
                return false;
            }
            return true;
        }

	    public virtual void HandleInput(InputState input)
        {
        }

	    public abstract void Draw(SpriteBatch screenSpriteBatch, GameTime gameTime);

	    public virtual void DrawAdditive(SpriteBatch screenSpriteBatch, GameTime gameTime)
        {
        }

	    /// <summary>
	    /// With no off time there is nothing to fade, so the screen is removed right away;
	    /// otherwise Update runs the fade and then removes it.
	    /// </summary>
	    public virtual void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
            {
                ScreenManager.RemoveScreen(this);
            }
            else
            {
                isExiting = true;
            }
        }
    }
}

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectX.ScreenManagment.Screens
{
    /// <summary>
    /// The session-property slots the lobby keeps its settings in. Searches and invites read
    /// slots 0 (game type), 4 (version) and 5 (private match) by number; slot 6 is the lobby's
    /// own.
    /// </summary>
    public enum SessionNetworkIndex
    {
        GameType = 0,
        MapIndex = 1,
        ScoreLimit = 2,
        TimeLimit = 3,
        GameVersion = 4,
        MatchType = 5,
        BotLimit = 7,
        BotSkill = 8,
    }

    /// <summary>
    /// A "please wait" popup over an asynchronous operation. It polls the operation each update
    /// (a null operation counts as complete), raises OperationCompleted once, and leaves.
    /// </summary>
    public class NetworkBusyScreen : GameScreen
    {
        readonly string message;
        readonly IAsyncResult asyncResult;
        bool completed;

        public event EventHandler<OperationCompletedEventArgs> OperationCompleted;

        public NetworkBusyScreen(string message, IAsyncResult asyncResult)
        {
            this.message = message;
            this.asyncResult = asyncResult;
            IsPopup = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.1);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (!completed && (asyncResult == null || asyncResult.IsCompleted))
            {
                completed = true;
                OperationCompleted?.Invoke(this, new OperationCompletedEventArgs(asyncResult));
                ExitScreen();
            }
        }

        public override void Draw(SpriteBatch spritebatch, GameTime gameTime)
        {
            ScreenManager.FadeBackBufferToBlack(spritebatch, TransitionAlpha * 2 / 3);
            Vector2 size = ScreenManager.Font.MeasureString(message) * 0.7f;
            spritebatch.DrawString(ScreenManager.Font, message, new Vector2(640f, 360f) - size / 2,
                new Color(255, 255, 255, (int)TransitionAlpha), 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
        }
    }
}

/*
 * Small alert announcing that a player joined or left, drawn right-aligned with the player's name
 * tinted by team.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectX.Graphics.GUI;

public class JoinLeaveAlert : TinyAlert
{
    private static readonly string Joined = " joined the match.";
    private static readonly string Exited = " exited the match.";
    public bool Join;
    public StringBuilder DrawMessage;
    private SpriteFont font;
    public Team Team;
    private Color color;
    private PlayerData player;

    public JoinLeaveAlert()
    {
        DrawMessage = new StringBuilder();
        // The font comes from the shared content manager, so setting Spacing changes the cached
        // font that every other loader of this asset also receives.
        font = GlobalShare.SharedContent.Load<SpriteFont>("Fonts/bank27");
        font.Spacing = -10;
    }

    public void Init(bool join, PlayerData playerData, float startY)
    {
        DoubleLine = false;
        Exiting = false;
        player = playerData;
        Join = join;
        Team = playerData.Team;
        // Clearing the builder instead of replacing it lets a pooled instance be reused; the text
        // becomes the gamertag followed by the join or exit suffix.
        DrawMessage.Remove(0, DrawMessage.Length);
        DrawMessage.Append(playerData.GamerTag);
        var localPlayerTeam = GlobalShare.LocalPlayer.Team;
        if (Join)
            DrawMessage.Append(Joined);
        else
            DrawMessage.Append(Exited);

        if (GlobalShare.world.GameType == GameType.Deathmatch)
            color = Color.White;
        else
            color = Team == Team.Red ? ColorScheme.RedTeamColor : ColorScheme.GreenTeamColor;

        CurrentY = startY;
        TargetY = CurrentY;
        DisplayTime = MaxDisplayTime;
        AlphaBlendOut = 0;
        TotalMessageLength = font.MeasureString(DrawMessage).X * Scale;
    }

    public override void Draw(SpriteBatch sb)
    {
        // Nothing is drawn during the first 0.3 s of display time.
        if (DisplayTime > MaxDisplayTime - 0.3f) return;
        var msgPosition = new Vector2(1220 - TotalMessageLength - GlobalShare.UserOverscanX, CurrentY + GlobalShare.UserOverscanY + 15);
        sb.DrawString(font, DrawMessage, msgPosition, Color.White * AlphaBlendOut, 0f, Vector2.Zero, Scale, SpriteEffects.None, 1);
        // The gamertag is redrawn in team color over the start of the white full message, so only
        // the name appears colored.
        sb.DrawString(font, player.GamerTag, msgPosition, color * AlphaBlendOut, 0f, Vector2.Zero, Scale, SpriteEffects.None, 1);
    }
}

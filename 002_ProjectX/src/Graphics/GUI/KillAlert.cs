/*
 * Small alert showing the killer's name, a skull icon and the victim's name, right-aligned near
 * the right edge of the screen. Init measures both names to choose one line or two, and Draw lays
 * the pieces out left to right from the computed width.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectX.Graphics.GUI;

public class KillAlert : TinyAlert
{
    private SpriteFont font;
    private StringBuilder Killer;
    private StringBuilder Killee;
    private Color KillerColor;
    private Color KilleeColor;
    private Texture2D skullTexture;
    private Rectangle srcRectSkull;
    private readonly float skullPadding = 0;
    private float killerNameLength;
    private float killeeNameLength;
    private float line2Length = 0;

    public KillAlert()
    {
        font = GlobalShare.SharedContent.Load<SpriteFont>("Fonts/bank27");
        Killer = new StringBuilder();
        Killee = new StringBuilder();
        font.Spacing = -10;
        Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "skull", out srcRectSkull, out skullTexture);
    }

    public void Init(PlayerData killee, PlayerData killer, float startY)
    {
        Exiting = false;
        DisplayTime = MaxDisplayTime;
        Killer.Remove(0, Killer.Length);
        Killee.Remove(0, Killee.Length);
        // When a player kills themselves the killer text stays empty, so only the skull and the
        // victim's name show.
        if (killee != killer)
            Killer.Append(killer.GamerTag);
        Killee.Append(killee.GamerTag);
        killerNameLength = font.MeasureString(Killer).X;
        killeeNameLength = font.MeasureString(Killee).X;

        DoubleLine = false;
        // The 190 limit is checked against unscaled widths; either name above it puts the victim's
        // name on a second line.
        if (killerNameLength > 190 || killeeNameLength > 190)
            DoubleLine = true;


        AlphaBlendOut = 0;

        CurrentY = startY;
        TargetY = CurrentY;
        SetColor(killee, out KilleeColor);
        SetColor(killer, out KillerColor);

        // TotalMessageLength is the first line's width, used to right-align it. With Scale 1,
        // skull width 30 and names 150 and 100, one line gives 280; two lines give 180 for the
        // first and 100 for the second.
        if (DoubleLine)
        {
            TotalMessageLength = (killerNameLength + skullPadding + srcRectSkull.Width + skullPadding) * Scale;
            line2Length = killeeNameLength * Scale;
        }
        else
            TotalMessageLength = (killerNameLength + skullPadding + srcRectSkull.Width + skullPadding + killeeNameLength) * Scale;
    }

    /// <summary>
    /// Deathmatch uses white for everyone; otherwise the Red team gets the red color and any other
    /// team green.
    /// </summary>
    private void SetColor(PlayerData player, out Color c)
    {
        if (GlobalShare.world.GameType == GameType.Deathmatch)
            c = Color.White;
        else if (player.Team == Team.Red)
            c = ColorScheme.RedTeamColor;
        else
            c = ColorScheme.GreenTeamColor;
    }

    public override void Draw(SpriteBatch sb)
    {
        if (DisplayTime > MaxDisplayTime - 0.3f) return;
        // The skull is red in Capture the Flag and white otherwise.
        var c = GlobalShare.world.GameType == GameType.CaptureTheFlag ? Color.Red : Color.White;
        var msgPosition = new Vector2(1220 - TotalMessageLength - GlobalShare.UserOverscanX, CurrentY + GlobalShare.UserOverscanY + 15);
        sb.DrawString(font, Killer, msgPosition, KillerColor * AlphaBlendOut, 0f, Vector2.Zero, Scale, SpriteEffects.None, 1);
        // Each piece starts where the previous one ends, measured in scaled units.
        msgPosition.X += killerNameLength * Scale + skullPadding;
        sb.Draw(skullTexture, msgPosition, srcRectSkull, c * AlphaBlendOut, 0, Vector2.Zero, Scale, SpriteEffects.None, 1);
        if (DoubleLine)
        {
            // move down a level
            msgPosition = new Vector2(1220 - line2Length - GlobalShare.UserOverscanX, CurrentY + AlertSystem.TinyAlertSpacing + GlobalShare.UserOverscanY + 15);
            // The second line is right-aligned on its own width, one spacing below the first.
            sb.DrawString(font, Killee, msgPosition, KilleeColor * AlphaBlendOut, 0f, Vector2.Zero, Scale, SpriteEffects.None, 1);
        }
        else
        {
            msgPosition.X += srcRectSkull.Width * Scale + skullPadding;
            sb.DrawString(font, Killee, msgPosition, KilleeColor * AlphaBlendOut, 0, Vector2.Zero, Scale, SpriteEffects.None, 1);
        }
    }
}

using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectX.Graphics.GUI;

/// <summary>
/// A one-row message of the corner list. It waits 0.3 s before it shows, fades in, slides to
/// TargetY as the list moves, and fades out over its last half second.
/// </summary>
public abstract class TinyAlert
{
    public float CurrentY;
    public float TargetY;
    public float DisplayTime;
    public float MaxDisplayTime = 5f;
    public float AlphaBlendOut;
    public float TotalMessageLength;
    public float Scale = 0.6f;
    public bool Exiting;
    public bool DoubleLine;

    public void Update(float elapsed)
    {
        DisplayTime -= elapsed;
        float shown = MaxDisplayTime - 0.3f - DisplayTime;
        AlphaBlendOut = MathHelper.Clamp(System.Math.Min(shown / 0.3f, DisplayTime / 0.5f), 0, 1);
        CurrentY = MathHelper.Lerp(CurrentY, TargetY, MathHelper.Clamp(elapsed * 10f, 0, 1));
    }

    public virtual void Draw(SpriteBatch sb)
    {
    }
}

/// <summary>
/// A plain message at the top of the corner list, white unless a subclass tints it.
/// </summary>
public class GenericAlert : TinyAlert
{
    protected readonly StringBuilder DrawMessage = new StringBuilder();
    protected Color TextColor = Color.White;
    private readonly SpriteFont font;

    public GenericAlert()
    {
        font = GlobalShare.SharedContent.Load<SpriteFont>("Fonts/bank27");
        font.Spacing = -10;
    }

    public void Init(string message)
    {
        DrawMessage.Clear();
        DrawMessage.Append(message);
        TextColor = Color.White;
        Show(35f);
    }

    /// <summary>
    /// Starts the alert at a row with the message already written.
    /// </summary>
    protected void Show(float startY)
    {
        Exiting = false;
        DoubleLine = false;
        CurrentY = startY;
        TargetY = CurrentY;
        DisplayTime = MaxDisplayTime;
        AlphaBlendOut = 0;
        TotalMessageLength = font.MeasureString(DrawMessage).X * Scale;
    }

    public override void Draw(SpriteBatch sb)
    {
        if (DisplayTime > MaxDisplayTime - 0.3f) return;
        var msgPosition = new Vector2(1220 - TotalMessageLength - GlobalShare.UserOverscanX, CurrentY + GlobalShare.UserOverscanY + 15);
        sb.DrawString(font, DrawMessage, msgPosition, TextColor * AlphaBlendOut, 0f, Vector2.Zero, Scale, SpriteEffects.None, 1);
    }
}

/// <summary>
/// "Name took the flag", and the like, tinted by the player's team.
/// </summary>
public class FlagAlert : GenericAlert
{
    public enum FlagMessage
    {
        PickedUp,
        Returned,
        Dropped,
        Captured,
    }

    static readonly string[] Texts = { " took the flag.", " returned the flag.", " dropped the flag.", " captured the flag!" };

    public void Init(FlagMessage message, PlayerData player, float startY)
    {
        DrawMessage.Clear();
        DrawMessage.Append(player.GamerTag);
        DrawMessage.Append(Texts[(int)message]);
        TextColor = player.Team == Team.Red ? ColorScheme.RedTeamColor : ColorScheme.GreenTeamColor;
        Show(startY);
    }
}

/*
 * Large centered "You killed" message: Init builds the text for a victim, Update counts down two
 * seconds while shrinking and then fading it, and Draw renders it with the victim's name in team
 * color.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ProjectX.Graphics.GUI;

public class PlayerKillAlert
{
    private static string killMessage = "You killed ";
    private static string exclamation = "!";
    private SpriteFont font;
    private StringBuilder Message;
    private StringBuilder PlayerName;
    public float DisplayTime;
    private float scale;
    private Color killeeColor;
    private float alphaBlendOut;
    private float killMessageLength;
    private float totalMessageLength;
    private readonly float minScale = 0.7f;
    private readonly float maxDisplayTime = 2f;

    public PlayerKillAlert()
    {
        font = GlobalShare.SharedContent.Load<SpriteFont>("Fonts/MenuFont1");
        Message = new StringBuilder();
        PlayerName = new StringBuilder();
        // The prefix never changes, so its width is measured once; Draw uses it to place the
        // colored name.
        killMessageLength = font.MeasureString(killMessage).X;
    }

    public void Init(PlayerData otherPlayer)
    {
        PlayerName.Remove(0, PlayerName.Length);
        Message.Remove(0, Message.Length);

        PlayerName.Append(otherPlayer.GamerTag);
        Message.Append(killMessage);
        Message.Append(otherPlayer.GamerTag);
        Message.Append(exclamation);

        totalMessageLength = font.MeasureString(Message).X;
        DisplayTime = maxDisplayTime;
        scale = 0.78f;
        alphaBlendOut = 1;

        killeeColor = ColorScheme.RedTeamColor;
        if (otherPlayer.Team == Team.Green)
            killeeColor = ColorScheme.GreenTeamColor;
    }

    /// <summary>
    /// From DisplayTime 2 down: nothing changes above 1.4; between 1.4 and 0.6 scale drops 0.012
    /// per call from 0.78 while above 0.7; from 0.6 alpha drops 0.01 per call. Both steps are per
    /// call, not scaled by elapsedTime.
    /// </summary>
    public void Update(float elapsedTime)
    {
        DisplayTime -= elapsedTime;
        if (DisplayTime <= 0.6f)
        {
            alphaBlendOut -= 0.010000001f;
        }
        else if (DisplayTime < maxDisplayTime - 0.6f)
        {
            if (scale > minScale)
            {
                scale -= 12f / 1000f;
            }
        }
    }

    public void Draw(SpriteBatch sb)
    {
        var y = 480f;
        // Centered on x 640: a message 400 wide at scale 0.78 starts at 640 - 156 = 484.
        var vPosition = new Vector2(640 - totalMessageLength * scale / 2, y);
        sb.DrawString(font, Message, vPosition, Color.White * alphaBlendOut, 0f, Vector2.Zero, scale, SpriteEffects.None, 1);
        // The name is drawn again over the white copy, starting at the prefix width pulled back by
        // 20 scaled units.
        sb.DrawString(font, PlayerName, new Vector2(vPosition.X + (killMessageLength * scale - 20 * scale), y), killeeColor * alphaBlendOut, 0f, Vector2.Zero, scale, SpriteEffects.None, 1);
    }
}

/*
 * Shared fixed colors for the two teams and for GUI highlighting; the highlight uses the red
 * team's RGB.
 */
using Microsoft.Xna.Framework;

namespace ProjectX
{
    public static class ColorScheme
    {
        public static readonly Color GreenTeamColor = new Color(71, 144, 107);
        public static readonly Color RedTeamColor = new Color(175, 80, 63);
        public static readonly Color GUIHighLightColor = new Color(175, 80, 63);
    }
}

/*
 * Sets the presence mode of the gamer signed in at GlobalShare.ControllingPlayer. It writes only
 * when the mode differs and does nothing if no gamer is signed in there.
 */
namespace ProjectX
{
    using Microsoft.Xna.Framework.GamerServices;

    public static class PresenceHelper
    {
        #region Public Methods

        public static void UpdatePresence(GamerPresenceMode mode)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[GlobalShare.ControllingPlayer];
            if (gamer != null)
            {
                if (gamer.Presence.PresenceMode != mode)
                {
                    gamer.Presence.PresenceMode = mode;
                }
            }
        }

        #endregion Public Methods
    }
}

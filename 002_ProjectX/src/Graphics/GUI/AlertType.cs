/*
 * The two kinds of alert: a kill or a capture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProjectX.Graphics;

namespace ProjectX.Graphics.GUI
{
    public enum AlertType
    {
        Kill,
        Capture
    }
}

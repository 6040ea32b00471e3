using Microsoft.Xna.Framework;

namespace ProjectX.Graphics
{
    /// <summary>
    /// A named set of bloom values.
    /// </summary>
    public class BloomSettings
    {
        public readonly string Name;
        public readonly float BloomThreshold;
        public readonly float BlurAmount;
        public readonly float BloomIntensity;
        public readonly float BaseIntensity;
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

        public BloomSettings(string name, float bloomThreshold, float blurAmount, float bloomIntensity,
            float baseIntensity, float bloomSaturation, float baseSaturation)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        public static readonly BloomSettings[] PresetSettings =
        {
            new BloomSettings("Default", 0.25f, 4, 1.25f, 1, 1, 1),
            new BloomSettings("Soft", 0, 3, 1, 1, 1, 1),
            new BloomSettings("Desaturated", 0.5f, 8, 2, 1, 0, 1),
            new BloomSettings("Saturated", 0.25f, 4, 2, 1, 2, 0),
            new BloomSettings("Blurry", 0, 2, 1, 0.1f, 1, 1),
            new BloomSettings("Subtle", 0.5f, 2, 1, 1, 1, 1),
        };
    }

    /// <summary>
    /// The bloom post-process component. The world creates it and picks its settings but never
    /// adds it to the game or draws it, so it holds its settings and does no drawing.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        public BloomSettings Settings = BloomSettings.PresetSettings[0];

        public BloomComponent(Game game)
            : base(game)
        {
        }
    }
}

/*
 * Kinds of debris: two shell colours plus wood, rock and bone.
 */
namespace ProjectX.Graphics.Debris
{
    public enum DebrisType
    {
        GoldShell,
        RedShell,
        Wood,
        Rock,
        Bone
    }
}

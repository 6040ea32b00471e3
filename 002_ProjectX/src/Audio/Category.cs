/*
 * Sound categories; each Cue reads its category from its CategorySettings.
 */
namespace ProjectX.Audio
{
    public enum Category
    {
        Ambience,
        HUD,
        Menu,
        Weapon,
        Soldier
    }
}

/*
 * Grenade kinds, internal to the assembly; Explosive is explicitly zero.
 */
namespace ProjectX.Weapons
{
    internal enum GrenadeType
    {
        Explosive = 0,
        smoke,
        flash
    }
}

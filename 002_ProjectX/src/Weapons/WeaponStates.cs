/*
 * Weapon activity states and the byte-sized weapon model identifiers.
 */
namespace ProjectX.Weapons
{
    public enum WeaponState
    {
        Ready,
        Reloading,
        PuttingAway,
        PutAway,
        GettingOut,
        Sleeping,
        ThrowingItem,
        Melee
    }

    /// <summary>
    /// Byte values 0x00 to 0x05, one per weapon.
    /// </summary>
    public enum WeaponType : byte
    {
        M4 = 0x00,
        Hk45 = 0x01,
        Sniper = 0x02,
        Autoglock = 0x03,
        SAW = 0x04,
        RagingBull = 0x05
    }
}

/*
 * Enumerations describing a soldier: movement state, damage source, icon status, facing, class and
 * playback half.
 */
namespace ProjectX.Gameplay.Soldier
{
    /// <summary>
    /// Byte values 0x00 through 0x08; Dead and GameOver sit beside the movement states.
    /// </summary>
    public enum Soldier_State : byte
    {
        Standing = 0x00,
        Crouching = 0x01,
        Walking = 0x02,
        Jumping = 0x03,
        Falling = 0x04,
        Climbing = 0x05,
        Rolling = 0x06,
        Dead = 0x07,
        GameOver = 0x08,
    }
    public enum DamageType
    {
        Fall,
        Bullet,
        Grenade,
        Melee,
    }

    public enum PlayerIconStatus
    {
        Star,
        Reload
    }

    public enum Facing
    {
        Left,
        Right
    }

    /// <summary>
    /// Undecided is 0x00, so it is the default value of the type.
    /// </summary>
    public enum SoldierType : byte
    {
        Undecided = 0x00,
        Striker = 0x01,
        Grunt = 0x02,
        Destroyer = 0x03,
    }

    public enum PlayHalf
    {
        All,
        FirstHalf,
        LastHalf,
    }
}

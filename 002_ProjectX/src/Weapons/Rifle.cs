/*
 * Adds a climb put-away animation to a weapon; PutAwayClimbUpdate moves the attachment to the
 * holster mount during it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Discord;
using Discord.Collisions;
using Discord.Particles;
using ProjectX.Audio;
using ProjectX.Gameplay.Soldier;
using ProjectX.Gameplay;
using Discord.SkeletalAnimation;

namespace ProjectX.Weapons
{
    public class Rifle : Weapon
    {
        protected bool PuttingAwayClimb;
        protected Animation _putAwayClimb;

        public Rifle(SoldierClassData soldier) : base(soldier)
        {
        }

        /// <summary>
        /// Holsters on frame 4. It also holsters and clears the flag when the animation has stopped
        /// while PuttingAwayClimb is still set.
        /// </summary>
        public virtual void PutAwayClimbUpdate()
        {
            if (_putAwayClimb.Active)
            {
                if (_putAwayClimb.CurrentFrame == 4)
                {
                    Attachment.CurrentMountPoint = Holster;
                }
            }
            else
            {
                if (PuttingAwayClimb)
                {
                    PuttingAwayClimb = false;
                    Attachment.CurrentMountPoint = Holster;
                }
            }
        }
    }
}

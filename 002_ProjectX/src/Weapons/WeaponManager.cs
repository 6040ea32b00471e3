/*
 * Owns a soldier's primary and secondary weapons, chosen by soldier type, and routes each frame's
 * input to whichever one is selected. Switching works through weapon states. The primary is
 * holstered at once into PutAway, while the secondary animates through PutAway(). Once PutAway is
 * reached, Update flips the selection and calls GetOut on the other weapon. Climbing sends a Ready
 * weapon to sleep and leaving the climb wakes it. Grenade count, selection and current ammo are
 * sent over the network as a fixed byte, bool, ushort, ushort sequence.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;

using ProjectX.Gameplay.Soldier;
namespace ProjectX.Weapons
{
    public class WeaponManager
    {
        #region Variables
        public Weapon Primary;
        public Weapon Secondary;
        internal SoldierClassData SoldierData;
        public int Grenades;
        #endregion

        /// <summary>
        /// Depends only on PrimarySelected, so changing that flag swaps the weapon that every other
        /// member works on.
        /// </summary>
        public Weapon SelectedWeapon
        {
            get
            {
                return PrimarySelected ? Primary : Secondary;
            }
        }
        public bool PrimarySelected = true;

        #region Initialize
        public WeaponManager(SoldierClassData soldier1)
        {
            SoldierData = soldier1;

            // Each handled soldier type gets a fixed primary/secondary pair, and the primary is
            // selected.
            switch (soldier1.SoldierType)
            {
                case SoldierType.Striker:
                    Primary = new WeaponSniper(this);
                    Secondary = new WeaponGlock(this);
                    SelectWeapon(true); // set global gun
                    break;
                case SoldierType.Grunt:
                    Primary = new WeaponAk47(this);
                    Secondary = new WeaponColt45(this);
                    SelectWeapon(true); // set global gun
                    break;
                case SoldierType.Destroyer:
                    Primary = new WeaponM60(this);
                    Secondary = new WeaponDesertEagle(this);
                    SelectWeapon(true); // set global gun
                    break;
            }

        }
        /// <summary>
        /// Assigns PrimarySelected directly instead of calling SelectWeapon, so the camera zoom is
        /// not changed here. The primary is mounted in the hand, set to the standing aim and made
        /// Ready.
        /// </summary>
        public void Initialize()
        {
            // Ammo
            RefillAmmo(true);

            // set default weapon
            PrimarySelected = true;

            if (SelectedWeapon.Attachment.CurrentMountPoint != SelectedWeapon.Hand)
                SelectedWeapon.Attachment.CurrentMountPoint = SelectedWeapon.Hand;
            SelectedWeapon.SetStandAim();

            SelectedWeapon.State = WeaponState.Ready;
        }

        public void CleanUp()
        {
            SelectedWeapon.CleanUp();
        }
        #endregion Initialize

        #region Weapon Funcs
        public void SelectWeapon(bool primary)
        {
            PrimarySelected = primary;
            // Only the local soldier's camera follows the weapon's zoom, for example 0.72 for the
            // M60.
            if (SoldierData.Soldier.IsLocal)
                GlobalShare.Camera.TargetZoom = SelectedWeapon.ZoomValue;
        }
        /// <summary>
        /// Always restores the reserves. Clips are filled only when includeCurrentClips is true;
        /// for the M60 that gives AmmoTotal 300 and Ammo 100.
        /// </summary>
        public void RefillAmmo(bool includeCurrentClips)
        {
            Primary.AmmoTotal = Primary.AmmoMax;
            Secondary.AmmoTotal = Secondary.AmmoMax;

            if (includeCurrentClips)
            {
                Primary.Ammo = Primary.AmmoMaxClip;
                Secondary.Ammo = Secondary.AmmoMaxClip;
            }

            Grenades = Settings.GrenadeCount;
        }
        #endregion Weapon Funcs

        #region Update
        public void Update(ref SoldierInput soldierInput, ref SoldierInput lastSoldierInput, float elapsedTime)
        {
            Soldier_State state = SoldierData.SoldierStateMachine.CurrentState.State;

            // Only a Ready weapon is put to sleep while climbing, so a weapon in another state
            // keeps updating normally.
            if (state == Soldier_State.Climbing)
            {
                if (SelectedWeapon.State != WeaponState.Sleeping && SelectedWeapon.State == WeaponState.Ready)
                {
                    SelectedWeapon.State = WeaponState.Sleeping;
                    SelectedWeapon.Sleep();
                }
            }
            else
            {
                if (SelectedWeapon.State == WeaponState.Sleeping)
                {
                    SelectedWeapon.State = WeaponState.Ready;
                    SelectedWeapon.WakeUp();
                }

            }

            if (SelectedWeapon.State == WeaponState.Sleeping)
                SelectedWeapon.UpdateSleep();

            // A switch is ignored while a grenade is live, while the weapon sleeps and during a
            // melee.
            if (soldierInput.IsSwitchingWeapon && !SelectedWeapon._liveGrenade && SelectedWeapon.State != WeaponState.Sleeping && !(SelectedWeapon.State == WeaponState.Melee))
            {

                if (PrimarySelected)
                {
                    if (SoldierData.Soldier.IsSniping)
                        SoldierData.Soldier.IsSniping = false;

                    // The primary skips the put-away animation: it is holstered and set straight
                    // to PutAway, so the selection flips in this same Update.
                    SelectedWeapon.Attachment.CurrentMountPoint = SelectedWeapon.Holster;
                    SelectedWeapon.State = WeaponState.PutAway;
                    SelectedWeapon.CleanUp();
                }
                else
                {
                    // The secondary goes through PutAway(), which only acts from Ready.
                    if (SelectedWeapon.State != WeaponState.PuttingAway)
                    {
                        SelectedWeapon.PutAway();
                    }


                }

                if (SoldierData.Soldier.IsLocal)
                {
                    GlobalShare.HUD.UpdateAmmoClip();
                    GlobalShare.HUD.UpdateAmmoCache();
                }
            }

            // Completes a switch once the current weapon reports PutAway, whether that came from
            // the instant primary path or a finished secondary animation.
            if (SelectedWeapon.State == WeaponState.PutAway)
            {
                SelectWeapon(!PrimarySelected);
                SelectedWeapon.GetOut();
            }

            if (SelectedWeapon.State == WeaponState.Ready && !SelectedWeapon._liveGrenade)
            {
                // Reloading
                if (soldierInput.IsReloading && !SoldierData.Soldier.LastInput.IsReloading)
                {
                    SelectedWeapon.Reload();
                }
                else if (soldierInput.IsFiring)
                {
                    // Passes whether firing was held last frame.
                    SelectedWeapon.Fire(lastSoldierInput.IsFiring);
                }
                else if (soldierInput.IsMeleeAttack)
                {
                    SelectedWeapon.MeleeAttack();
                }
            }
            // Runs every frame regardless of state, so state handlers such as Reloading and
            // GettingOut advance here.
            SelectedWeapon.Update(elapsedTime);
        }
        #endregion Update

        #region Draw
        public void DrawAddative(SpriteBatch spritebatch)
        {
            SelectedWeapon.DrawAdditive(spritebatch);
        }

        public void Draw(SpriteBatch spritebatch)
        {
            SelectedWeapon.Draw(spritebatch);
        }

        public void DrawHud(SpriteBatch spriteBatch)
        {
            SelectedWeapon.DrawCrossHire(spriteBatch);
        }
        #endregion Draw

        #region Packet Read/Write
        public void ReadPacket(PacketReader packetReader)
        {
            // Fields are read in the same order WritePacket writes them: byte, bool, ushort,
            // ushort.
            Grenades = packetReader.ReadByte();

            bool primarySelected = packetReader.ReadBoolean();
            if (PrimarySelected != primarySelected)
            {
                // A remote selection change starts the same switch as local input, but only when
                // the weapon is Ready.
                if (SelectedWeapon.State == WeaponState.Ready)
                {
                    if (PrimarySelected)
                    {
                        SelectedWeapon.Attachment.CurrentMountPoint = SelectedWeapon.Holster;
                        SelectedWeapon.State = WeaponState.PutAway;
                    }
                    else
                    {
                        if (SelectedWeapon.State != WeaponState.PuttingAway)
                        {
                            SelectedWeapon.PutAway();
                        }
                    }
                }
                else
                {
                    // Otherwise both ammo fields are still read to keep the reader aligned, and
                    // this packet's ammo is discarded.
                    packetReader.ReadUInt16(); // Ammo
                    packetReader.ReadUInt16(); // Ammo Total
                    return;
                }
            }

            // Applied to the weapon selected at this point; if a switch just started, the
            // selection itself flips later in Update.
            SelectedWeapon.Ammo = packetReader.ReadUInt16();
            SelectedWeapon.AmmoTotal = packetReader.ReadUInt16();
        }

        internal void WritePacket(PacketWriter packetWriter)
        {
            // Grenades is sent as a single byte, so only values 0 to 255 arrive unchanged.
            packetWriter.Write((byte)Grenades);

            packetWriter.Write(PrimarySelected);

            // Only the selected weapon's ammo is sent, each value as an unsigned 16-bit number.
            packetWriter.Write((ushort)SelectedWeapon.Ammo);
            packetWriter.Write((ushort)SelectedWeapon.AmmoTotal);
        }
        #endregion Packet Read/Write
    }
}

/*
 * Runs a supply pack dropped at its owner's position. The pack pops upward, falls until a raycast
 * finds ground, and rewards the first live soldier its body touches with health, ammo and a
 * grenade. In a local session the reward is applied here; in a networked one the owner's machine
 * sends a Pack packet naming the picker. After GiveReward the pack flies toward the picker while
 * fading and shrinking, then Kill parks the body and puts it to sleep. LoadCollisions must run
 * before Initialize, and Update and Draw do nothing while Enabled is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Discord;
using Discord.Collisions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProjectX.Graphics.GUI;
using ProjectX.Gameplay.Soldier;
using Microsoft.Xna.Framework.Net;

namespace ProjectX.Entity
{
    public class Pack
    {
        private Body body;
        public Vector2 Position { get { return body.Position; } }
        private readonly Texture2D texture;
        public bool Enabled;
        /// <summary>
        /// True during the initial rise. Soldiers are ignored while it is set, and touching
        /// anything that is not a soldier ends it.
        /// </summary>
        private bool flyUp;
        private bool onGround = false;
        /// <summary>
        /// The highlight alpha rises by this amount each update and wraps to 0 at 1, giving a
        /// 50-update pulse.
        /// </summary>
        private readonly float highlightRate = 0.02f;
        private float highlightAlpha = 0;
        private float alpha = 1; 
        private float scale = 1;
        private const float maxScale = 1.2f;
        /// <summary>
        /// Set by StartKill; it switches Update to the fly-to-picker fade-out.
        /// </summary>
        private bool effectOut;
        private Vector2 origin;
        private Soldier owner;
        /// <summary>
        /// The soldier who took the pack. GiveReward sets it, and both the fade-out and Kill need
        /// it.
        /// </summary>
        private Soldier pickerupper;
        private Vector2 startPosition;
        private Vector2 velocity;

        public Pack(Soldier owner)
        {
            this.owner = owner;
            texture = GlobalShare.MapContent.Load<Texture2D>("Textures/Entity/pack");
            // The texture holds two 43x53 frames side by side, so a quarter of its width is
            // roughly half of one frame.
            origin = new Vector2((texture.Width / 2) / 2, texture.Height / 2);
            Enabled = false;
        }

        public void LoadCollisions()
        {
            // A 42 by 50 box centred on the position, in category 9 and colliding with categories
            // 1 and 3. It sleeps until Initialize wakes it.
            this.body = new Body();
            List<Vector2> initBody = new List<Vector2>();
            initBody.Add(new Vector2(-21, -25));
            initBody.Add(new Vector2(21, -25));
            initBody.Add(new Vector2(21, 25));
            initBody.Add(new Vector2(-21, 25));
            body.SetPolygon(initBody);
            body.Material = Material.ElasticMetal;
            body.Polygons[0].Type = CollisionCatagory.Cat9;
            body.Polygons[0].CollidesWith = CollisionCatagory.Cat1 | CollisionCatagory.Cat3;
            body.IsSleeping = true;
        }

        public void Initialize()
        {
            Enabled = true;
            onGround = false;
            // The fall speed is a fixed Settings.Gravity per update, not an acceleration.
            this.velocity = new Vector2(0, Settings.Gravity);
            body.IsSleeping = false;
            body.Position = owner.Body.Position;
            startPosition = owner.Body.Position;
            flyUp = true;
            body.SyncPolygons();

            // The pack starts faded to 0.3 and at half scale; Update raises both toward full.
            this.highlightAlpha = 0;
            this.alpha = 0.3f;
            this.scale = 0.5f;
            effectOut = false;
        }

        public void StartKill()
        {
            effectOut = true;
        }

        public void Kill()
        {
            // Requires pickerupper to be set, which is why it is reached only through GiveReward
            // and the fade-out. The body is moved to (1280, 0) and put to sleep.
            GlobalShare.ParticleEffectManager1.SpawnEffect(Discord.Particles.ParticleEffectType.VFX_Pickup, pickerupper.Position);
            Enabled = false;
            body.Position = new Vector2(1280, 0);
            body.IsSleeping = true;
            body.SyncPolygons();
        }

        public void Update(float elapsedTime)
        {
            if (!Enabled)
                return;
            
            highlightAlpha += highlightRate;
            if (highlightAlpha >= 1)
                highlightAlpha = 0;


            if (effectOut)
            {
                // how far from the soldier are we
                Vector2 nearPosition = pickerupper.Position + pickerupper.Velocity;
                float distance = Vector2.Distance(nearPosition, Position);
                if (distance > 10)
                {
                    // direct towards 
                    Vector2 dir = Vector2.Normalize(nearPosition - Position);
                    Vector2 diff = dir*10;
                    body.Position += diff;
                }
                // Starting from an alpha of 1, steps of 0.075 reach zero after 14 updates, which
                // triggers Kill. Scale meanwhile shrinks by 0.05 per update down to about 0.8.
                alpha -= 0.075f;

                if (alpha <= 0)
                    Kill();

                if(scale> 0.8f)
                    scale -= 0.05f;
                
            }
            else
            {
                // From Initialize's 0.5 scale and 0.3 alpha, both reach their caps in 14 updates.
                if (scale < maxScale)
                {
                    scale += 0.05f;
                    if (scale > maxScale)
                        scale = maxScale;
                }

                if(alpha < 1)
                {
                    alpha += 0.05f;
                    if (alpha > 1)
                        alpha = 1;
                }

                if (flyUp)
                {
                    // Rises 6 units per update, because 300 / 50 is integer division. It stops
                    // once more than 60 above the start, which takes 11 updates, since 10 updates
                    // give exactly 60.
                    body.Position = body.Position + new Vector2(0, -(300 / 50));
                    if ((startPosition.Y - body.Position.Y) > 60)
                        flyUp = false;
                }
                else if (!onGround)
                {
                    // After the rise the pack falls until UpdateIsOnGround finds ground and zeroes
                    // its velocity.
                    body.Position = body.Position + velocity;
                    UpdateIsOnGround();
                    
                }

                // get items near me
                foreach (ContactEdge edge in body.GetContactList())
                {
                    // Category 3 contacts are soldiers, reached through the body's Tag. The first
                    // one that is active and alive gets the reward, and the scan stops.
                    Polygon p2 = edge.Poly;

                    PolygonCollisionResult r = SAT.PolygonCollision(body.Polygons[0], p2, velocity);
                    if (r.Intersect || r.WillIntersect)
                    {
                        if (p2.Type == CollisionCatagory.Cat3)
                        {
                            if (flyUp)
                                continue;

                            Soldier s = p2._body.Tag as Soldier;

                            if (s.Active && s.Life > 0)
                            {
                                SendReward(s);
                                break;
                            }
                        }
                        else
                        {
                            // Any other contact during the rise ends it and pushes the pack out by
                            // the minimum translation vector.
                            if (flyUp)
                            {
                                flyUp = false;
                                body.Position = body.Position + r.MinimumTranslationVector;
                            }
                        }
                    }
                }

                // The collision polygons follow the moved body only after this sync.
                body.SyncPolygons();
            }
        }

        /// <summary>
        /// Local sessions apply the reward immediately. Otherwise only the machine whose local
        /// player owns the pack sends a reliable, in-order Pack packet with the picker's player
        /// index. Putting the body to sleep makes the awake check fail afterwards, so the packet
        /// goes out once.
        /// </summary>
        private void SendReward(Soldier s)
        {
            if (GlobalShare.world.NetworkSession.SessionType == NetworkSessionType.Local)
                GiveReward(s);
            else
            {
                if(!body.IsSleeping && GlobalShare.LocalPlayer == owner.PlayerData)
                {

                    LocalNetworkGamer gamer = GlobalShare.world.NetworkSession.LocalGamers[0];

                    GlobalShare.world.PacketWriter.Write((byte)World.PacketTypes.Pack);
                    GlobalShare.world.PacketWriter.Write((byte)GlobalShare.world.GetPlayerIndex(s.PlayerData));
                    gamer.SendData(GlobalShare.world.PacketWriter, SendDataOptions.ReliableInOrder);
                    body.IsSleeping = true;
                }
            }
           
        }

        /// <summary>
        /// Health is restored by up to 25 without passing 100, so a soldier at 90 gets 10 and one
        /// at 40 gets 25.
        /// </summary>
        public void GiveReward(Soldier s)
        {
            // up to 25
            int lifeCount = 100 - s.Life;
            if (lifeCount > 25)
                lifeCount = 25;
            else if (lifeCount < 0)
                lifeCount = 0;

            int ammoCount = 0; 
            // Strikers get 20 to 70 percent of a primary clip and Destroyers 20 to 50 percent.
            // Grunts get three times a random count.
            switch (s.ClassData.SoldierType)
            {
                case SoldierType.Striker:
                    ammoCount= (int)Utility.RandomBetween(0.2f * s.WeaponManager.Primary.AmmoMaxClip, 0.7f * s.WeaponManager.Primary.AmmoMaxClip);
                   break;
                case SoldierType.Grunt:
                     ammoCount = 3 * Utility.RandomBetween(1, 7);
                    break;
                case SoldierType.Destroyer:
                    ammoCount= (int)Utility.RandomBetween(0.2f*s.WeaponManager.Primary.AmmoMaxClip, 0.5f * s.WeaponManager.Primary.AmmoMaxClip);
                    break;
            }

            // clip
            int TotalClipAmmo = s.WeaponManager.Primary.AmmoMaxClip - s.WeaponManager.Primary.Ammo;
            int ClipAmmo = ammoCount;
            if (ClipAmmo > TotalClipAmmo)
                ClipAmmo = TotalClipAmmo;
            ammoCount -= ClipAmmo;


            // cache
            int TotalCpAmmo = s.WeaponManager.Primary.AmmoMax- s.WeaponManager.Primary.AmmoTotal;
            int CpAmmo = ammoCount;
            if (CpAmmo > TotalCpAmmo)
                CpAmmo = TotalCpAmmo;

            // Gives one grenade while the soldier carries fewer than 3.
            int grenadeCount = 3 - s.WeaponManager.Grenades;
            if (grenadeCount > 1)
                grenadeCount = 1;
            else if (grenadeCount < 0)
                grenadeCount = 0;

            // Amounts are applied only to a soldier who is still active and alive, but the
            // messages below use the computed amounts either way.
            if(s != null && s.Active && s.Life > 0)
            {
                s.WeaponManager.Primary.Ammo += ClipAmmo;
                s.WeaponManager.Primary.AmmoTotal += CpAmmo;
                s.WeaponManager.Grenades += grenadeCount;
                s.Life += lifeCount;
            }

            // if the picker is local, display the pickup messages
            if (s.IsLocal)
            {
                // show message
                GlobalShare.AudioEngine.PlayCue(SoundEffects.HUD_Bonus_Pack);
                s.PlayerData.MatchStats.PacksCollected += 1;
                // Messages are staggered: health appears at 0.2, and each later message appears
                // 0.4 after the one before.
                float timing = 0;
                if (lifeCount > 0)
                {
                    GlobalShare.HUD.UpdateLife();
                    timing += 0.2f;
                    GlobalShare.HUD.AddPickupMessage(PackPickupMessage.PackPickupType.Health, body.Position, lifeCount, timing);
                    timing += 0.4f;
                }

                if (ClipAmmo + TotalCpAmmo > 0)
                {
                    GlobalShare.HUD.UpdateAmmoClip();
                    GlobalShare.HUD.UpdateAmmoCache();
                    GlobalShare.HUD.AddPickupMessage(PackPickupMessage.PackPickupType.Ammo, body.Position, ClipAmmo + CpAmmo, timing);
                    timing += 0.4f;
                }

                if (grenadeCount > 0)
                {
                    GlobalShare.HUD.UpdateGrenades();
                    GlobalShare.HUD.AddPickupMessage(PackPickupMessage.PackPickupType.Grenade, body.Position, grenadeCount, timing);
                }
            }

            // Recorded last so that the fade-out and Kill know which soldier the pack flies to.
            pickerupper = s;
            StartKill();
        }

        public void UpdateIsOnGround()
        {
            // Casts a ray origin.Y long downward, starting 2 units above the pack's bottom edge,
            // against categories 3 and 12 while excluding its own polygon.
            float oldFraction = 0;
            Vector2 incomingPos;
            Vector2 p1 = new Vector2(body.Position.X, body.Position.Y + (origin.Y - 2));
            Vector2 p2 = new Vector2(p1.X + 1, p1.Y + origin.Y);

            Segment raycastSegment;
            raycastSegment.P1 = p1;
            raycastSegment.P2 = p2;
            Polygon p = GlobalShare.CollisionEngine.RaycastOne(raycastSegment, out oldFraction, out incomingPos, body.Polygons[0], CollisionCatagory.Cat3 | CollisionCatagory.Cat12);

            // Interpolates the hit point from the returned fraction. Ground counts only within one
            // fall step (Settings.Gravity) below the ray start; the pack is then set with its
            // bottom 3 units above the hit and stopped.
            Vector2 intersection = (1.0f - oldFraction) * raycastSegment.P1 + oldFraction * raycastSegment.P2;
            if (p != null && intersection.Y - p1.Y <= Settings.Gravity)
            {
                onGround = true;

                body.Position = new Vector2(body.Position.X, intersection.Y - origin.Y - 3);
                velocity = Vector2.Zero;
            }
        }

        public void Draw(SpriteBatch spritebatch)
        {
            if (!Enabled)
            {
                return;
            }
            // Draws the base frame at the pack's alpha, then the highlight frame over it at
            // highlightAlpha times alpha, both scaled about the same origin.
            spritebatch.Draw(texture, body.Position, new Rectangle(1, 0, 43, 53), Color.White * alpha, 0, origin, scale, SpriteEffects.None, 1);

            spritebatch.Draw(texture, body.Position, new Rectangle(45, 0, 43, 53), Color.White * highlightAlpha * alpha, 0, origin, scale, SpriteEffects.None, 1);
        }
    }
}

/*
 * Keeps preallocated pools of projectiles and grenades, hands out free instances, and each frame
 * updates and draws only the active ones. Update returns an object to its pool as soon as that
 * object's own Update reports false. Drawing is split into two passes. The additive pass draws
 * projectile additive visuals plus a flash for thrown grenades. The normal pass draws projectiles,
 * grenade bodies tinted by fuse time, and aim markers. Grenade's shared resources must be set up
 * before any Grenade is built, which the constructor does first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Discord;
using ProjectX.Weapons;

namespace ProjectX
{
    public class ProjectileManager
    {
        #region Pools

        private const int MaxProjectiles = 50;
        readonly PoolList<Grenade> _grenades;
        readonly PoolList<Projectile> _projectiles;

        #endregion Pools

        public ProjectileManager()
        {
            // Grenade's static resources are initialized before any Grenade instance is
            // constructed below.
            Grenade.Initialize(GlobalShare.SharedContent, GlobalShare.GraphicsDevice);
            _projectiles = new PoolList<Projectile>();
            _grenades = new PoolList<Grenade>();

            // Pool sizes are fixed: eight grenades and MaxProjectiles (50) projectiles; the Get
            // methods just return what GetNextAvailable yields.
            for (int w = 0; w < 8; w++)
                _grenades.AddToPool(new Grenade(GlobalShare.GraphicsDevice));

            for (int i = 0; i < MaxProjectiles; i++)
                _projectiles.AddToPool(new Projectile(this));
        }


        public Projectile GetProjectile()
        {
            return _projectiles.GetNextAvailable();
        }

        public Grenade GetGrenade(){
            return _grenades.GetNextAvailable();
        }

        public void Update(float elapsed)
        {
            var p = _projectiles.Actives.First;
            while (p != null)
            {
                if (!p.Value.Update(elapsed))
                {
                    // The next node is read before MakeUnusedAt changes the active list, so the
                    // walk can continue past the removed node.
                    var next = p.Next;
                    //projectile has hit something
                    _projectiles.MakeUnusedAt(p);
                    p = next;
                    continue;
                }
                p = p.Next;
            }

            var y = _grenades.Actives.First;
            while (y != null)
            {
                if (!y.Value.Update(elapsed))
                {
                    var next = y.Next;
                    _grenades.MakeUnusedAt(y);
                    y = next;
                    continue;
                }
                y = y.Next;
            }

        }

        public void DrawAdditive(SpriteBatch sb)
        {
            for (var p = _projectiles.Actives.First; p != null; p = p.Next)
                p.Value.DrawAdditive(sb);

            for (var g = _grenades.Actives.First; g != null; g = g.Next){

                // Only grenades that are no longer cooking get the flash, drawn at scale 2 with
                // the grenade's own alpha.
                if (g.Value.IsCooking == false) {
                    Color c = new Color(1f, 1.0f, 1.0f, g.Value.Alpha);
                    sb.Draw(Grenade.FlashTexture, g.Value.Position, Grenade.FlashSrcRect, c,
                        0.0f, Grenade.FlashOrigin,
                            2, SpriteEffects.None, 0.0f);

                }
            }


        }

        public void Draw(SpriteBatch sb)
        {
            for (var p = _projectiles.Actives.First; p != null; p = p.Next)
                p.Value.Draw(sb);


            for (var g = _grenades.Actives.First; g != null; g = g.Next)
            {
                // The red tint fades toward black as the fuse runs; with GrenadeTime 3 and
                // CurrentTime 1.5 the red channel is 0.5.
                var a = (Settings.GrenadeTime-g.Value.CurrentTime) / Settings.GrenadeTime;
                var c = new Color(a, 0f, 0f);
                sb.Draw(Grenade.ExplosiveGrenade, g.Value.Position, null, c, g.Value.Rotation, 
                    new Vector2(Grenade.ExplosiveGrenade.Width/2, Grenade.ExplosiveGrenade.Height/2), 1, SpriteEffects.None, 0.0f);

                // Aim nodes are static and shared, so they are drawn only for a grenade whose
                // owner is local and still cooking.
                if (g.Value.Owner.IsLocal && g.Value.IsCooking == true){
                    for (int index = 0; index < Grenade.TotalCount; index++)
                        GraphicUtil.CircleBrush5.Draw(sb, Grenade._aimnodes[index], Color.White);
                }

            }

        }


    }
}

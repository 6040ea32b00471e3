/*
 * Sets up a team's flag base: it loads the texture, picks a tint from the team, adds itself to the
 * shared flag-base layer and builds a collision body tagged with itself. The polygon is typed
 * FlagBase and set to collide with no category. SetPosition moves the body and resyncs the
 * polygon, and Draw renders the sprite centred on Position.
 */
using Discord.Collisions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace ProjectX
{
    public class FlagBase
    {
        readonly Color color;
        readonly Polygon hitbox;
        readonly Vector2 origin;

        readonly Texture2D texture;
        
        public Body Body;
        public Team Team;
        public Vector2 Position;


        public FlagBase(Team team)
        {
            Team = team;

            Position = Vector2.Zero;

            texture = GlobalShare.SharedContent.Load<Texture2D>("Textures/Entity/flagBase");

            // Any team other than Red gets the green color.
            color = Team == Team.Red ? ColorScheme.RedTeamColor : ColorScheme.GreenTeamColor;

            // Integer division, so an odd width like 63 gives origin 31, not 31.5.
            origin = new Vector2(texture.Width / 2, texture.Height / 2);

            GlobalShare.Layers.FlagBases.Add(this);

            Body = new Body();
            Body.Tag = this;

            List<Vector2> verts = new List<Vector2>();

            // A trapezoid around the body origin, 80 wide at the top edge, 96 at the bottom and 10
            // tall.
            verts.Add(new Vector2(-40, -5));
            verts.Add(new Vector2(40, -5));
            verts.Add(new Vector2(48, 5));
            verts.Add(new Vector2(-48, 5));

            hitbox = Body.SetPolygon(verts);
            hitbox.Type = CollisionCatagory.FlagBase;
            hitbox.CollidesWith = CollisionCatagory.None;

            //make sure the polygon is in the correct place
            Body.SetPosition(Position, 0);
            Body.SyncPolygons();
        }


        public void SetPosition(Vector2 position)
        {
            Position = position;
            // Setting Position alone would leave the hitbox behind, so the body and its polygons
            // are updated too.
            Body.SetPosition(Position, 0);
            Body.SyncPolygons();
        }

        public void Draw(SpriteBatch sb, ref float layer)
        {
            // Each call adds 0.01 to the caller's depth before drawing, so successive draws get
            // distinct layer depths.
            layer += 0.01f;
            sb.Draw(texture, Position, null, color, 0, origin, 1, SpriteEffects.None, layer);
        }
    }
}

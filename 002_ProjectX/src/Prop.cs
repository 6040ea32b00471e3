using Discord.Collisions;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace ProjectX
{
    /// <summary>
    /// Map prop data: texture, collision shape and material, plus optional sprite-sheet animation.
    /// </summary>
    public class Prop
    {
        public string Name;
        public string TextureName;


        public CollisionCatagory CollisionType;
        public Material Material;
        public List<Vector2> CollisionVerts;


        //optional animation info

        //the rectangle of the sprite on the spritesheet to draw
        public Rectangle SrcRect;

        /// <summary>
        /// The frame fields below are only meaningful when Animated is true.
        /// </summary>
        public bool Animated;
        public int TotalFrames;
        public int FramesPerRow;
        public int FramesPerSecond;
    }
}

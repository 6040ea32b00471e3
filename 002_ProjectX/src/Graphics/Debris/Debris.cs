/*
 * Pools shell and bone pieces that move on a physics body and are drawn as sprites.
 * DebrisManagment builds a fixed number of Debris up front, after Debris.Initialize loads the
 * shared shell data. Its static SpawnDebris methods relaunch pieces in ring order, so the oldest
 * piece is reused once the pool is full. Each frame the manager updates only Active pieces and
 * draws only Visible ones; a piece stays Visible after its body stops, which lets a bone keep
 * fading out in Draw. The body's ground callback plays the shell landing cue with the piece itself
 * as the audio emitter.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Discord.Collisions;
using Discord.Particles;
using ProjectX.Audio;

namespace ProjectX.Graphics.Debris
{
    public class Debris : IAudioEmitter
    {
        /// <summary>
        /// Shell texture, source rectangle, centre origin and hitbox are static and shared by every
        /// instance; they are unset until Initialize runs.
        /// </summary>
        private static Texture2D _shell;
        private static Rectangle _srcRect;
        private static Vector2 _shellOrigin;
        private static List<Vector2> _shellVectors;

        /// <summary>
        /// Supplies texture, rectangle, origin and scale for a Bone piece; only the bone Launch
        /// sets it.
        /// </summary>
        private Discord.SkeletalAnimation.Bone _bone;

        /// <summary>
        /// Gets or sets whether this debris will be updated
        /// </summary>
        public Boolean Active { get { return _body.Alive; } set { _body.Alive = value; } }
        /// <summary>
        /// Gets or sets whether this debris will be drawn
        /// </summary>
        public Boolean Visible;

        public  DebrisType DebrisType1;
        
        /// <summary>
        /// Owns position, velocity, rotation and the alive flag that Active wraps.
        /// </summary>
        private readonly DynamicBody _body;

        /// <summary>
        /// Reused on each bone launch, hence the Clear before new corners are added.
        /// </summary>
        private List<Vector2> BoneVerts = new List<Vector2>();
        
        /// <summary>
        /// Set to 5 on each shell ground hit and counted down in Update.
        /// </summary>
        private float maxrate = 0;
        /// <summary>
        /// Opacity of a Bone piece; every launch resets it to 1.
        /// </summary>
        private float Alpha = 1.0f;

        public Debris()
        {
            // A 2 by 2 square around the origin serves as the hitbox until a launch replaces it.
            List<Vector2> _verts = new List<Vector2>();
            _verts.Add(new Vector2(-1f, 1f));
            _verts.Add(new Vector2(-1f, -1f));
            _verts.Add(new Vector2(1f, -1f));
            _verts.Add(new Vector2(1f, 1f));

            _body = new DynamicBody(_verts);
                // GroundHit becomes the body's ground callback.
                _body.Initialize(GroundHit);

            // Starts dead, so the manager skips the piece until it is launched.
            _body.Alive = false;

            _body.Resistence = new Vector2(0.08f, 6f);
            _body.GroundResistence = 4f;
        }

        public void Update(float Elapsed)
        {
            // Can end slightly below zero, e.g. 0.01 minus a frame of 0.016 leaves -0.006, after
            // which it stops changing.
            if (maxrate > 0) maxrate -= Elapsed;
            _body.Update(Elapsed);

            // Through DebrisManagment this runs only while Active, so this fade happens at most on
            // the call where the body stops; later fading is done in Draw. SmoothStep toward 0
            // with 0.1 keeps 1 - 3·0.01 + 2·0.001 = 0.972 of Alpha.
            if (!_body.Alive && DebrisType1 == DebrisType.Bone)
            {
                Alpha = MathHelper.SmoothStep(Alpha, 0, 0.1f);              
            }
        }

        /// <summary>
        /// Call this before using debris
        /// </summary>
        /// <param name="cnt">A ContentManager for the textures/shaders</param>
        public static void Initialize(ContentManager cnt)
        {
            TextureDefinition textureDef;
            // The lookup supplies the source rectangle inside the particle texture loaded below.
            textureDef = TextureDefinition.GetTexture("texture1", "shell");

            _shell = cnt.Load<Texture2D>("particles/texture1");
            _srcRect = textureDef.SrcRect;
            // Integer division centres the origin; an odd width of 7 gives 3.
            _shellOrigin = new Vector2(textureDef.SrcRect.Width / 2, textureDef.SrcRect.Height / 2);

            // Same 2 by 2 square as the constructor, shared as every shell's hitbox.
            _shellVectors = new List<Vector2>();
            _shellVectors.Add(new Vector2(-1f, 1f));
            _shellVectors.Add(new Vector2(-1f, -1f));
            _shellVectors.Add(new Vector2(1f, -1f));
            _shellVectors.Add(new Vector2(1f, 1f));       
        }

        /// <summary>
        /// Relaunches the piece as a bone sprite with a width by height hitbox centred on position;
        /// angle is scaled by 10, so a unit vector gives a speed of 10.
        /// </summary>
        public void Launch(Vector2 position, Vector2 angle,  Discord.SkeletalAnimation.Bone bone, float width, float height)
        {
            Visible = true;
            _body.Body.SetPosition(position);
            _body.Position = position;
            this.Active = true;
            this.DebrisType1 = DebrisType.Bone;
            BoneVerts.Clear();
            // Corners at half size: width 8 and height 4 give (-4, 2), (-4, -2), (4, -2) and (4,
            // 2).
            BoneVerts.Add(new Vector2(-width / 2, height / 2));
            BoneVerts.Add(new Vector2(-width / 2, -height / 2));
            BoneVerts.Add(new Vector2(width / 2,-height / 2));
            BoneVerts.Add(new Vector2(width / 2, height / 2));
            _body.Hitbox.Vertices = BoneVerts;
            _body.Body.SetPosition(position);
            _body.Velocity = angle * 10;

            Alpha = 1;
            _bone = bone;
        }

        /// <summary>
        /// Relaunches with the given type at a random 5 to 10 times angle. Only shell types replace
        /// the hitbox, so another type keeps whatever vertices the pooled piece last had, and _bone
        /// keeps its old value.
        /// </summary>
        public void Launch(Vector2 position, Vector2 angle,DebrisType debrisType)
        {
            Visible = true;
            _body.Body.SetPosition(position);
            _body.Position = position;
            this.Active = true;
            this.DebrisType1 = debrisType;
            switch (DebrisType1)
            {
                case DebrisType.GoldShell:
                case DebrisType.RedShell:
                    _body.Hitbox.Vertices = _shellVectors;
                    break;
            }

            _body.Body.SetPosition(position);
            _body.Velocity = angle * Discord.Utility.RandomBetween(5f, 10f);

            Alpha = 1;
        }

        /// <summary>
        /// Ground collision callback. Shells play the fall sound once per landing, and the method
        /// always returns true.
        /// </summary>
        private bool GroundHit(Polygon p)
        {
            // Only shell types make a sound or set maxrate; other types just land.
            if (this.DebrisType1 == DebrisType.GoldShell || this.DebrisType1 == DebrisType.RedShell)
            {
                // The cue needs the body's wasColiding flag to be false and its elapsedAudio to
                // exceed 0.1.
                bool alreadyFlew = !_body.wasColiding && _body.elapsedAudio > 0.1f;
                
                if (alreadyFlew)
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Shell_Fall, this);

                maxrate = 5;
            }

            return true;
        }

        /// <summary>
        /// layer is passed by reference but not changed here; bones draw at depth 0 rather than at
        /// layer, and unlisted types draw nothing.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, ref float layer)
        {
            switch (DebrisType1)
            {
                // Both shell types share one texture and differ only in tint, white for gold and
                // red for red; both turn with the body's rotation.
                case DebrisType.GoldShell:
                        spriteBatch.Draw(
                            _shell,
                            Position,
                            _srcRect,
                            Color.White,
                            _body.Rotation,
                            _shellOrigin,
                            1f,
                            SpriteEffects.None,
                            layer
                        );
                    break;

                case DebrisType.RedShell:
                        spriteBatch.Draw(
                            _shell,
                            Position,
                            _srcRect,
                            Color.Red,
                            _body.Rotation,
                            _shellOrigin,
                            1f,
                            SpriteEffects.None,
                            layer
                        );
                    break;

                // An inactive bone fades on each draw, keeping 0.896 of Alpha per call (1 - 3·0.04
                // + 2·0.008); drawing stops only once Alpha is exactly zero.
                case DebrisType.Bone:
                    if (!Active)
                    {
                        if (Alpha == 0) return;

                        Alpha = MathHelper.SmoothStep(Alpha, 0, 0.2f);
                    }

                    // Multiplying the colour scales every channel by Alpha, which fades a
                    // premultiplied-alpha sprite.
                    Color c = Color.White * Alpha;

                    // The origin is multiplied by the bone's scale before drawing.
                    spriteBatch.Draw(
                        _bone.Texture,
                        Position,
                        _bone.Rectangle,
                        c,
                        _body.Rotation,
                        _bone.Origin * _bone.Scale,
                        _bone.Scale,
                        SpriteEffects.None,
                        0
                    );
                    break;
                    
            }
        }

        public Vector2 Position
        {
            get
            { return this._body.Position; }
            set
            { this._body.Position = value; }
        }
    }

    /// <summary>
    /// Keeps the pool in static fields, so constructing a manager replaces the pool that every
    /// instance and the static SpawnDebris share; SpawnDebris needs a manager built first.
    /// </summary>
    public class DebrisManagment
    {
        private static List<Debris> _debrisList;
        private static Int32 _currentIndex = 0;
        private static Int32 MaxDebris = 0;

        public DebrisManagment(Int32 DebrisMax, ContentManager contentManager)
        {
            MaxDebris = DebrisMax;
            _debrisList = new List<Debris>(MaxDebris);
            _currentIndex = 0;
            // Shared shell data is loaded before any piece exists, so shell launches find their
            // hitbox.
            Debris.Initialize(contentManager);

            // Every slot is filled up front; a DebrisMax of 0 leaves the list empty, and
            // SpawnDebris would then index past its end.
            for (int i = 0; i < MaxDebris; i++)
                _debrisList.Add(new Debris());
        }

        public void Update(Single Elapsed)
        {
            for (int i = 0; i < _debrisList.Count; i++)
            {
                Debris d = _debrisList[i];
                // Inactive pieces aren't updated, but if Visible they are still drawn.
                if (d.Active)
                {
                    d.Update(Elapsed);
                }
            }
        }
        public void Draw(SpriteBatch spriteBatch, ref float layer)
        {
            for (int i = 0; i < _debrisList.Count; i++)
            {
                Debris d = _debrisList[i];
                // Drawn in list order, whether active or not.
                if (d.Visible)
                {
                    d.Draw(spriteBatch, ref layer);
                }
            }
        }
        /// <summary>
        /// Ring buffer: with MaxDebris 3, spawns use slots 0, 1, 2, 0, so the fourth spawn
        /// relaunches the first piece even if it is still moving.
        /// </summary>
        public static void SpawnDebris(Vector2 Position, Vector2 Angle, Discord.SkeletalAnimation.Bone bone, float width, float height)
        {
            _debrisList[_currentIndex].Launch(Position, Angle, bone, width, height);
            _currentIndex++;
            if (!(_currentIndex < MaxDebris))
                _currentIndex = 0;
        }

        /// <summary>
        /// Same ring advance as the bone overload, sharing one index.
        /// </summary>
        public static void SpawnDebris(Vector2 Position, Vector2 Angle, DebrisType debrisType)
        {
            _debrisList[_currentIndex].Launch(Position, Angle, debrisType);
            _currentIndex++;
            if (!(_currentIndex < MaxDebris))
                _currentIndex = 0;
        }
    }
}

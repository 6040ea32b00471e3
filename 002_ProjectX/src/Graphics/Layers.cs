/*
 * Collects what the game scene draws each frame and draws it in separate passes: background and
 * foreground layers, soldiers sorted into six team-and-class lists, flag bases, and pooled decals
 * for blood, bullet holes and char marks. AddBlood, AddBulletHole and AddCharMark only queue
 * requests. PreThreadUpdate turns them into pooled decals and copies the camera view and world
 * bounds into snapshot fields. ThreadUpdate then works from those snapshots to cull decals and
 * layers into the Visible lists and to move parallax and scrolling layers. The Draw methods read
 * the Visible lists, so each frame needs PreThreadUpdate, then ThreadUpdate, then drawing.
 */
using ProjectX.Audio;
using ProjectX.Gameplay;
using ProjectX.Gameplay.Soldier;
using ProjectX.Graphics;
using System.Runtime.CompilerServices;
using Discord;
using Discord.Collisions;
using Discord.Graphics;
using Discord.Particles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Color = Microsoft.Xna.Framework.Color;

namespace ProjectX.Graphics
{
    public class Layers
    {
        /// <summary>
        /// Value type, so a decal is updated by writing a changed copy back into its pool slot, and
        /// the Visible lists hold copies of pool entries. Spawned stays false in untouched pool
        /// slots, which ThreadUpdate skips.
        /// </summary>
        private struct DecalData
        {
            public Vector2 Position;
            public float Rotation;
            public int Sprite;
            public float opacity;
            public float scale;
            public bool Spawned;
        };
        /// <summary>
        /// A queued decal request. Velocity is only used as a direction, and MaterialType is only
        /// read for bullet holes.
        /// </summary>
        private struct DecalSpawnData
        {
            public Vector2 Position;
            public Vector2 Velocity;
            public decalspawnType type;
            public Material MaterialType;
        }
        private enum decalspawnType
        {
            Blood,
            CharMark,
            BulletHole
        }

        /// <summary>
        /// Filled from outside this class; DrawBackGround draws every entry.
        /// </summary>
        public List<FlagBase> FlagBases = new List<FlagBase>();

        /// <summary>
        /// Soldiers accepted by SoliderAdd, one list per team and class. They keep growing until
        /// Clear is called. The draw methods walk them in a fixed order: Red before Green, and
        /// within each team Grunt, Striker, then Destroyer.
        /// </summary>
        private List<Soldier> RedGrunts = new List<Soldier>();
        private List<Soldier> RedStrikers = new List<Soldier>();
        private List<Soldier> RedDestroyers = new List<Soldier>();
        private List<Soldier> GreenGrunts = new List<Soldier>();
        private List<Soldier> GreenStrikers = new List<Soldier>();
        private List<Soldier> GreenDestroyers = new List<Soldier>();
        /// <summary>
        /// Decal sprite sets indexed by DecalData.Sprite. BulletHoleTexture holds wood at 0 to 4,
        /// concrete at 5 to 8 and metal at 9 to 11, the ranges ProcessBulletHole picks from.
        /// </summary>
        private List<Sprite> BloodTextures = new List<Sprite>();
        private List<Sprite> BulletHoleTexture = new List<Sprite>();
        /// <summary>
        /// Every background layer. ThreadUpdate culls them each frame into VisibleCenteredBacks
        /// (layer above 2) or ForgroundVisibleCenteredBacks (layer 2 or below).
        /// </summary>
        public List<BackgroundLayer> CenteredBacks = new List<BackgroundLayer>();
        public List<BackgroundLayer> VisibleCenteredBacks = new List<BackgroundLayer>();
        public List<BackgroundLayer> ForgroundVisibleCenteredBacks = new List<BackgroundLayer>();
        /// <summary>
        /// Next slot to overwrite in each decal pool. Each index wraps to 0 at the pool's count, so
        /// once a pool is full the oldest decal is replaced.
        /// </summary>
        private int _currentBloodindex = 0;
        private int _currentHoleindex = 0;
        private int _currentCharindex = 0;
        /// <summary>
        /// Decal pools filled in the constructor: 30 blood, 50 bullet holes (more than the initial
        /// capacity of 30) and 5 char marks. The Process methods assign by index, so these slots
        /// must exist before any decal is spawned.
        /// </summary>
        private List<DecalData> BloodLocations = new List<DecalData>(30);
        private List<DecalData> BulletHoleLocations = new List<DecalData>(30);
        private List<DecalData> CharMarks = new List<DecalData>(5);
        private List<DecalData> VisibleBlood = new List<DecalData>();
        private List<DecalData> VisibleBullet = new List<DecalData>();
        private List<DecalData> VisibleCharMarks = new List<DecalData>();
        /// <summary>
        /// Requests queued by the Add methods and drained by PreThreadUpdate.
        /// </summary>
        private List<DecalSpawnData> DataSpawnList = new List<DecalSpawnData>();
        private Discord.Graphics.Camera2DwCull _camera;
        private Sprite CharMark;
        /// <summary>
        /// Copies of camera state and world bounds taken in PreThreadUpdate, so ThreadUpdate reads
        /// these instead of the camera.
        /// </summary>
        private Rectangle CameraThreadSafeRect;
        private Rectangle worldBounds;
        private Vector2 CameraThreadSafePosition;

       public Layers(Camera2DwCull camera)
        {
            _camera = camera;

            // Seven blood variants, indices 0 to 6, matching the range ProcessBlood picks from.
            BloodTextures.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Blood1"));
            BloodTextures.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Blood2"));
            BloodTextures.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Blood3"));
            BloodTextures.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Blood4"));
            BloodTextures.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Blood5"));
            BloodTextures.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Blood6"));
            BloodTextures.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Blood7"));
            CharMark = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Char");

                // Slots start as default DecalData with Spawned false, so culling skips them until
                // a decal is written in.
                for (int i = 0; i < 30; i++)
                {
                    BloodLocations.Add(new DecalData());
                }
                for (int i = 0; i < 50; i++)
                {
                    BulletHoleLocations.Add(new DecalData());
                }
                for (int i = 0; i < 5; i++)
                {
                    CharMarks.Add(new DecalData());
                }

                // Order matters: ProcessBulletHole maps materials to fixed index ranges in this
                // list, so inserting or reordering textures changes which material gets which
                // hole.
                BulletHoleTexture.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Bullethole_wood1"));
                BulletHoleTexture.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Bullethole_wood2"));
                BulletHoleTexture.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Bullethole_wood3"));
                BulletHoleTexture.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Bullethole_wood4"));
                BulletHoleTexture.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Bullethole_wood5"));
                BulletHoleTexture.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Bullethole_Concrete1"));
                BulletHoleTexture.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Bullethole_Concrete2"));
                BulletHoleTexture.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Bullethole_Concrete3"));
                BulletHoleTexture.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Bullethole_Concrete4"));
                BulletHoleTexture.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Bullethole_Metal1"));
                BulletHoleTexture.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Bullethole_Metal2"));
                BulletHoleTexture.Add(Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "Bullethole_Metal3"));

            }

        /// <summary>
        /// Runs the first half of the frame update. It turns every queued request into a pooled
        /// decal, empties the queue, then snapshots the camera for ThreadUpdate.
        /// </summary>
        public void PreThreadUpdate()
        {
            for (int i = 0; i < DataSpawnList.Count; i++)
            {

                switch (DataSpawnList[i].type)
                {
                    case decalspawnType.Blood:
                        ProcessBlood(DataSpawnList[i].Position, DataSpawnList[i].Velocity);
                        break;
                    case decalspawnType.BulletHole:
                        ProcessBulletHole(DataSpawnList[i].Position, DataSpawnList[i].Velocity, DataSpawnList[i].MaterialType);
                        break;
                    case decalspawnType.CharMark:
                        ProcessCharMark(DataSpawnList[i].Position);
                        break;
                }
            }

            // Clearing after the loop means each request is processed once; requests added after
            // this point wait for the next call.
            DataSpawnList.Clear();

            CameraThreadSafeRect = _camera.ViewPort;
            // SmoothStep eases from the camera position toward the previous snapshot. With amount
            // 0.1 the eased weight is 0.1²×(3−2×0.1)=0.028, so the result is about 97% current
            // camera position and 3% last snapshot. Parallax layers follow this value.
            CameraThreadSafePosition = Vector2.SmoothStep(_camera.Position, CameraThreadSafePosition, .1f);
            // Grows the cull rectangle by 200 on each side (400 in total per axis), so decals and
            // layers near the screen edge stay in the Visible lists.
            CameraThreadSafeRect.Inflate(200, 200);
            worldBounds = GlobalShare.WorldBounds;

        }
		
        /// <summary>
        /// can't touch team to perform calculations
        /// </summary>
        public void ThreadUpdate(float elapsedSeconds)
        {
			// The Visible lists are rebuilt from scratch on every call, so they hold only what the
			// current snapshot rectangle covers.
			VisibleBlood.Clear();
            VisibleBullet.Clear();
            VisibleCharMarks.Clear();

            VisibleCenteredBacks.Clear();
            ForgroundVisibleCenteredBacks.Clear();

            for (int i = 0; i < BulletHoleLocations.Count; i++)
            {
                if (!BulletHoleLocations[i].Spawned)
                    continue;
                // The cull box uses the decal position as its top-left corner and the source size
                // times the decal scale as its size. For example, a 40×40 source at scale 0.5
                // gives a 20×20 box.
                Sprite b = BulletHoleTexture[BulletHoleLocations[i].Sprite];
                int w = (int) (b.SourceRect.Width * BulletHoleLocations[i].scale);
                int h = (int) (b.SourceRect.Height * BulletHoleLocations[i].scale);

                Rectangle r =
                    new Rectangle((int) BulletHoleLocations[i].Position.X, (int) BulletHoleLocations[i].Position.Y, w, h);
                if (CameraThreadSafeRect.Intersects(r))
                    VisibleBullet.Add (BulletHoleLocations[i]);
            }

            for (int i = 0; i < BloodLocations.Count; i++)
            {
                if(!BloodLocations[i].Spawned)
                    continue;
                Sprite b = BloodTextures[BloodLocations[i].Sprite];
                int w = (int)(b.SourceRect.Width * BloodLocations[i].scale);
                int h = (int) (b.SourceRect.Height * BloodLocations[i].scale);

                Rectangle r = new Rectangle((int) BloodLocations[i].Position.X, (int) BloodLocations[i].Position.Y, w, h);
                if(CameraThreadSafeRect.Intersects(r))
                    VisibleBlood.Add( BloodLocations[i]);
            }

            // Every char mark shares the single CharMark sprite, so only the scale changes its
            // cull size.
            for (int i = 0; i < CharMarks.Count; i++)
            {
                if(!CharMarks[i].Spawned)
                    continue;
                Sprite b = CharMark;
                int w = (int)(b.SourceRect.Width * CharMarks[i].scale);
				int h = (int)(b.SourceRect.Height * CharMarks[i].scale);

                Rectangle r = new Rectangle((int) CharMarks[i].Position.X, (int) CharMarks[i].Position.Y, w, h);
                if (CameraThreadSafeRect.Intersects(r))
                    VisibleCharMarks.Add(CharMarks[i]);
            }

            for (int i = 0; i < CenteredBacks.Count; i++)
            {
                BackgroundLayer back = CenteredBacks[i];
				
				// Parallax layers follow the camera. X is the camera X times ParallaxValue plus
				// Offset.X, while Y is fixed at Offset.Y. With ParallaxValue 0.5, camera X 1000
				// and Offset.X 100, the sprite X becomes 600.
				if ((back.BackType & BackLayerType.Parallax) != 0)
                {
                    float amt = back.ParallaxValue;
                    Vector2 newPosition = CameraThreadSafePosition * amt;
                    newPosition.X += back.Offset.X;
                    newPosition.Y = back.Offset.Y;
                    back.sprite.Position = newPosition;
                    if ((back.BackType & BackLayerType.Scroller) != 0)
                    {
                        // Advances by Velocity.X once per call, not scaled by elapsedSeconds, and
                        // resets to 0 once it passes the source width. DrawBackGroundLayer uses
                        // this offset to draw two tiled copies.
                        back.ScrollerOffsetX += back.Velocity.X;

                        if (back.ScrollerOffsetX > back.sprite.SourceRect.Width)
                        {
                            back.ScrollerOffsetX = 0;
                        }
                    }
                }
                else if ((back.BackType & BackLayerType.Scroller) != 0)
                {
                    // Scroller-only layers move the sprite itself and wrap it across the world
                    // bounds.
                    back.sprite.Position += back.Velocity;

                    // The margin is the scaled origin plus 10, so the sprite is fully past an edge
                    // before it wraps. For example, origin X 64 at scale 2 gives 138, so a sprite
                    // with X below Left−138 jumps to Right+138.
                    float xOffset = back.sprite.Origin.X * back.sprite.ScaleXY.X;
                    xOffset += 10;

                    if (back.sprite.Position.X + xOffset < worldBounds.Left)
                    {
                        back.sprite.Position.X = worldBounds.Right + xOffset;
                    }
                    else if (back.sprite.Position.X - xOffset > worldBounds.Right)
                    {
                        back.sprite.Position.X = worldBounds.Left - xOffset;
                    }


                }

                // Bounds centred on the sprite position using half of ScaledWidth and
                // ScaledHeight, sized from the source rectangle times ScaleXY.
                Rectangle visible = new Rectangle((int)(back.sprite.Position.X - back.sprite.ScaledWidth / 2),
                    (int)(back.sprite.Position.Y - back.sprite.ScaledHeight / 2),
                    (int)(back.sprite.SourceRect.Width * back.sprite.ScaleXY.X),
                    (int)(back.sprite.SourceRect.Height * back.sprite.ScaleXY.Y));
                if (CameraThreadSafeRect.Intersects(visible))
                {
                    // Layers above 2 go to the background pass; layers 2 and below are drawn by
                    // DrawForGroundLayer.
                    if (back.layer > 2)
                        VisibleCenteredBacks.Add(back);
                    else 
                        ForgroundVisibleCenteredBacks.Add(back);
                }

            }




        }


        /// <summary>
        /// Only queues the request; the mark appears after the next PreThreadUpdate.
        /// </summary>
        public void AddCharMark(Vector2 p)
        {
            
            DecalSpawnData d = new DecalSpawnData();
            d.Position = p;
            d.type = decalspawnType.CharMark;
            DataSpawnList.Add(d);

        }

        /// <summary>
        /// Queued like the other requests. v gives the direction the hole is pushed from p, and
        /// type selects the texture range.
        /// </summary>
        public void AddBulletHole(Vector2 p, Vector2 v, Material type)
        {
            
            DecalSpawnData d = new DecalSpawnData();
            d.Position = p;
            d.type = decalspawnType.BulletHole;
            d.MaterialType = type;
            d.Velocity = v;

            DataSpawnList.Add(d);
        }

        public void AddBlood(Vector2 p, Vector2 v )
        {
            DecalSpawnData d = new DecalSpawnData();
            d.Position = p;
            d.type = decalspawnType.Blood;
            d.Velocity = v;
            DataSpawnList.Add(d);
        }
        private void ProcessCharMark( Vector2 p)
        {
            DecalData d = new DecalData();
            var sprite = Utility.RandomBetween(1, 5);

            d.Position = p;
            // Rotation is random between about −π and π, opacity between 0.5 and 0.6 and scale
            // between 1 and 1.5.
            d.Rotation = Utility.RandomBetween(-3.14f, 3.14f);
            d.opacity = Utility.RandomBetween(.5f, .6f);
            d.scale = Utility.RandomBetween(1, 1.5f);
            d.Spawned = true;
            // Overwrites the slot at the ring index, replacing the oldest of the five marks once
            // all are in use.
            CharMarks[_currentCharindex] = d;
            _currentCharindex++;

            if (_currentCharindex >= CharMarks.Count)
                _currentCharindex = 0;

        }
        private void ProcessBulletHole(Vector2 p, Vector2 v, Material type)
        {

            v.Normalize();
            int min = 0;
            int max = BulletHoleTexture.Count - 1;
            // Materials not listed keep the full range 0 to Count−1, which mixes all three texture
            // sets.
            switch (type)
            {
                case Material.Metal:
                case Material.MetalIndustrial:
                    min = 9;
                    max = 11;
                    break;
                case Material.Concrete:
                    min = 5;
                    max = 8;
                    break;
                case Material.Wood:
                    min = 0;
                    max = 4;
                    break;
            }

            DecalData d = new DecalData();
            var offset = Utility.RandomBetween(1, 5);



            // v is normalised, so the hole lands 1 to 5 units along that direction. With p
            // (100,50), direction (1,0) and offset 3, the hole sits at (103,50).
            d.Position = p + (v * offset);

            
            d.Sprite = Utility.RandomBetween(min, max);


            d.Rotation = Utility.RandomBetween(-3.14f, 3.14f);
            d.opacity = Utility.RandomBetween(.5f, 1f);
            d.scale = Utility.RandomBetween(.6f, 1.0f);
            d.Spawned = true;
            // Writes into the ring slot and advances; after slot 49 the index wraps to 0.
            BulletHoleLocations[_currentHoleindex] = d;
            _currentHoleindex++;

            if (_currentHoleindex >= BulletHoleLocations.Count)
                _currentHoleindex = 0;

        }
        private void ProcessBlood(Vector2 p, Vector2 v)
        {


            // Blood is placed 3 to 45 units along the normalised direction from p. It gets a
            // smaller scale (0.2 to 0.4) and lower opacity (0.3 to 0.6) than bullet holes.
            v.Normalize();
            DecalData d = new DecalData();
            d.Spawned = true;
            var offset = Utility.RandomBetween(3, 45);
            d.Position = p + (v * offset);
            // The range 0 to 6 covers the seven blood textures loaded in the constructor.
            d.Sprite = Utility.RandomBetween(0, 6);
            d.Rotation = Utility.RandomBetween(-3.14f, 3.14f);
            d.scale = Utility.RandomBetween(.2f, .4f);
            d.opacity = Utility.RandomBetween(.3f, .6f);

            BloodLocations[_currentBloodindex] = d;
            _currentBloodindex++;
            if (_currentBloodindex >= BloodLocations.Count)
                _currentBloodindex = 0;



        }
        /// <summary>
        /// Sorts one soldier into the draw lists that are emptied by Clear.
        /// </summary>
        public void SoliderAdd(Soldier soldier)
        {
          

            // Sets soldier.Visible as a side effect. The local soldier is always marked visible;
            // any other soldier only when its upper-body hitbox AABB overlaps the camera's
            // bounding box.
            if (soldier.IsLocal)
                soldier.Visible = true;
            else
                soldier.Visible = AABB.Intersects(soldier.UpperBodyHitbox.Aabb, _camera.BoundingBox);
            

            // Reads as (Visible && Initialized) || IsSniping, so a sniping soldier is added even
            // when it is off camera or not initialized.
            if (soldier.Visible && soldier.Initialized || soldier.IsSniping)
            {

                // Any team other than Red goes to the Green lists. Soldier types outside the three
                // cases are not added to any list.
                if (soldier.PlayerData.Team == Team.Red)
                {
                    switch (soldier.Type)
                    {
                        case SoldierType.Destroyer:
                            RedDestroyers.Add(soldier);
                            break;
                        case SoldierType.Grunt:
                            RedGrunts.Add(soldier);
                            break;
                        case SoldierType.Striker:
                            RedStrikers.Add(soldier);
                            break;
                    }
                }
                else
                {
                    switch (soldier.Type)
                    {
                        case SoldierType.Destroyer:
                            GreenDestroyers.Add(soldier);
                            break;
                        case SoldierType.Grunt:
                            GreenGrunts.Add(soldier);
                            break;
                        case SoldierType.Striker:
                            GreenStrikers.Add(soldier);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Empties only the soldier lists; decals, background layers and flag bases are kept.
        /// </summary>
        public void Clear()
        {

            RedGrunts.Clear();
            RedStrikers.Clear();
            RedDestroyers.Clear();
            GreenGrunts.Clear();
            GreenStrikers.Clear();
            GreenDestroyers.Clear();
        }


        public void LoadContent(ContentManager content, string room)
        {
            
        }

        public void DrawForGroundLayer(SpriteBatch sb)
        {
            for (var i = 0; i < ForgroundVisibleCenteredBacks.Count; i++)
            {
                ForgroundVisibleCenteredBacks[i].sprite.Draw(sb);
            }
        }
        public void DrawBackGroundLayer(SpriteBatch sb )
        {
            for (int i = 0; i < VisibleCenteredBacks.Count; i++)
            {
                BackgroundLayer back = VisibleCenteredBacks[i];

                // Only layers that are both scroller and parallax use the tiled draw. With a
                // positive offset the sprite is drawn twice, one scaled width apart, so the second
                // copy fills the gap left by the shift.
                if ((back.BackType & BackLayerType.Scroller) != 0 && (back.BackType & BackLayerType.Parallax) != 0)
                {
                    if ((int)back.ScrollerOffsetX > 0)
                    {
                        Vector2 pos1;
                        var a = back.sprite;
                        // For example, position X 500, offset 30, origin X 64 at scale 1 and
                        // scaled width 128 give pos2 X 594 and pos1 X 466.
                        var xPos = a.Position.X + back.ScrollerOffsetX + a.Origin.X * a.ScaleXY.X;
                        var x1Pos = xPos - back.sprite.ScaledWidth;

                        var p = a.Position.Y;

                        pos1.X = x1Pos;
                        pos1.Y = p;

                        Vector2 pos2 = new Vector2(xPos, p);



                        back.sprite.Draw(sb, pos1);
                        back.sprite.Draw(sb, pos2);
                    }
                    else
                    {
                        back.sprite.Draw(sb);
                    }
                }
                else
                {
                    back.sprite.Draw(sb);
                }

            }
        }
        /// <summary>
        /// Draws only the flag bases, passing layer by ref so each base can read and update the
        /// shared depth value.
        /// </summary>
        public void DrawBackGround(ParticleEffectManager projectileManager, SpriteBatch sb, float elapsed, ref float layer)
        {
            for (int i = 0; i < FlagBases.Count; i++)
            {
                FlagBases[i].Draw(sb, ref layer);
            }
        }

        private void DrawSoldiers(List<Soldier> soldiers, float elapsed, SpriteBatch sb, ref float layer)
        {
            for (var i = 0; i < soldiers.Count; i++)
                soldiers[i].Draw(sb, elapsed, ref layer);
        }

        private void DrawSoldiersBack(List<Soldier> soldiers, SpriteBatch sb)
        {
            for (var i = 0; i < soldiers.Count; i++)
                soldiers[i].DrawBack(sb);
        }
        private void DrawSoldiersAdd(List<Soldier> soldiers, SpriteBatch sb, float elapsedTime, GameTime gameTime)
        
        {
            
            for (var i = 0; i < soldiers.Count; i++)
            {
                soldiers[i].DrawAddative(sb);
                // The info display receives the local player's soldier, so GlobalShare.LocalPlayer
                // must be set before this pass.
                soldiers[i].InfoDisplay.DrawAdditive(sb, GlobalShare.LocalPlayer.Soldier, elapsedTime, gameTime);
            }
        }
        /// <summary>
        /// Blood decals are drawn here and again in DrawStencilsForGround. In this pass the
        /// soldiers' back parts follow the blood.
        /// </summary>
        public void DrawStencilsBackGround(SpriteBatch sb)
        {
            for (int i = 0; i < VisibleBlood.Count; i++)
            {
                DecalData b = VisibleBlood[i];
                // The decal opacity becomes the alpha of a white tint, so only transparency varies
                // between decals.
                Color c = new Color(1, 1, 1, b.opacity);
                BloodTextures[b.Sprite].Draw(sb, b.Position, c, b.Rotation, b.scale);
            }

            DrawSoldiersBack(RedGrunts, sb);
            DrawSoldiersBack(RedStrikers, sb);
            DrawSoldiersBack(RedDestroyers, sb);
            DrawSoldiersBack(GreenGrunts, sb);
            DrawSoldiersBack(GreenStrikers, sb);
            DrawSoldiersBack(GreenDestroyers, sb);
        }

        public void DrawStencilsForGround(SpriteBatch sb)
        {

            for (int i = 0; i < VisibleBullet.Count; i++)
            {
                DecalData b = VisibleBullet[i];
                Color c = new Color(1, 1, 1, b.opacity);
                BulletHoleTexture[b.Sprite].Draw(sb, b.Position, c, b.Rotation, b.scale);
            }
            for (int i = 0; i < VisibleCharMarks.Count; i++)
            {
                DecalData b = VisibleCharMarks[i];
                Color c = new Color(1, 1, 1, b.opacity);
                CharMark.Draw(sb, b.Position, c, b.Rotation, b.scale);
            }

            for (int i = 0; i < VisibleBlood.Count; i++)
            {
                DecalData b = VisibleBlood[i];
                // The second blood pass is stronger and larger: opacity 0.4 becomes 0.6 and scale
                // 0.3 becomes 0.6.
                Color c = new Color(1, 1, 1, b.opacity + .2f);
                BloodTextures[b.Sprite].Draw(sb, b.Position, c, b.Rotation, b.scale + .3f);
            }
        }



        /// <summary>
        /// Soldiers are drawn in the fixed list order, then the shared particle manager draws in
        /// the same batch.
        /// </summary>
        public void DrawForground(SpriteBatch sb, float elapsed, ref float layer)
        {
            DrawSoldiers(RedGrunts, elapsed, sb, ref layer);
            DrawSoldiers(RedStrikers, elapsed, sb, ref layer);
            DrawSoldiers(RedDestroyers, elapsed, sb, ref layer);
            DrawSoldiers(GreenGrunts, elapsed, sb, ref layer);
            DrawSoldiers(GreenStrikers, elapsed, sb, ref layer);
            DrawSoldiers(GreenDestroyers, elapsed, sb, ref layer);
            GlobalShare.ParticleEffectManager1.Draw(sb, elapsed);
        }




        /// <summary>
        /// The additive pass uses the same soldier order, followed by the particle manager's
        /// additive draw.
        /// </summary>
        public void DrawAdditive(SpriteBatch sb, float elapsed, GameTime gameTime)
        {
            DrawSoldiersAdd(RedGrunts, sb, elapsed, gameTime);
            DrawSoldiersAdd(RedStrikers, sb, elapsed, gameTime);
            DrawSoldiersAdd(RedDestroyers, sb, elapsed, gameTime);
            DrawSoldiersAdd(GreenGrunts, sb, elapsed, gameTime);
            DrawSoldiersAdd(GreenStrikers, sb, elapsed, gameTime);
            DrawSoldiersAdd(GreenDestroyers, sb, elapsed, gameTime);
            GlobalShare.ParticleEffectManager1.DrawAdditive(sb, elapsed);
        }



    }
}

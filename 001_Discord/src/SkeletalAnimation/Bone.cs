/*
 * Represents one joint of a 2D skeleton tree, with its placement, angle and sprite data. The bone
 * with Id 0 is treated as the root. Other bones store positions as offsets from it, and
 * WorldPosition adds the root's position, mirroring X when the owning Skeleton is flipped.
 * Animations write one-shot modifiers (ModifiedRotation, ModifiedBlendedRotation, ModifiedSegment,
 * ModifiedPosition) that UpdatePositions consumes each frame. It turns rotations toward their
 * targets and rebuilds each child's position from its parent's through UpdateRotations. The tree
 * is walked recursively for searching, moving, scaling, rotating, saving to XML and drawing with
 * the Skeleton's shared texture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Discord.Particles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace Discord.SkeletalAnimation
{
    public class Bone : IParticleMasterPosition
    {
        /// <summary>
        /// Owner that supplies the flip state, both scales, the texture and the
        /// SaveLastRotationState switch read during updates.
        /// </summary>
        private readonly Skeleton _skeleton;
        /// <summary>
        /// Set once a non-root bone has turned back to its default rotation with no modifiers
        /// pending; while set, UpdatePositions skips rotation blending until a modifier setter
        /// clears it.
        /// </summary>
        private bool _blended;
        private BoneType _boneType;
        private List<Bone> _children;
        /// <summary>
        /// Base value kept by the LayerDepth setter, so AdjustLayerDepth offsets from it instead of
        /// stacking offsets.
        /// </summary>
        private float _defaultLayerDepth;
        private float _defaultRotation;
        private float _defaultSegmentLength;
        private int _id;
        private float _layerDepth;
        private bool _locked;
        private float _modifiedRotation; //result of animation
        private Vector2 _modifiedPosition;
        private float _modifiedSegment;
        private float _modifiedBlendedRotation;//result of animation
        /// <summary>
        /// For non-root bones, an offset from the root, built from the parent's offset plus the
        /// segment; for the root, its placement before PositionOffset is added.
        /// </summary>
        private Vector2 _position;
        private Rectangle _rec;
        /// <summary>
        /// Cached result of RootBone, filled on first access by walking up through Parent.
        /// </summary>
        private Bone _root;
        /// <summary>
        /// Absolute angle from the parent's position (or from zero under the root) to this bone,
        /// not an angle relative to the parent's rotation.
        /// </summary>
        private float _rotation;
        /// <summary>
        /// Distance from the parent's position, or from zero for children of the root.
        /// </summary>
        private float _segmentLength;

        private Vector2 _textureOrigin;
        private float _textureRotationOffset;
        /// <summary>
        /// Static counter shared by every Bone instance; each constructor takes its current value
        /// as the id and then increments it.
        /// </summary>
        public static int IdCount;

        private bool _hasTexture = true;
        private Vector2 _lastModified = Vector2.Zero;

        //use in cases like swords, so the character doesnt move with sword. Used when reseting skeleton positions.
        private Vector2 _positionOffset = Vector2.Zero;

        /// <summary>
        /// SkeletonScale times TextureScale, refreshed by SetScale and SetTextureScale and passed
        /// to SpriteBatch.Draw.
        /// </summary>
        private float _scale = 1;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public BoneType BoneType1
        {
            get { return _boneType; }
            set { _boneType = value; }
        }

        /// <summary>
        /// Non-root bones need a Parent chain that ends at Id 0, otherwise Parent.RootBone throws
        /// on null; the first lookup caches the result.
        /// </summary>
        public Bone RootBone
        {
            get
            {
                if (_id == 0) return this;
                if (_root == null)
                {
                    _root = Parent.RootBone;
                    return _root;
                }
                else return _root;
            }
        }
        bool _detached = false;
        public bool Detached { get { return _detached; } set { _detached = value; } }
        public Vector2 RootPosition
        {
            get { return RootBone.Position; }
        }

        public Vector2 PositionOffset
        {
            get { return _positionOffset; }
            set { _positionOffset = value; }
        }

        public Vector2 ModifiedPosition
        {
            get { return _modifiedPosition; }
            set { _modifiedPosition = value; }
        }

        public Vector2 Origin
        {
            get { return _textureOrigin; }
            set { _textureOrigin = value; }
        }

        public float RotationOffset
        {
            get { return _textureRotationOffset; }
            set { _textureRotationOffset = value; }
        }

        public float DefaultSegmentLength
        {
            get { return _defaultSegmentLength; }
            set { _defaultSegmentLength = value; }
        }

        /// <summary>
        /// Setting either rotation modifier clears _blended, so the next UpdatePositions applies it
        /// even if the bone had settled at its default.
        /// </summary>
        public float ModifiedRotation
        {
            get { return _modifiedRotation; }
            set
            {
                _modifiedRotation = value;
                _blended = false;
            }
        }

        public float ModifiedBlendedRotation
        {
            get
            {
                return _modifiedBlendedRotation;
            }
            set
            {
                _modifiedBlendedRotation = value;
                _blended = false;
            }
        }

        public float ModifiedSegment
        {
            get { return _modifiedSegment; }
            set { _modifiedSegment = value; }
        }

        public float Scale
        {
            get { return _scale; }
        }

        /// <summary>
        /// Example: Position (10, -5) with the root at (100, 200) gives (110, 195), or (90, 195)
        /// when flipped. The root itself returns Position, which already holds its offset.
        /// </summary>
        public Vector2 WorldPosition
        {
            get
            {
                if (_id != 0)
                {
                    if (!_skeleton.Flip)
                    {
                        return Position + RootPosition;
                    }
                    else
                    {
                        Vector2 pos = new Vector2(-Position.X, Position.Y);
                        return pos + RootPosition;
                    }
                }
                return Position;
            }
        }

        public Vector2 RelativePosition
        {
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>
        /// Only the root adds PositionOffset, with X negated under Flip; the setter writes the raw
        /// field without the offset.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                if (_id == 0)
                {
                    if (_skeleton.Flip)
                    {
                        return (_position +
                                (new Vector2(-_positionOffset.X, _positionOffset.Y)));
                    }
                    else
                    {
                        return (_position + _positionOffset);
                    }
                }
                return _position;
            }
            set { _position = value; }
        }

        public float SegmentLength
        {
            get { return _segmentLength; }
            set { _segmentLength = value; }
        }

        /// <summary>
        /// Setting it also resets the base that AdjustLayerDepth offsets from.
        /// </summary>
        public float LayerDepth
        {
            get { return _layerDepth; }
            set
            {
                _layerDepth = value;
                _defaultLayerDepth = value;
            }
        }

        public float Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        public float DefaultRotation
        {
            get { return _defaultRotation; }
            set { _defaultRotation = value; }
        }

        public bool Locked
        {
            get { return _locked; }
            set { _locked = value; }
        }

        //Skeleton hold texture reference
        public Texture2D Texture
        {
            get { return _skeleton.Texture; }
        }

        public bool HasTexture
        {
            get { return _hasTexture; }
            set { _hasTexture = value; }
        }

        public List<Bone> Children
        {
            get { return _children; }
            set { _children = value; }
        }

        public Bone Parent { get; set; }

        /// <summary>
        /// Fills the origin with the rectangle's centre, using integer division, only while the
        /// origin is still zero; e.g. a 15×15 rectangle gives (7, 7).
        /// </summary>
        public Rectangle Rectangle
        {
            get { return _rec; }
            set
            {
                _rec = value;
                if (_textureOrigin == Vector2.Zero)
                {
                    _textureOrigin = new Vector2(_rec.Width / 2, _rec.Height / 2);
                }
            }
        }

        public float LastLayerDepth = 0;

        public Bone(Skeleton skeleton, Vector2 position)
        {
            _skeleton = skeleton;
            Position = position;
            // The field is set directly, so this default rectangle does not fill in the texture
            // origin.
            _rec = new Rectangle(0, 0, 15, 15);
            _children = new List<Bone>();

            _textureRotationOffset = 0;
            _layerDepth = 0;

            // Ids come from the shared static counter, so a bone gets Id 0, and is treated as a
            // root, only if IdCount is 0 when it is built.
            _id = IdCount;
            IdCount++;
        }

        /// <summary>
        /// Example: with base 0.5, AdjustLayerDepth(0.1) gives 0.6 and a later
        /// AdjustLayerDepth(0.2) gives 0.7, not 0.8.
        /// </summary>
        public void AdjustLayerDepth(float value)
        {
            _layerDepth = _defaultLayerDepth + value;
        }

        /// <summary>
        /// Depth-first search of this bone and its subtree; returns the first match in child order,
        /// or null when no bone matches.
        /// </summary>
        public Bone GetChild(int id)
        {
            if (Id == id)
                return this;

            Bone b = null;
            for (var i = 0; i < Children.Count; i++)
            {
                var child = Children[i];
                b = child.GetChild(id);
                if (b != null && b.Id == id) return b;
            }
            return b;
        }

        /// <summary>
        /// Same search as by id, matching on BoneType1; with duplicate types, the first one found
        /// depth-first wins.
        /// </summary>
        public Bone GetChild(BoneType boneType)
        {
            if (BoneType1 == boneType)
                return this;

            Bone b = null;
            for (var i = 0; i < Children.Count; i++)
            {
                var child = Children[i];
                b = child.GetChild(boneType);
                if (b != null && b.BoneType1 == boneType) return b;
            }
            return b;
        }

        public void RemoveChild(Bone child)
        {
            _children.Remove(child);
        }

        /// <summary>
        /// Also sets the child's Parent, which RootBone, UpdateRotations and the offset
        /// calculations depend on.
        /// </summary>
        public void AddChild(Bone child)
        {
            _children.Add(child);
            child.Parent = this;
        }

        //is there actually a reason why im using a vector offset and not just changing
        //position value explicitly, like Position = Vector.Zero?
        public void MovePosition(Vector2 offset)
        {
            for (var i = 0; i < Children.Count; i++)
            {
                var child = Children[i];
                child.MovePosition(offset);
            }

            _position += offset;
        }

        //used when flipping, some skeletons need their legs close to each other
        //when flipping, not really used.
        public void SetScale()
        {
            _defaultSegmentLength *= _skeleton.SkeletonScale;
            _segmentLength = _defaultSegmentLength;
            _scale = _skeleton.SkeletonScale * _skeleton.TextureScale;

            // Positions are recomputed here, before the children, so each child builds on its
            // parent's already scaled position.
            UpdateRotations();

            for (var i = 0; i < Children.Count; i++)
            {
                var child = Children[i];
                child.SetScale();
            }
        }

        public void SetTextureScale()
        {
            _scale = _skeleton.SkeletonScale * _skeleton.TextureScale;
            for (var i = 0; i < Children.Count; i++)
            {
                var child = Children[i];
                child.SetTextureScale();
            }
        }

        /// <summary>
        /// Children receive this bone's total modifier after the addition, not just angle: if
        /// ModifiedRotation was 0.1 and angle is 0.2, this bone ends at 0.3 and each child gets 0.3
        /// added to its own.
        /// </summary>
        public void ModifiedRotateChildren(float angle)
        {
            ModifiedRotation += angle;

            for (var i = 0; i < Children.Count; i++)
            {
                var child = Children[i];
                child.ModifiedRotateChildren(ModifiedRotation);
            }
        }

        /// <summary>
        /// angle is the absolute rotation wanted for this bone. rot is the change from the current
        /// rotation, and each child is rotated to its own rotation plus rot, so the whole subtree
        /// turns by the same delta.
        /// </summary>
        public void RotateChildren(float angle)
        {
            float rot;

            if (Id != 0) //Bone 0 is a dummy bone at 0,0
            {
                // The new position lies SegmentLength along angle from the parent, or from zero
                // under the root, and the rotation is then re-derived from that result.
                var vec = new Vector2(SegmentLength * (float)Math.Cos(angle), SegmentLength * (float)Math.Sin(angle));
                // rot must be taken before _rotation is overwritten below, since the children are
                // turned by it.
                rot = Utility.FAngleDiff(angle, _rotation, false);
                if (Parent.Id != 0) vec += Parent.Position;
                //feet will become weird if length is 0 from this calc
                if (vec != Vector2.Zero) //shouldnt really be 0?
                {
                    _position = vec;
                    if (Parent == _skeleton.RootBone)
                    {
                        _rotation = Utility.AngleBetweenVectors(Vector2.Zero, _position);
                    }
                    else
                    {
                        _rotation = Utility.AngleBetweenVectors(Parent.Position, _position);
                    }
                }
            }
            else //bone 0 doesnt rotate with position, so no need for other calcs
            {
                rot = Utility.FAngleDiff(angle, _rotation, false);
                Rotation += rot;
            }

            // Children run after this bone's position is set, so they are placed from the new
            // parent position.
            for (var i = 0; i < Children.Count; i++)
            {
                var child = Children[i];
                child.RotateChildren(Utility.WrapAngle(child._rotation + rot));
            }
        }

        //calc segment lengths and starting rotations for each parent/child bone.
        //happens once upon loading, so i dont have to find those values manually.
        public void CalcSegment()
        {
            // Example: a child of the root at (3, 4) gets length 5. The root is left unchanged,
            // and there is no recursion, so each bone needs its own call.
            if (Id != 0) //Not root
            {
                if (Parent.Id == 0) //child of root
                {
                    _segmentLength = Vector2.Distance(Vector2.Zero, Position);
                    _rotation = Utility.AngleBetweenVectors(Vector2.Zero, Position);
                }
                else
                {
                    _segmentLength = Vector2.Distance(Parent.Position, Position);
                    _rotation = Utility.AngleBetweenVectors(Parent.Position, Position);
                }
            }
        }


        //when animations stop, bone postiions dont automatically go back to defaults, manual positions and rotations stay as well
        public void ResetPositions()
        {
            _modifiedPosition = Vector2.Zero;
            _positionOffset = Vector2.Zero;
            _modifiedRotation = 0;
            _modifiedSegment = 0;
            _rotation = _defaultRotation;
            _segmentLength = _defaultSegmentLength;
            Detached = false; //bone is active again
            // Forcing updateRotation recomputes this bone's position and every non-detached
            // descendant from the restored defaults.
            UpdatePositions(true);
        }

        //Is always called from the root bone, which called from skeleton
        public void UpdatePositions()
        {
            UpdatePositions(false);
        }

        public void UpdatePositions(bool updateRotation)
        {
            UpdatePositions(updateRotation, false);
        }

        public void UpdatePositions(bool updateRotation, bool OverideDetachment)
        {
            // Detached bones return at once and their subtree is not visited, unless
            // OverideDetachment is set; children are always called without that override.
            if (Detached && !OverideDetachment) return;
            // Modifiers are one-shot: each is read once and zeroed, so an animation must write it
            // again every frame to keep a pose.
            if (Id == 0) //ROOT BONE
            {
                //ModifiedPosition, how far the position is offset from defaults.
                if (_modifiedPosition != Vector2.Zero)
                {
                    // A pending ModifiedPosition replaces the offset outright; with none pending,
                    // SmoothStep at amount 0.01 eases the offset toward zero by a small step per
                    // update.
                    _positionOffset = _modifiedPosition;
                    _modifiedPosition = Vector2.Zero;
                }
                else
                {
                    //return ModifiedPosition to default in quick smooth motion
                    _positionOffset = Vector2.SmoothStep(_positionOffset, Vector2.Zero, 0.01f);
                }

                // With SaveLastRotationState set, the root's rotation is left as it is.
                if (!_skeleton.SaveLastRotationState)
                {
                    //this body raising/falling is done through ModifiedRotation, there is no default state (healthy) for this.
                    //Its only a glitchy effect, which is why its on root bone and not others (uses predetermined angle, the other
                    //one tracks how far it is from a default rotation.
                    if (_modifiedRotation != 0)
                    {
                        _rotation = _defaultRotation + _modifiedRotation;
                        // Raising the flag makes every child recompute its position this frame.
                        updateRotation = true;
                        _modifiedRotation = 0;
                    }
                    else
                    {
                        //Keep it down
                        Rotation = _defaultRotation;
                    }

                    if (_modifiedBlendedRotation != 0)
                    {
                        _rotation = Utility.TurnTo(_rotation, _defaultRotation + _modifiedBlendedRotation, 0.01f);
                        updateRotation = true;
                        _modifiedBlendedRotation = 0;
                    }
                }
            }
            else //all other bones
            {
                // Skipped once the bone has settled back to its default, until a modifier setter
                // clears _blended again.
                if (!_blended)
                {
                    //blend mode for "Unhold" or push upper limbs up gradually, like putting a weapon away.
                    if (!(_skeleton.SaveLastRotationState && _modifiedRotation == 0) ||
                        _modifiedBlendedRotation != 0)
                    {
                        // With no modifiers, the bone turns by 0.05 per update toward its default
                        // and is marked blended once its rotation equals the default exactly.
                        if (_modifiedRotation == 0 && _modifiedBlendedRotation == 0)
                        {
                            if (_defaultRotation != Rotation)
                            {
                                _rotation = Utility.TurnTo(_rotation, _defaultRotation, 0.05f);
                                updateRotation = true;
                            }
                            else
                            {
                                _blended = true;
                            }
                        }
                        else
                        {
                            if (_modifiedRotation != 0)
                            {
                                // A direct modifier sets the rotation outright from the default. A
                                // blended modifier in the same frame then turns it by TurnTo with
                                // 0.1 toward that angle plus the blended value.
                                _rotation = _defaultRotation + _modifiedRotation;

                                if (_modifiedBlendedRotation != 0)
                                {
                                    _rotation = Utility.TurnTo(_rotation, _rotation + _modifiedBlendedRotation, 0.1f);
                                    _modifiedBlendedRotation = 0;
                                }

                                updateRotation = true;
                                _modifiedRotation = 0;
                            }
                            else
                            {
                                if (_modifiedBlendedRotation != 0)
                                {
                                    // With only a blended modifier, the target is the default plus
                                    // the blended value. Differences over 0.5 are turned by 0.05
                                    // per update, and smaller ones snap straight to the target.
                                    float rot = _defaultRotation + _modifiedBlendedRotation;
                                    var angleDiff = Math.Abs(Utility.FAngleDiff(rot, _rotation, false));
                                    //If we are too close, snap it and dont perform the animation!
                                    if (angleDiff > 0.5f)
                                    {
                                        _rotation = Utility.TurnTo(_rotation, rot, 0.05f);
                                    }
                                    else
                                        _rotation = rot;

                                    updateRotation = true;
                                    _modifiedBlendedRotation = 0;
                                }
                            }
                        }
                    }
                }

                // A pending ModifiedSegment lengthens the segment from its default for this frame;
                // otherwise any change drops back to the default. Both cases force a position
                // update.
                if (_modifiedSegment != 0)
                {
                    updateRotation = true;
                    _segmentLength = _defaultSegmentLength + _modifiedSegment;
                    _modifiedSegment = 0;
                }
                else
                {
                    if (_segmentLength != _defaultSegmentLength)
                    {
                        _segmentLength = _defaultSegmentLength;
                        updateRotation = true;
                    }
                }

                if (updateRotation)
                {
                    UpdateRotations();
                }
            }
            
            // Children get the flag after this bone's changes, so a moved parent makes its whole
            // subtree recompute, since child positions are built from it.
            for (var i = 0; i < _children.Count; i++)
            {
                _children[i].UpdatePositions(updateRotation);
            }
        }

        /// <summary>
        /// Places this bone SegmentLength along its absolute Rotation from the parent's position,
        /// or from zero under the root. E.g. length 10, rotation π/2 and parent at (5, 0) give
        /// about (5, 10). A zero result leaves the old position, and the parent must already be
        /// updated.
        /// </summary>
        public void UpdateRotations()
        {
            if (Id != 0)
            {
                var cos = (float)Math.Cos(Rotation);
                var sin = (float)Math.Sin(Rotation);
                var x = SegmentLength * cos;
                var y = SegmentLength * sin;
                var vec = new Vector2(x,
                        y);
                if (Parent.Id != 0)
                {
                    vec.X += Parent.Position.X;
                    vec.Y += Parent.Position.Y;
                }
                    
                if (vec != Vector2.Zero) //shouldnt really be 0?
                {
                    _position = vec;
                }
            }
        }


        /// <summary>
        /// Moves the bone and its subtree to the new relative position. It recalculates length and
        /// angle from the parent, or from zero under the root; the root gets length 0.
        /// </summary>
        public void OffsetPosition(Vector2 position)
        {
            float dist = 0;
            // Example: a parent at (2, 0) and a new position (2, 5) give length 5, shift the
            // subtree by the difference, and set the angle from (2, 0) toward (2, 5).
            if (Id != 0)
            {
                Vector2 from = Parent.Id != 0 ? Parent.Position : Vector2.Zero;
                dist = Vector2.Distance(from, position);
                MovePosition(Vector2.Subtract(position, Position));
                _rotation = Utility.AngleBetweenVectors(from, (position));
            }

            // For the root, no MovePosition runs, so only its own position changes and its length
            // becomes 0.
            _segmentLength = dist;
            Position = position;
        }

        /// <summary>
        /// Stores the current rotation and segment length as the defaults of this bone and of every
        /// bone below it.
        /// </summary>
        public void SaveDefaults(Bone b)
        {
            // b chooses whose children are visited, while the values stored are this bone's; the
            // recursion passes each child as its own argument.
            for (var i = 0; i < b.Children.Count; i++)
            {
                var child = b.Children[i];
                child.SaveDefaults(child);
            }
            _defaultRotation = Rotation;
            _defaultSegmentLength = SegmentLength;
        }

        /// <summary>
        /// Children are written before this bone's own attributes. Numbers are written with
        /// InvariantCulture, as the loader reads them.
        /// </summary>
        public static XmlNode Save(Bone bone, XmlDocument xmlDoc, XmlNode node)
        {
            // The node argument is only handed on to the recursive calls, and the caller appends
            // the returned element. 'rot' stores DefaultRotation, while SegmentLength and
            // LayerDepth store current values, and the root's 'pos' includes PositionOffset
            // through Position.
            XmlElement boneNode = xmlDoc.CreateElement("bone");
            for (var i = 0; i < bone.Children.Count; i++)
            {
                var child = bone.Children[i];
                boneNode.AppendChild(Save(child, xmlDoc, node));
            }

            boneNode.Attributes.Append(xmlDoc.CreateAttribute("id"));
            boneNode.Attributes["id"].Value = bone.Id.ToString();

            boneNode.Attributes.Append(xmlDoc.CreateAttribute("pos"));
            boneNode.Attributes["pos"].Value = Utility.Vector2String(bone.Position);

            boneNode.Attributes.Append(xmlDoc.CreateAttribute("rotOffset"));
            boneNode.Attributes["rotOffset"].Value = bone.RotationOffset.ToString(CultureInfo.InvariantCulture);

            boneNode.Attributes.Append(xmlDoc.CreateAttribute("rot"));
            boneNode.Attributes["rot"].Value = bone.DefaultRotation.ToString(CultureInfo.InvariantCulture);

            boneNode.Attributes.Append(xmlDoc.CreateAttribute("rec"));
            boneNode.Attributes["rec"].Value = Utility.Rectangle2String(bone.Rectangle);

            boneNode.Attributes.Append(xmlDoc.CreateAttribute("Origin"));
            boneNode.Attributes["Origin"].Value = Utility.Vector2String(bone._textureOrigin);

            boneNode.Attributes.Append(xmlDoc.CreateAttribute("SegmentLength"));
            boneNode.Attributes["SegmentLength"].Value = bone._segmentLength.ToString(CultureInfo.InvariantCulture);

            boneNode.Attributes.Append(xmlDoc.CreateAttribute("LayerDepth"));
            boneNode.Attributes["LayerDepth"].Value = bone._layerDepth.ToString(CultureInfo.InvariantCulture);

            boneNode.Attributes.Append(xmlDoc.CreateAttribute("Locked"));
            boneNode.Attributes["Locked"].Value = bone._locked.ToString();

            boneNode.Attributes.Append(xmlDoc.CreateAttribute("BoneType"));
            boneNode.Attributes["BoneType"].Value = bone._boneType.ToString();

            boneNode.Attributes.Append(xmlDoc.CreateAttribute("HasTexture"));
            boneNode.Attributes["HasTexture"].Value = bone._hasTexture.ToString();

            return boneNode;
        }

        //Editor only
        public void DrawEditor(SpriteBatch sb)
        {
            // When flipped, the sprite is mirrored, the angle negated and the origin reflected
            // inside the source rectangle: width 15 with origin X 7 draws with origin X 8.
            // LayerDepth is passed, so SpriteBatch depth sorting can order the bones.
            if (_hasTexture)
            {
                if (_skeleton.Flip)
                {
                    sb.Draw(_skeleton.Texture, WorldPosition, Rectangle,
                              Color.White, Utility.WrapAngle(-Rotation - _textureRotationOffset), //offset is negative here
                              new Vector2(_rec.Width - _textureOrigin.X, _textureOrigin.Y), _scale,
                              SpriteEffects.FlipHorizontally, LayerDepth);
                }
                else
                    sb.Draw(_skeleton.Texture, WorldPosition, Rectangle,  
                              Color.White, Utility.WrapAngle(Rotation + _textureRotationOffset),
                              _textureOrigin, _scale,
                              SpriteEffects.None, LayerDepth);
            }
        }

        public void Draw(SpriteBatch sb, float TextureScale)
        {
            // Same placement as DrawEditor but at depth 0, so stacking depends on call order,
            // which Skeleton.DrawSorted takes from its depth-sorted list.
            if (_hasTexture)
            {
                if (_skeleton.Flip)
                {
                    sb.Draw(_skeleton.Texture, WorldPosition, Rectangle, 
                               Color.White, Utility.WrapAngle(-Rotation - _textureRotationOffset),
                               new Vector2(_rec.Width - _textureOrigin.X, _textureOrigin.Y), _scale,
                               SpriteEffects.FlipHorizontally, 0f);
                }
                else
                    sb.Draw(_skeleton.Texture, WorldPosition, Rectangle, 
                               Color.White, Utility.WrapAngle(Rotation + _textureRotationOffset),
                               _textureOrigin, _scale,
                               SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Lets particle emitters follow the bone's drawn location rather than its root-relative
        /// offset.
        /// </summary>
        public Vector2 ParticlePosition
        {
            get { return WorldPosition; }
        }
    }
}

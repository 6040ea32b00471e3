/*
 * Owns a bone tree, its shared texture, scale and flip settings, a list of attachments and the
 * animations that drive it. Animations are registered once with AddAnimation, which makes a
 * linked-list node for each. AddActiveAnimation, RemoveActiveAnimation and SetPriority then move
 * that node in and out of the active list. Each Update steps the active animations, drops the
 * finished ones, lets the root bone consume the modifiers they wrote, and then updates the active
 * attachments. Drawing either walks the tree with per-bone depths or uses a list sorted by
 * LayerDepth.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discord.SkeletalAnimation
{
    public class Skeleton
    {
        public string Name;
        public bool SaveLastRotationState { get; set; }

        /// <summary>
        /// Active animations in stepping order; _animationLink maps each registered animation to
        /// its single reusable node.
        /// </summary>
        private readonly LinkedList<Animation> _animations = new LinkedList<Animation>();
        private List<Attachment> _attachments = new List<Attachment>();
        private readonly Dictionary<Animation, LinkedListNode<Animation>> _animationLink = new Dictionary<Animation, LinkedListNode<Animation>>();
        public float _skeletonScale = 1;

        private readonly List<Bone> _sortedDrawList = new List<Bone>();
        private Bone _rootBone;
        /// <summary>
        /// When set, the next Update re-sorts the existing draw list once and clears the flag.
        /// </summary>
        internal bool SortAttachments;
        private float _textureScale = 1;
        /// <summary>
        /// Collects finished nodes during the Update loop, so they are removed only after iteration
        /// ends.
        /// </summary>
        private readonly Stack<LinkedListNode<Animation>> _removeList = new Stack<LinkedListNode<Animation>>();
        
        private bool _flip;
        private bool _resetRootPosition;
        /// <summary>
        /// Reads and writes its own field, separate from Flip.
        /// </summary>
        public bool ResetRootPosition
        {
            get
            {
                return _resetRootPosition;
            }
            set
            {
                _resetRootPosition = value;
            }
        }


        public bool Flip
        {
            get { return _flip; }
            set { _flip = value; }
        }

        public Bone RootBone
        {
            get { return _rootBone; }
            set { _rootBone = value; }
        }

        public Texture2D Texture { get; set; }
        public string TextureName { get; set; }

        public float SkeletonScale
        {
            get { return _skeletonScale; }
            // Attachment skeletons get the same scale first, then the whole tree rescales; the
            // root bone must already exist.
            set
            {
                _skeletonScale = value;
                SetScale(); //only effects attachment skeletons
                _rootBone.SetScale();
            }
        }

        public Vector2 Position
        {
            get { return _rootBone.Position; }
            set { _rootBone.Position = value; }
        }

        public List<Attachment> Attachments
        {
            get { return _attachments; }
            set { _attachments = value; }
        }

        public bool AttachmentsVisible { get; set; }

        public float TextureScale
        {
            get { return _textureScale; }
            set
            {
                _textureScale = value;
                _rootBone.SetTextureScale();
            }
        }

        public Skeleton(Texture2D texture)
        {
            AttachmentsVisible = true;
            _rootBone = new Bone(this, new Vector2(0, 0));
            Texture = texture;
            TextureScale = 1;
        }

        public Skeleton(Texture2D texture, int width, int height)
        {
            AttachmentsVisible = true;
            _rootBone = new Bone(this, new Vector2(0, 0));
            Texture = texture;
            // Example: width 64 on a 128-pixel-wide texture gives TextureScale 0.5.
            TextureScale = (float)width / Texture.Width;
        }

        /// <summary>
        /// Leaves AttachmentsVisible false, so Draw skips attachments until it is set.
        /// </summary>
        public Skeleton()
        {
            _rootBone = new Bone(this, new Vector2(0, 0));
        }

        /// <summary>
        /// Adds the textured bones of this tree and of every attachment's tree, then orders them by
        /// LayerDepth.
        /// </summary>
        public void SortDrawList()
        {
            sort(RootBone, _sortedDrawList);

            for (int i = 0; i < Attachments.Count; i++)
            {
                Attachment a = Attachments[i];
                sort(a.Skeleton1.RootBone, _sortedDrawList);
            }

            _sortedDrawList.Sort(CompareBoneDepth);
        }

        /// <summary>
        /// Descending order: depths 0.8 and 0.2 sort with 0.8 first, so higher depths are drawn
        /// first, beneath the others. Equal depths have no guaranteed order.
        /// </summary>
        private static int CompareBoneDepth(Bone x, Bone y)
        {
            if (x.LayerDepth > y.LayerDepth)
                return -1;

            if (x.LayerDepth < y.LayerDepth)
                return 1;

            return 0;
        }

        private static void sort(Bone b, List<Bone> list)
        {
            for (var i = 0; i < b.Children.Count; i++)
            {
                var child = b.Children[i];
                sort(child, list);
            }
            if(b.HasTexture) list.Add(b);
        }


        /// <summary>
        /// Needs AddAnimation first, otherwise the lookup throws, and a node already in the active
        /// list cannot be added again. Newly active animations go to the front and are stepped
        /// first.
        /// </summary>
        internal void AddActiveAnimation(Animation animation)
        {
            _animations.AddFirst(_animationLink[animation]);
        }

        internal void RemoveActiveAnimation(Animation animation)
        {
            _animations.Remove(_animationLink[animation]);
        }

        public void Update(float elapsed, bool visible)
        {
            for (LinkedListNode<Animation> node = _animations.First; node != null; node = node.Next)
            {
                // Step returning true marks the animation as finished.
                if (node.Value.Step(elapsed, visible))
                    _removeList.Push(node);
            }

            while (_removeList.Count > 0)
                _animations.Remove(_removeList.Pop());

            _removeList.Clear();
            
            // Runs after every animation has stepped, so the modifiers they wrote this frame are
            // consumed together.
            _rootBone.UpdatePositions(false); //KEEP, IMPORTANT ANIMATION UPDATE
            
            if (SortAttachments)
            {
                _sortedDrawList.Sort(CompareBoneDepth);
                SortAttachments = false;
            }



            //Update attachment skeleton positions
            for (int i = 0; i < _attachments.Count; i++)
            {
                Attachment a = _attachments[i];
                if (a.Active) a.Update(elapsed, visible);
            }
        }

        private void SetScale()
        {
            for (int i = 0; i < _attachments.Count; i++)
            {
                Attachment a = _attachments[i];
                a.Skeleton1.SkeletonScale = SkeletonScale;
            }
        }

        /// <summary>
        /// Moves the animation to the end of the active list, so it is stepped after all others.
        /// The List check lets this work whether or not the animation is currently active.
        /// </summary>
        public void SetPriority(Animation an)
        {
            if(_animationLink[an].List != null)
            _animations.Remove(_animationLink[an]);

            _animations.AddLast(_animationLink[an]);
        }

        /// <summary>
        /// Offsets every bone of this tree, not the attachments, from its base LayerDepth, so
        /// repeated calls replace rather than add.
        /// </summary>
        public void AdjustLayer(float value)
        {
            AdjustLayerChildren(_rootBone, value);
        }

        private static void AdjustLayerChildren(Bone b, float value)
        {
            for (var i = 0; i < b.Children.Count; i++)
            {
                var child = b.Children[i];
                AdjustLayerChildren(child, value);
            }
            b.AdjustLayerDepth(value);
        }

        public void AddAttachment(Attachment attach)
        {
            _attachments.Add(attach);
        }

        public void RemoveAttachment(Attachment attach)
        {
            _attachments.Remove(attach);
        }

        /// <summary>
        /// Returns the first attachment with that name, or null.
        /// </summary>
        public Attachment GetAttachment(string name)
        {
            for (int i = 0; i < _attachments.Count; i++)
            {
                if (_attachments[i].Name == name) return _attachments[i];
            }
            return null;
        }


        /// <summary>
        /// Draws in sorted order using Bone.Draw, which passes depth 0, so SortDrawList must have
        /// filled the list first.
        /// </summary>
        public void DrawSorted(SpriteBatch sb)
        {
            for (int i = 0; i < _sortedDrawList.Count; i++)
            {
                Bone b = _sortedDrawList[i];
                b.Draw(sb, TextureScale);
            }
        }

        /// <summary>
        /// Walks the tree children-first through DrawEditor, which uses each bone's own LayerDepth;
        /// active attachments follow when visible.
        /// </summary>
        public void Draw(SpriteBatch sb)
        {
            DrawBones(_rootBone, sb);
            //Attachment bones drawn in main skeleton tree (in case parent rotation changes)
            if (AttachmentsVisible)
            {
                for (int i = 0; i < _attachments.Count; i++)
                {
                    Attachment a = _attachments[i];
                    if (a.Active) a.Draw(sb);
                }
            }
        }

        private static void DrawBones(Bone b, SpriteBatch sb)
        {
            //Draw Children
            for (var i = 0; i < b.Children.Count; i++)
            {
                var child = b.Children[i];
                DrawBones(child, sb);
            }
            //Draw Origin
            b.DrawEditor(sb);
        }


        /// <summary>
        /// Unlike Clear, this calls Reset on every active animation before emptying the list and
        /// resetting the bones.
        /// </summary>
        public void Reset()
        {
            //Invoke finish function
            for (LinkedListNode<Animation> node = _animations.First; node != null; node = node.Next)
            {
                node.Value.Reset();
            }
            _animations.Clear();

            ResetPositions(); //So bone postions arent frozen after animations end.
        }

        public void ResetPositions()
        {
            _rootBone.PositionOffset = Vector2.Zero;
            ResetChildrenPositions(_rootBone);
        }

        /// <summary>
        /// Children are reset before their parent, whose own reset then recomputes the subtree from
        /// the restored defaults.
        /// </summary>
        private void ResetChildrenPositions(Bone b)
        {
            for (var i = 0; i < b.Children.Count; i++) ResetChildrenPositions(b.Children[i]);
            b.ResetPositions();
        }

        public void Clear()
        {
            _animations.Clear();
        }

        public void AddAnimation(Animation an)
        {
            LinkedListNode<Animation> animationLink = new LinkedListNode<Animation>(an);
            _animationLink.Add(an, animationLink);
        }
    }
}

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discord.SkeletalAnimation
{
    /// <summary>
    /// Raised with the new frame when an animation moves onto a keyframe.
    /// </summary>
    public delegate void AnimationFrameChanged(int frame);

    [Flags]
    public enum AnimationPlayState
    {
        None = 0,
        Active = 1,
        Reverse = 2,
        Priority = 4,
        PlayTo = 8,
        Restep = 16,
    }

    /// <summary>
    /// What an animation does at its end: OneShot stops there, every other type loops.
    /// </summary>
    public enum AnimationPlayType
    {
        Loop,
        OneShot,
        LoopNoReset,
        ClampReverse,
        Stop,
    }

    /// <summary>
    /// The tick and frame of a playing animation.
    /// </summary>
    public class TickData
    {
        public TickData(float totalTicks, int totalFrames, float ticksPerFrame)
        {
            TotalTicks = totalTicks;
            TotalFrames = totalFrames;
            TicksPerFrame = ticksPerFrame;
        }

        public int CurrentFrame { get; set; }
        public float CurrentTick { get; set; }
        public float TicksPerFrame { get; private set; }
        public int TotalFrames { get; private set; }
        public float TotalTicks { get; private set; }
    }

    /// <summary>
    /// What a bone is, so code can find it by role. The names are written to skeleton files.
    /// Ejection and Unknown_11, and Clip and Plate, name the same bone.
    /// </summary>
    public enum BoneType
    {
        None,
        RightHand,
        RShoulder,
        LeftHand,
        Head,
        TorsoBack,
        LowerLegRight,
        UpperLegRight,
        LowerLegLeft,
        UpperLegLeft,
        GUIElement,
        Muzzle,
        Unknown_11,
        Ejection = Unknown_11,
        Plate,
        Clip = Plate,
        Bone4,
    }

    /// <summary>
    /// A named bone of an owner skeleton that an attachment can sit on.
    /// </summary>
    public class MountPoint
    {
        public MountPoint(string name, Bone anchorPoint)
        {
            Name = name;
            AnchorPoint = anchorPoint;
        }

        public string Name { get; private set; }
        public Bone AnchorPoint { get; private set; }
    }

    /// <summary>
    /// A skeleton carried by another skeleton (a weapon in a soldier's hand or holster). Each
    /// update puts its root on the current mount point's bone, turns it with that bone, and
    /// draws it just in front of that bone.
    /// </summary>
    public class Attachment
    {
        readonly Skeleton _owner;
        readonly List<MountPoint> _mountPoints = new List<MountPoint>();
        MountPoint _currentMountPoint;

        public Attachment(string name, Skeleton owner, Skeleton skeleton)
        {
            Name = name;
            _owner = owner;
            Skeleton1 = skeleton;
            Active = true;
        }

        public string Name { get; private set; }
        public Skeleton Skeleton1 { get; private set; }
        public bool Active { get; set; }

        public Vector2 Position
        {
            get { return Skeleton1.RootBone.WorldPosition; }
        }

        public MountPoint CurrentMountPoint
        {
            get { return _currentMountPoint; }
            set
            {
                if (value == _currentMountPoint)
                    return;
                _currentMountPoint = value;
                if (value != null)
                {
                    Skeleton1.AdjustLayer(value.AnchorPoint.LayerDepth);
                    _owner.SortAttachments = true;
                }
            }
        }

        public void AddMountPoint(MountPoint mountPoint)
        {
            _mountPoints.Add(mountPoint);
        }

        public MountPoint GetMountPoint(string name)
        {
            return _mountPoints.Find(m => m.Name == name);
        }

        public void Update(float elapsed, bool visible)
        {
            if (_currentMountPoint != null)
            {
                Bone anchor = _currentMountPoint.AnchorPoint;
                Skeleton1.Flip = _owner.Flip;
                Skeleton1.RootBone.Position = anchor.WorldPosition;
                Skeleton1.RootBone.ModifiedRotateChildren(anchor.Rotation);
            }
            Skeleton1.Update(elapsed, visible);
        }

        public void Draw(SpriteBatch sb)
        {
            Skeleton1.Draw(sb);
        }
    }
}

/*
 * Drives one bone's keyframed motion. BoneTransition holds up to three optional parts (segment
 * length, rotation, position), each a straight-line interpolation from a first to a last value
 * over a tick count. On each Step or PriorityStep call, every part that is present adds its value
 * for the elapsed tick to the bone's Modified fields, in the order segment, rotation, position.
 * PriorityStep differs only in that rotation is assigned rather than added. Save writes a "bone"
 * element with one child per present part, using invariant-culture numbers.
 */
using Microsoft.Xna.Framework;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Discord.SkeletalAnimation
{
    public class BoneTransition
    {
        #region private properties
        /// <summary>
        /// Each part has a flag that only its property setter sets; nothing clears it, so assigning
        /// even a default value marks the part as present. Rotation and segment are structs, so
        /// these fields hold their own copies.
        /// </summary>
        SegmentTransition _SegmentTranstion;
        bool _hasPositionTransition = false;
        bool _hasRotationTransition = false;
        bool _hasSegmentTranstion = false;
        PositionTransition _postionTransition;
        RotationTransition _rotationTransition;
        #endregion
        /// <summary>
        /// No parts are present after construction, so Step, PriorityStep and Save touch only what
        /// is assigned afterwards.
        /// </summary>
        public BoneTransition(Bone bone, float TotalTicks)
        {
            this.Bone1 = bone;
            this.TotalTicks = TotalTicks;
        }
       
        public Bone Bone1{ get; set; }
        /// <summary>
        /// The parts' Step methods clamp the elapsed tick to this value, while each part's per-tick
        /// rate comes from the TotalTicks given to its own constructor.
        /// </summary>
        public float TotalTicks { get; set; }

        #region General properties
        public bool HasPositionTransition
        {
            get { return _hasPositionTransition; }
        }
        public bool HasRotationTransition
        {
            get { return _hasRotationTransition; }
        }
        public bool HasSegmentTransition
        {
            get { return _hasSegmentTranstion; }
        }
        #endregion

        #region Motion properties
        public PositionTransition PositionTranstion1 {
            get { return _postionTransition; }
            set { _postionTransition = value; _hasPositionTransition = true; } 
        }
        public RotationTransition RotationTranstion1 { 
            get { return _rotationTransition; }
            set { _rotationTransition = value; _hasRotationTransition = true; } 
        }
        public SegmentTransition SegmentTranstion1
        {
            get { return _SegmentTranstion; }
            set { _SegmentTranstion = value; _hasSegmentTranstion = true; }
        }
        #endregion

        /// <summary>
        /// Same order as Step, but the rotation value replaces ModifiedRotation or
        /// ModifiedBlendedRotation instead of adding to it. Segment and position still add.
        /// </summary>
        public void PriorityStep(float Tick, bool blend)
        {
            if (_hasSegmentTranstion) _SegmentTranstion.Step(this, Tick);
            if (_hasRotationTransition) _rotationTransition.PriorityStep(this, Tick, blend);
            if (_hasPositionTransition) _postionTransition.Step(this, Tick);
        }

        public void Step(float Tick, bool blend)
        {
            if (_hasSegmentTranstion) _SegmentTranstion.Step(this, Tick);
            if (_hasRotationTransition) _rotationTransition.Step(this, Tick, blend);
            if (_hasPositionTransition) _postionTransition.Step(this, Tick);
        }

        /// <summary>
        /// Child elements are written in the same segment, rotation, position order used when
        /// stepping, and only for parts whose flag is set.
        /// </summary>
        public void Save(XmlDocument xmlDoc, XmlNode n)
        {
            //create node
            XmlElement boneTransitionNode = xmlDoc.CreateElement("bone");

            //create id attribute
            boneTransitionNode.Attributes.Append(xmlDoc.CreateAttribute("boneID"));
            // The bone's Id is written with its default ToString, while totalTicks uses the
            // invariant culture.
            boneTransitionNode.Attributes["boneID"].Value = Bone1.Id.ToString();
            boneTransitionNode.Attributes.Append(xmlDoc.CreateAttribute("totalTicks"));
            boneTransitionNode.Attributes["totalTicks"].Value = TotalTicks.ToString(CultureInfo.InvariantCulture);

            if (_hasSegmentTranstion) _SegmentTranstion.Save(xmlDoc, boneTransitionNode);
            if (_hasRotationTransition) _rotationTransition.Save(xmlDoc, boneTransitionNode);
            if (_hasPositionTransition) _postionTransition.Save(xmlDoc, boneTransitionNode);

            n.AppendChild(boneTransitionNode);
        }
    }

    /// <summary>
    /// position transition over time
    /// </summary>
    public class PositionTransition
    {
        /// <summary>
        /// This stays Vector2.Zero when the frames are equal, because the static branch of the
        /// constructor never assigns it.
        /// </summary>
        private readonly Vector2 _positonPerTick;
        private static PositionTransition Empty = new PositionTransition();
        private Vector2 _firstFrame;
        private Vector2 _lastFrame;

        private bool isStatic;

        public PositionTransition()
        {
            _firstFrame = Vector2.Zero;
            _lastFrame = Vector2.Zero;
            _positonPerTick = Vector2.Zero;
            isStatic = false;
        }

        public PositionTransition(Vector2 firstFrame, Vector2 lastFrame, float TotalTicks)
        {
            _firstFrame = firstFrame;
            _lastFrame = lastFrame;

            // FirstFrame is already assigned at this point, so this compares the two given frames
            // exactly, component by component.
            if (FirstFrame == lastFrame) isStatic = true;
            else
            {
                Vector2 Diff = Vector2.Subtract(lastFrame, firstFrame);
                // For example, first (0,0), last (10,20) and TotalTicks 10 give (1,2) per tick.
                _positonPerTick = Diff / TotalTicks;
                isStatic = false;
            }
        }

        public Vector2 FirstFrame
        { get { return _firstFrame; } }
        public Vector2 LastFrame
        { get { return _lastFrame; } }

        /// <summary>
        /// Unlike Step, this does not clamp, so it extrapolates. With the example rate, tick 15
        /// gives (15,30).
        /// </summary>
        public Vector2 GetPosition(float tickamount)
        {
            if (isStatic) return _firstFrame;
            return _firstFrame + tickamount * _positonPerTick;
        }

        public void Step(BoneTransition _keyframe, float tickamount)
        {
            // A static transition adds the same first frame at every tick.
            if (isStatic)
            {
                _keyframe.Bone1.ModifiedPosition += _firstFrame;
            }
            else
            {
                // Only the upper end is clamped. With the example, tick 15 becomes 10 and adds
                // (10,20); a negative tick is used as is.
                if (tickamount >= _keyframe.TotalTicks)
                {
                    tickamount = _keyframe.TotalTicks;
                }
                _keyframe.Bone1.ModifiedPosition += _firstFrame + tickamount * _positonPerTick;
            }
        }

        public void Save(XmlDocument xmlDoc, XmlNode n)
        {
            //create node
            XmlElement positionTransitionNode = xmlDoc.CreateElement("position");

            //create attributes 
            positionTransitionNode.Attributes.Append(xmlDoc.CreateAttribute("first"));
            // Written as "X,Y" with invariant number formatting, so the comma only separates X
            // from Y.
            positionTransitionNode.Attributes["first"].Value = _firstFrame.X.ToString(CultureInfo.InvariantCulture) + "," + _firstFrame.Y.ToString(CultureInfo.InvariantCulture);
            positionTransitionNode.Attributes.Append(xmlDoc.CreateAttribute("last"));
            positionTransitionNode.Attributes["last"].Value = _lastFrame.X.ToString(CultureInfo.InvariantCulture)+ "," + _lastFrame.Y.ToString(CultureInfo.InvariantCulture);

            //end node
            n.AppendChild(positionTransitionNode);
        }
    }

    /// <summary>
    /// Rotation transition over time
    /// </summary>
    public struct RotationTransition
    {
        public static RotationTransition Empty = new RotationTransition();
        private readonly float _firstFrame;
        private readonly float _lastFrame;
        private readonly float _rotationsPerTick;

        /// <summary>
        /// This flag is public and can be changed after construction. A default instance, such as
        /// Empty, has it false and a zero rate, so it yields 0.
        /// </summary>
        public bool isStatic;

        public RotationTransition(float firstFrame, float lastFrame, float TotalTicks)
        {
            _firstFrame = firstFrame;
            _lastFrame = lastFrame;

            if (_firstFrame == lastFrame)
            {
                isStatic = true;
                _rotationsPerTick = 0f;
            }
            else
            {
                isStatic = false;
                // The rate is the FAngleDiff result divided by TotalTicks, so the angle reached at
                // TotalTicks is _firstFrame plus that result.
                float Diff = Utility.FAngleDiff(lastFrame, _firstFrame, false);
                _rotationsPerTick = Diff / TotalTicks;
            }
        }

        public float FirstFrame
        { get { return _firstFrame; } }
        public float LastFrame
        { get { return _lastFrame; } }

        public float GetRotation(float tickamount)
        {
            if (isStatic) return _firstFrame;
            return _firstFrame + tickamount * _rotationsPerTick;
        }

        /// <summary>
        /// Past TotalTicks the angle holds at the end, as in PriorityStep.
        /// </summary>
        public void Step(BoneTransition _keyFrame, float tickamount, bool blend)
        {
            if (isStatic)
            {
                if (blend)
                {
                    _keyFrame.Bone1.ModifiedBlendedRotation += _firstFrame;
                }
                else _keyFrame.Bone1.ModifiedRotation += _firstFrame;
            }
            else
            {
                // Clamping holds the angle at its end value. For example, first 0, a difference of
                // 1 and TotalTicks 4 give 0.25 per tick, so tick 2 adds 0.5 and tick 9 adds 1.
                if (tickamount >= _keyFrame.TotalTicks)
                {
                    tickamount = _keyFrame.TotalTicks;
                }
                float RotDelta = tickamount * _rotationsPerTick;
                float angle = _firstFrame + RotDelta;

                if (blend)
                {
                    _keyFrame.Bone1.ModifiedBlendedRotation += angle;
                }
                else _keyFrame.Bone1.ModifiedRotation += angle;
            }
        }

        /// <summary>
        /// No isStatic check is needed here, because a static rotation has a zero rate and so
        /// yields _firstFrame. The value is assigned, overwriting whatever earlier steps added this
        /// frame.
        /// </summary>
        public void PriorityStep(BoneTransition _keyFrame, float tickamount, bool blend)
        {
            if (tickamount >= _keyFrame.TotalTicks)
            {
                tickamount = _keyFrame.TotalTicks;
            }

            if (blend) _keyFrame.Bone1.ModifiedBlendedRotation = _firstFrame + tickamount * _rotationsPerTick;
            else _keyFrame.Bone1.ModifiedRotation = _firstFrame + tickamount * _rotationsPerTick;
        }

        public void Save(XmlDocument xmlDoc, XmlNode n)
        {
            //create node
            XmlElement rotationTransitionNode = xmlDoc.CreateElement("rotation");

            //create attributes 
            rotationTransitionNode.Attributes.Append(xmlDoc.CreateAttribute("first"));
            // Only the first and last angles are stored. The per-tick rate is not written, and
            // TotalTicks is on the parent bone element.
            rotationTransitionNode.Attributes["first"].Value = _firstFrame.ToString(CultureInfo.InvariantCulture);
            rotationTransitionNode.Attributes.Append(xmlDoc.CreateAttribute("last"));
            rotationTransitionNode.Attributes["last"].Value = _lastFrame.ToString(CultureInfo.InvariantCulture);

            //end node
            n.AppendChild(rotationTransitionNode);
        }
    }

    /// <summary>
    /// Segment tranisiton over time
    /// </summary>
    public struct SegmentTransition
    {
        public static SegmentTransition Empty = new SegmentTransition();
        private readonly float _firstFrame;
        private readonly float _lastFrame;
        private readonly float _lengthPerTick;

        private bool isStatic;

        /// <summary>
        /// Scale is applied before the equality test and before the rate. For example, first 2,
        /// last 4, Scale 1.5 and TotalTicks 6 give 3, 6 and 0.5 per tick.
        /// </summary>
        public SegmentTransition(float firstFrame, float lastFrame, float TotalTicks, float Scale)
        {
            _firstFrame = firstFrame * Scale;
            _lastFrame = lastFrame * Scale;

            // Equality is tested on the scaled values, so with a Scale of 0 any two lengths become
            // static.
            if (_firstFrame == _lastFrame)
            {
                isStatic = true;
                _lengthPerTick = 0f;
            }
            else
            {
                float Diff = _lastFrame - _firstFrame;
                _lengthPerTick = Diff / TotalTicks;
                isStatic = false;
            }
        }

        public float FirstFrame
        { get { return _firstFrame; } }
        public float LastFrame
        { get { return _lastFrame; } }

        /// <summary>
        /// Like GetPosition, this does not clamp. With the example, tick 2 gives 4 and tick 8 gives
        /// 7.
        /// </summary>
        public float GetSegment(float tickamount)
        {
            if (isStatic) return _firstFrame;
            return _firstFrame + tickamount * _lengthPerTick;
        }

        public void Step(BoneTransition _keyFrame, float tickamount)
        {
            if (isStatic)
            {
                _keyFrame.Bone1.ModifiedSegment += _firstFrame;
            }
            else
            {
                // Clamped as in the other parts. With the example, tick 10 is treated as 6 and
                // adds 6 to ModifiedSegment.
                if (tickamount >= _keyFrame.TotalTicks)
                {
                    tickamount = _keyFrame.TotalTicks;
                }
                float delta = tickamount * _lengthPerTick;
                float seg = _firstFrame + delta;
                _keyFrame.Bone1.ModifiedSegment += seg;
            }
        }

        public void Save(XmlDocument xmlDoc, XmlNode n)
        {
            //create node
            XmlElement segmentTransitionNode = xmlDoc.CreateElement("segment");

            //create attributes 
            segmentTransitionNode.Attributes.Append(xmlDoc.CreateAttribute("first"));
            // The stored first and last values already include Scale, since the constructor
            // multiplied them before keeping them.
            segmentTransitionNode.Attributes["first"].Value = _firstFrame.ToString(CultureInfo.InvariantCulture);
            segmentTransitionNode.Attributes.Append(xmlDoc.CreateAttribute("last"));
            segmentTransitionNode.Attributes["last"].Value = _lastFrame.ToString(CultureInfo.InvariantCulture);

            //end node
            n.AppendChild(segmentTransitionNode);
        }
    }
}

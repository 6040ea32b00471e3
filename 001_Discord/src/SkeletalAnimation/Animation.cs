/*
 * Plays one keyframed animation against a skeleton by advancing a tick counter and stepping the
 * bone transitions of the frame that the tick falls in. The constructor registers the animation
 * with the skeleton, and each Play variant also adds it to the skeleton's active set once. The
 * skeleton's loop is expected to call Step every update. Step either applies a single pose
 * (Restep), advances and blends frames (Update), or counts idle time until it resets and returns
 * true. State lives in a flag set (Active, Reverse, Priority, PlayTo, Restep), and each play call
 * replaces that set.
 */
using System;

namespace Discord.SkeletalAnimation
{
    public class Animation
    {
        public string FileName;
        /// <summary>
        /// Added to or subtracted from the tick once per Update call, so playback rate is measured
        /// per Step call; elapsed time does not scale it.
        /// </summary>
        float _speed = 1;
        /// <summary>
        /// True until AnimationToSkeleton registers this animation with the skeleton's active set;
        /// Reset makes it true again so the next play registers it again.
        /// </summary>
        bool _AddToSkeleton = true;
        BoneTrnsitionList[] _boneTranstions;
        TickData _tickData;
        /// <summary>
        /// Target tick for a tweened Play; Update clamps to it and stops once the tick reaches or
        /// passes it in the current direction.
        /// </summary>
        float _playToTick;
        AnimationPlayState _animationPlayState;
        AnimationPlayType _animationPlayType;
        private int InvisibleTicks = 0;
        readonly Skeleton _skeleton;
        public bool Blend;
        /// <summary>
        /// Accumulated elapsed time while inactive; once it exceeds 3, Step resets the animation
        /// and reports true.
        /// </summary>
        float _inactiveRemoveWait = 0;
        /// <summary>
        /// Frame index computed from the raw tick in Update or ReStepTo, which can differ from
        /// CurrentFrame when a frame has no transitions.
        /// </summary>
        int _realFrame;
        /// <summary>
        /// Raised from Update only, with the new CurrentFrame, when the frame whose transitions are
        /// stepped changes.
        /// </summary>
        public event AnimationFrameChanged FrameChanged;

        public AnimationPlayType AnimationPlayType1
        {
            get { return _animationPlayType; }
            set { _animationPlayType = value; }
        }

        public int TotalFrames
        {
            get { return _tickData.TotalFrames; }
        }

        public int CurrentFrame
        {
            get { return _tickData.CurrentFrame; }
        }

        public int RealFrame
        {
            get { return _realFrame; }
        }

        public float CurrentTick
        {
            get { return _tickData.CurrentTick; }
        }

        public float TotalTicks
        {
            get { return _tickData.TotalTicks; }
        }

        public BoneTrnsitionList[] BoneTranstions
        {
            get { return _boneTranstions; }
            set { _boneTranstions = value; }
        }

        public float TicksPerFrame
        {
            get { return _tickData.TicksPerFrame; }
        }
        public float Speed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        public bool Active
        {
            get { return (_animationPlayState & AnimationPlayState.Active) == AnimationPlayState.Active; }
        }

        public bool Reverse
        {
            get { return (_animationPlayState & AnimationPlayState.Reverse) == AnimationPlayState.Reverse; }
            set
            {
                if (value)
                    _animationPlayState |= AnimationPlayState.Reverse;
                else
                    _animationPlayState &= ~AnimationPlayState.Reverse;
            }
        }

        public BoneTrnsitionList[] BoneTranstions1
        {
            get { return _boneTranstions; }
        }

        /// <summary>
        /// Total ticks span the gaps between frames, not the frames: 10 frames at 4 ticks per frame
        /// give 4 * 9 = 36 ticks, so the last frame starts exactly at TotalTicks. The animation
        /// starts with no play flags.
        /// </summary>
        public Animation(Skeleton skeleton, ref BoneTrnsitionList[] boneTranstions, float ticksPerFrame,
            int totalFrames, AnimationPlayType playType)
        {
            _skeleton = skeleton;
            _boneTranstions = boneTranstions;
            _animationPlayType = playType;
            _skeleton.AddAnimation(this);
            float totalTicks = ticksPerFrame * (totalFrames - 1);
            _tickData = new TickData(totalTicks, _boneTranstions.Length - 1, ticksPerFrame);
            _animationPlayState = AnimationPlayState.None;
        }

        /// <summary>
        /// Starts reverse playback from the end tick. CurrentFrame is set to 0 here, and the next
        /// Update recomputes it from the tick.
        /// </summary>
        public void PlayReverse()
        {
            AnimationToSkeleton();
            _animationPlayState = AnimationPlayState.Active;
            _animationPlayState |= AnimationPlayState.Reverse;
            _tickData.CurrentFrame = 0;
            _tickData.CurrentTick = _tickData.TotalTicks;
        }

        public void PlayReverse(float startTick)
        {
            AnimationToSkeleton();
            _animationPlayState = AnimationPlayState.Active;
            _animationPlayState |= AnimationPlayState.Reverse;
            _tickData.CurrentFrame = 0;
            _tickData.CurrentTick = startTick;
        }

        public void PlayPriority()
        {
            AnimationToSkeleton();
            _animationPlayState = AnimationPlayState.Active;
            _animationPlayState |= AnimationPlayState.Priority;
            _tickData.CurrentFrame = 0;
            _tickData.CurrentTick = 0;
            _skeleton.SetPriority(this);
        }

        /// <summary>
        /// Priority is added after Play has replaced the flags, so it survives the flag reset
        /// inside Play.
        /// </summary>
        public void PlayPriority(float tick, bool tween)
        {
            Play(tick, tween);
            _animationPlayState |= AnimationPlayState.Priority;
            _skeleton.SetPriority(this);
        }

        /// <summary>
        /// Unlike PlayReverse, this also positions CurrentFrame at TotalFrames together with the
        /// end tick.
        /// </summary>
        public void PlayPriorityReverse()
        {
            AnimationToSkeleton();
            _animationPlayState = AnimationPlayState.Active;
            _animationPlayState |= AnimationPlayState.Reverse;
            _animationPlayState |= AnimationPlayState.Priority;
            _tickData.CurrentFrame = _tickData.TotalFrames;
            _tickData.CurrentTick = _tickData.TotalTicks;
            _skeleton.SetPriority(this);
        }

        /// <summary>
        /// Speed is assigned after Play(reset) because a reset forces Speed back to 1. A NaN speed
        /// throws before any state changes.
        /// </summary>
        public void Play(bool reset, float speed)
        {
            if (float.IsNaN(speed))
                throw new Exception("Not a number error");
            Play(reset);
            Speed = speed;
        }

        /// <summary>
        /// Plays from the start.
        /// </summary>
        public void Play()
        {
            Play(true);
        }

        /// <summary>
        /// Replaces every flag with Active, so Reverse, Priority and PlayTo from an earlier play
        /// are dropped. With reset false, tick, frame and speed are kept, so playback resumes from
        /// where it was.
        /// </summary>
        public void Play(bool reset)
        {
            AnimationToSkeleton();
            _animationPlayState = AnimationPlayState.Active;
            if (reset)
            {
                Speed = 1;
                _tickData.CurrentFrame = 0;
                _tickData.CurrentTick = 0;
                _realFrame = 0;
            }
        }

        /// <summary>
        /// As with Play(reset, speed), the speed is set last because Play(tick, tween) resets it to
        /// 1.
        /// </summary>
        public void Play(float tick, float speed, bool tween)
        {
            if (float.IsNaN(speed) || float.IsNaN(tick))
                throw new Exception("Not a number error");
            Play(tick, tween);
            Speed = speed;
        }

        /// <summary>
        /// Without tween, the tick is set directly, the matching frame is chosen, and the Restep
        /// flag makes the next Step apply that pose once and then go idle. With tween, the
        /// animation plays from the current tick toward the target and stops there.
        /// </summary>
        public void Play(float tick, bool tween)
        {
            Speed = 1;
            AnimationToSkeleton();
            if (!tween)
            {
                if (_tickData.CurrentTick == tick)
                {
                    _animationPlayState = AnimationPlayState.Active;
                    _animationPlayState |= AnimationPlayState.Restep;
                }
                else
                {
                    _tickData.CurrentTick = tick;
                    ReStepTo();
                    _animationPlayState = AnimationPlayState.Active;
                    _animationPlayState |= AnimationPlayState.Restep;
                }
            }
            else
            {
                // The current tick and frame are clamped into range first, so the tween direction
                // and the PlayTo stop are decided from a valid starting point.
                if (_tickData.CurrentTick > TotalTicks)
                {
                    _tickData.CurrentTick = TotalTicks;
                }

                if (_tickData.CurrentFrame < 0)
                {
                    _tickData.CurrentFrame = 0;
                }

                if (_tickData.CurrentTick == tick)
                {
                    _animationPlayState = AnimationPlayState.Active;
                    _animationPlayState |= AnimationPlayState.Restep;
                }
                else
                {
                    _animationPlayState = AnimationPlayState.Active;
                    _animationPlayState |= AnimationPlayState.PlayTo;
                    _playToTick = tick;
                    // If the target is behind the current tick, the tween runs backward; Update
                    // then stops when the tick falls to or below the target.
                    if (_tickData.CurrentTick > tick)
                    {
                        _animationPlayState |= AnimationPlayState.Reverse;
                    }
                }
            }
        }

        /// <summary>
        /// Only the tick changes here; the frame is recomputed from it on the next Update.
        /// </summary>
        public void SetTick(float tick)
        {
            if (float.IsNaN(tick))
                throw new Exception("Not a number error");
            _tickData.CurrentTick = tick;
        }

        public void Stop()
        {
            _animationPlayState = AnimationPlayState.None;
        }

        /// <summary>
        /// Every play path calls this, so restarting an animation also clears its idle countdown.
        /// </summary>
        void AnimationToSkeleton()
        {
            _inactiveRemoveWait = 0;
            if (_AddToSkeleton)
            {
                _AddToSkeleton = false;
                _skeleton.AddActiveAnimation(this);
            }
        }

        /// <summary>
        /// Applies the pose at the current tick once, without blending. Each transition is given
        /// the tick offset from the start of the current frame. Afterwards the animation is
        /// inactive.
        /// </summary>
        void RestepCurrentFrame()
        {
            if (_boneTranstions[_tickData.CurrentFrame].Count > 0)
            {
                for (int i = 0; i < _boneTranstions[_tickData.CurrentFrame].Count; i++)
                {
                    BoneTransition bt = _boneTranstions[_tickData.CurrentFrame][i];
                    // Local time within the frame: tick 9 in frame 2 at 4 ticks per frame gives 9
                    // - 8 = 1.
                    float start = _tickData.CurrentFrame * _tickData.TicksPerFrame;
                    float l = _tickData.CurrentTick - start;
                    bt.Step(l, false);
                }
            }
            _animationPlayState = AnimationPlayState.None;
        }

        /// <summary>
        /// Maps the tick to a frame with the same half-tick rounding as forward Update. A tick
        /// exactly at the end uses the last list. The frame actually used is that list's
        /// PreviousBoneList.
        /// </summary>
        void ReStepTo()
        {
            if (_tickData.CurrentTick == _tickData.TotalTicks)
                _realFrame = _boneTranstions.Length - 1;
            else _realFrame = (int)((_tickData.CurrentTick + .5f) / _tickData.TicksPerFrame);
            if (_realFrame >= 0 && _realFrame < _boneTranstions.Length)
            {
                _tickData.CurrentFrame = _boneTranstions[_realFrame].PreviousBoneList;
            }
        }

        /// <summary>
        /// Clears the play state and rewinds the tick. The frame is left as it is, and
        /// re-registration with the skeleton is re-armed.
        /// </summary>
        public void Reset()
        {
            _inactiveRemoveWait = 0;
            _AddToSkeleton = true;
            _animationPlayState = AnimationPlayState.None;
            _tickData.CurrentTick = 0;
        }

        /// <summary>
        /// Returns true only on the call where an inactive animation has waited more than 3 units
        /// of accumulated elapsed time and has just been reset; every other call returns false.
        /// </summary>
        public bool Step(float elapsed, bool visible)
        {
            if ((_animationPlayState & AnimationPlayState.Active) == AnimationPlayState.Active)
            {
                _inactiveRemoveWait = 0;
                if ((_animationPlayState & AnimationPlayState.Restep) == AnimationPlayState.Restep)
                {
                    RestepCurrentFrame();
                    _animationPlayState = AnimationPlayState.None;
                }
                else
                {
                    Update(elapsed, visible);
                }

                return false;
            }
            else
            {
                if (_inactiveRemoveWait > 3f)
                {
                    Reset();
                    return true;
                }
                // The wait grows only while inactive; any Active step zeroes it.
                _inactiveRemoveWait += elapsed;
                return false;
            }
        }

        void Update(float elapsed, bool visible)
        {
            _realFrame = 0;
            if ((_animationPlayState & AnimationPlayState.Reverse) == AnimationPlayState.Reverse)
            {
                // Reverse rounding shifts half a tick down, so a tick on a boundary belongs to the
                // earlier frame: tick 12 at 4 ticks per frame gives (11.5 / 4) = 2.875, which
                // truncates to frame 2.
                _realFrame = (int)((_tickData.CurrentTick - .5f) / _tickData.TicksPerFrame);
                if (_realFrame >= 0 && _realFrame < _boneTranstions.Length)
                {
                    if (_tickData.CurrentFrame != _boneTranstions[_realFrame].PreviousBoneList)
                    {
                        _tickData.CurrentFrame = _boneTranstions[_realFrame].PreviousBoneList;
                        if (FrameChanged != null)
                            FrameChanged(CurrentFrame);
                    }
                }
            }
            else
            {
                // Forward rounding shifts half a tick up: tick 11.6 at 4 ticks per frame gives
                // 12.1 / 4 = 3.025, so frame 3 rather than 2.
                _realFrame = (int)((_tickData.CurrentTick + .5f) / _tickData.TicksPerFrame);
                if (_realFrame != _tickData.CurrentFrame)
                {
                    if (_realFrame >= 0 && _realFrame < _boneTranstions.Length)
                    {
                        // A frame with no transitions is skipped, so the previous frame keeps
                        // being stepped and its local time runs past its own length.
                        if (_boneTranstions[_realFrame].Count > 0)
                        {
                            _tickData.CurrentFrame = _realFrame;
                            if (FrameChanged != null)
                                FrameChanged(CurrentFrame);
                        }
                    }
                }
            }

            if (_tickData.CurrentFrame >= 0 && _tickData.CurrentFrame <= _boneTranstions.Length)
            {
                // When not visible, the frame is still tracked and the tick still advances, but no
                // bone is posed.
                if (visible)
                {
                    // Priority playback goes through PriorityStep instead of Step, with the same
                    // local time and Blend flag.
                    if ((_animationPlayState & AnimationPlayState.Priority) == AnimationPlayState.Priority)
                    {
                        for (int i = 0; i < _boneTranstions[_tickData.CurrentFrame].Count; i++)
                        {
                            BoneTransition bt = _boneTranstions[_tickData.CurrentFrame][i];
                            bt.PriorityStep(
                                _tickData.CurrentTick -
                                _tickData.CurrentFrame * _tickData.TicksPerFrame, Blend);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < _boneTranstions[_tickData.CurrentFrame].Count; i++)
                        {
                            BoneTransition bt = _boneTranstions[_tickData.CurrentFrame][i];
                            float start = _tickData.CurrentFrame * _tickData.TicksPerFrame;
                            float l = _tickData.CurrentTick - start;
                            bt.Step(l, Blend);
                        }
                    }
                }
            }

            // The end checks run after posing, so the frame at the target or end tick is applied
            // before playback stops or wraps.
            if ((_animationPlayState & AnimationPlayState.Reverse) == AnimationPlayState.Reverse)
            {
                if ((_animationPlayState & AnimationPlayState.PlayTo) == AnimationPlayState.PlayTo
                    && _tickData.CurrentTick <= _playToTick)
                {
                    _tickData.CurrentTick = _playToTick;
                    _animationPlayState = AnimationPlayState.None;
                    return;
                }

                // At the start of a reverse run, a one-shot stops at tick 0, and any other play
                // type wraps to the end tick and the last frame.
                if (_tickData.CurrentTick <= 0)
                {
                    if (_animationPlayType == AnimationPlayType.OneShot)
                    {
                        _animationPlayState = AnimationPlayState.None;
                        _tickData.CurrentTick = 0;
                    }
                    else
                    {
                        _tickData.CurrentTick = _tickData.TotalTicks;
                        _tickData.CurrentFrame = _tickData.TotalFrames;
                    }

                    return;
                }
            }
            else
            {
                if ((_animationPlayState & AnimationPlayState.PlayTo) == AnimationPlayState.PlayTo
                    && _tickData.CurrentTick >= _playToTick)
                {
                    _tickData.CurrentTick = _playToTick;
                    _animationPlayState = AnimationPlayState.None;
                    return;
                }

                // At the end of a forward run, a one-shot stops and rewinds to 0, and any other
                // play type loops back to 0 while staying active.
                if (_tickData.CurrentTick >= _tickData.TotalTicks)
                {
                    if (_animationPlayType == AnimationPlayType.OneShot)
                    {
                        _animationPlayState = AnimationPlayState.None;
                        _tickData.CurrentTick = 0;
                    }
                    else
                    {
                        _tickData.CurrentTick = 0;
                    }

                    return;
                }
            }

            // The tick moves only when no stop or wrap happened on this call, by Speed per call
            // regardless of elapsed.
            if ((_animationPlayState & AnimationPlayState.Reverse) == AnimationPlayState.Reverse)
                _tickData.CurrentTick -= Speed;
            else
                _tickData.CurrentTick += Speed;
        }
    }
}

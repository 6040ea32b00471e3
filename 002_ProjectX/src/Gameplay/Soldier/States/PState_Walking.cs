/*
 * Runs a soldier's ground movement. Update checks first for a move into another state, then speeds
 * horizontal velocity up or down toward a walk, run or slide-to-stop target and drives the
 * matching animation. PredicateVelocity runs the same acceleration rules step by step through the
 * collision engine to estimate displacement, and hands off to another state's prediction when the
 * soldier would leave walking. SaveState and LoadState around that run put the walking fields
 * back. Footstep sounds and run particles come from animation frame events hooked in the
 * constructor, chosen by the material of the body the soldier stands on.
 */
using System;
using Discord;
using Discord.Collisions;
using Discord.Particles;
using Discord.SkeletalAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using ProjectX.Audio;

namespace ProjectX.Gameplay.Soldier.States
{
    /// <summary>
    /// Pstate walking.
    /// </summary>
    public class PState_Walking : PState
    {
        #region Predicted members
        /// <summary>
        /// Amount added to or taken from horizontal velocity per step; it depends on soldier type
        /// and on whether the soldier is running, walking or sliding.
        /// </summary>
        float _accelerationFactor;
        /// <summary>
        /// Time gathered between slide-stop particle bursts; a burst fires once it passes .2.
        /// </summary>
        float _particleElapsed = 0;
        /// <summary>
        /// Animation chosen in the last Update; kept so a switch can stop the old one. It is not
        /// part of the save snapshot.
        /// </summary>
        Animation _currentAnimation;
        /// <summary>
        /// True until the slide animation has been started for the current slide; reset whenever
        /// run or walk is chosen.
        /// </summary>
        bool _startSlideanimation = true;
        /// <summary>
        /// True while sliding to a stop; while set, the target speed is 0 and the slide test is
        /// skipped.
        /// </summary>
        bool _doSlide = false;
        /// <summary>
        /// Tick the slide animation plays to, scaled by speed at slide start.
        /// </summary>
        float playtoTick;
        float animationSpeed;
        /// <summary>
        /// Handle to the last slide-stop sound; not part of the save snapshot.
        /// </summary>
        ProjectX.Audio.Cue SlideStop;
        #endregion

        #region Predicted Member Storage
        /// <summary>
        /// Snapshot copies for prediction; _currentAnimation and SlideStop have no copies, so
        /// prediction leaves them alone.
        /// </summary>
        float _save_accelerationFactor;
        float _save_particleElapsed = 0;
        bool _save_startSlideanimation = true;
        bool _save_doSlide = false;
        float _save_playtoTick;
        float _save_animationSpeed;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PState_Walking"/> class.
        /// </summary>
        /// <param name="p"> Soldier class data.</param>
        /// <param name="stateMachine">State machine.</param>
        public PState_Walking(SoldierClassData p, SoldierStateMachine stateMachine) : base(p, stateMachine) { State = Soldier_State.Walking;
            // Footstep handlers are hooked once, when the state is built, and fire on every frame
            // change of these animations.
            p.AnimationWalk.FrameChanged += (AnimationWalkFrameChanged);
            p.AnimationRun.FrameChanged += (AnimationRunFrameChanged);
        }
        public override void SaveState()
        {
            // Copies each field that PredicateVelocity can change.
            _save_accelerationFactor = _accelerationFactor;
            _save_doSlide = _doSlide;
            _save_particleElapsed = _particleElapsed;
            _save_startSlideanimation = _startSlideanimation;
            _save_playtoTick = playtoTick;
            _save_animationSpeed = animationSpeed;
        }
        public override void LoadState()
        {
            // Restores the snapshot after prediction.
            _accelerationFactor = _save_accelerationFactor;
            _doSlide = _save_doSlide;
            _particleElapsed = _save_particleElapsed;
            _startSlideanimation = _save_startSlideanimation;
            playtoTick = _save_playtoTick;
            animationSpeed = _save_animationSpeed;
        }
        /// <summary>
        /// Walk cycle footsteps: frame 2 is the left foot and frame 6 the right foot.
        /// </summary>
        private void AnimationWalkFrameChanged(int frame)
        {
            // No footsteps while airborne.
            if (!soldier.IsOnGround)
                return;
            if (frame == 2)
            {
                GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Move_Foley_Left, soldier);
                // Foley always plays on a footstep frame; a footstep sound plays on top only for
                // concrete, dirt, metal or wood.
                if (soldier.StandingBody.Material == Discord.Collisions.Material.Concrete)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Concrete_Left, soldier);
                    
                }
                else if (soldier.StandingBody.Material == Discord.Collisions.Material.Dirt)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Earth_Left, soldier);
                }
                else if (soldier.StandingBody.Material == Discord.Collisions.Material.Metal)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Metal_Left, soldier);
                }
                else if (soldier.StandingBody.Material == Discord.Collisions.Material.Wood)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Wood_Left, soldier);
                }
            }
            else if (frame == 6)
            {
                // Right-foot version of the same material lookup.
                GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Move_Foley_Right, soldier);
                if (soldier.StandingBody.Material == Discord.Collisions.Material.Concrete)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Concrete_Right, soldier);
                }
                else if (soldier.StandingBody.Material == Discord.Collisions.Material.Dirt)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Earth_Right, soldier);
                }
                else if (soldier.StandingBody.Material == Discord.Collisions.Material.Metal)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Metal_Right, soldier);
                }
                else if (soldier.StandingBody.Material == Discord.Collisions.Material.Wood)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Wood_Right, soldier);
                }

            }
        }
        /// <summary>
        /// The run cycle has two strides per loop: frames 2 and 10 are left steps, frames 6 and 14
        /// right steps.
        /// </summary>
        private void AnimationRunFrameChanged(int frame)
        {
            if (!soldier.IsOnGround)
                return;
            if (frame == 2 || frame == 10)
            {
                GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Move_Foley_Left, soldier);
                if (soldier.StandingBody.Material == Discord.Collisions.Material.Concrete)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Concrete_Left, soldier);
                    // Dust particles spawn only on concrete and dirt, and only when the soldier is
                    // visible.
                    if (soldier.Visible)
                        GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Run_Concrete, soldier.GroundPoint);
                }
                else if (soldier.StandingBody.Material == Discord.Collisions.Material.Dirt)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Earth_Left, soldier);
                    if (soldier.Visible)
                        GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Run_Dirt, soldier.GroundPoint);
                }
                else if (soldier.StandingBody.Material == Discord.Collisions.Material.Metal)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Metal_Left, soldier);
                }
                else if (soldier.StandingBody.Material == Discord.Collisions.Material.Wood)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Wood_Left, soldier);
                }

            }
            else if (frame == 6 || frame == 14)
            {
                // Right-foot run steps, with the same particle rule as the left.
                GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Move_Foley_Right, soldier);
                if (soldier.StandingBody.Material == Discord.Collisions.Material.Concrete)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Concrete_Right, soldier);
                    if (soldier.Visible)
                        GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Run_Concrete, soldier.GroundPoint);
                }
                else if (soldier.StandingBody.Material == Discord.Collisions.Material.Dirt)
                {
                    if (soldier.Visible)
                        GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Run_Dirt, soldier.GroundPoint);
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Earth_Right, soldier);
                }
                else if (soldier.StandingBody.Material == Discord.Collisions.Material.Metal)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Metal_Right, soldier);
                }
                else if (soldier.StandingBody.Material == Discord.Collisions.Material.Wood)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Wood_Right, soldier);
                }
            }
        }
        /// <summary>
        /// Predicateds the velocity.
        /// </summary>
        /// <returns>The velocity.</returns>
        /// <param name="elapsedTime">Elapsed time.</param>
        /// <param name="first">If set to <c>true</c> first.</param>
        public override Vector2 PredicateVelocity(ref float length, float elapsedTime, bool first)
        {
            // Snapshot before the loop changes the walking fields.
            SaveState();

            // Overwritten on the first pass; after the loop this variable holds the net
            // displacement instead.
            Vector2 currentVelocity = soldier.LastVelocity;
            float move = 0;
            Vector2 posBefore = soldier.Position;

            // Later calls in a chain start from the last velocity with no slide active, as Enter
            // does for the real state.
            if (!first)
            {
                // This write to the soldier's velocity is not undone by LoadState.
                soldier.Velocity.X = soldier.LastVelocity.X;
                _doSlide = false;
            }

            // Each pass is one elapsedTime step; a hand-off to another state's prediction uses up
            // the rest of length through the shared ref and then breaks.
            while (length > 0)
            {
                currentVelocity = Vector2.Zero;



                // Same transition priority as Update; a ladder ends the prediction without further
                // movement or use of length.
                if (soldier.IsOnLadder)
                {
                    break;
                }
                else if (soldier.Input.IsRolling)
                {
                    // The other state simulates the rest of the time span; its result is not used
                    // here, since displacement is read from the soldier's position after the loop.
                    stateMachine.GetState(Soldier_State.Rolling).PredicateVelocity(ref length, elapsedTime, false);

                    break;
                }
                else if (!soldier.IsOnGround)
                {
                    // Leaving the ground hands the rest of the span to falling physics.
                    stateMachine.GetState(Soldier_State.Falling).PredicateVelocity(ref length, elapsedTime, false);
                    break;
                }
                else if (soldier.Input.IsCrouching)
                {
                    stateMachine.GetState(Soldier_State.Crouching).PredicateVelocity(ref length, elapsedTime, false);
                    break;
                }
                else if (soldier.CanJump)
                {
                    stateMachine.GetState(Soldier_State.Jumping).PredicateVelocity(ref length, elapsedTime, false);
                    break;
                }
                else
                {
                    // From here on the body follows Update's movement rules without the animation
                    // and sound work.
                    bool backSpeedChange = false;
                    float maxMoveSpeed = 0;
                    float moveSpeed = 0;

                    // Backpedalling means the stick points against the facing, for example facing
                    // right with stick X below 0.
                    if ((soldier.FacingDirection == Facing.Right && soldier.Input.LeftStick.X < 0) ||
                    (soldier.FacingDirection == Facing.Left && soldier.Input.LeftStick.X > 0))
                        backSpeedChange = true;
                    else backSpeedChange = false;

                    // Once a slide has begun, the target speed drops to 0 and the slide test below
                    // is skipped.
                    if (_doSlide)
                    {
                        maxMoveSpeed = 0;
                    }
                    if (!_doSlide)
                    {
                        // A slide starts when speed is above walk speed and the stick is not held
                        // toward the direction of travel, e.g. moving right faster than walking
                        // with the stick centred or pushed left.
                        if (Math.Abs(soldier.LastVelocity.X) > soldier.Attributes.Speed_Walk &&
                        ((soldier.Input.LeftStick.X <= 0 && soldier.LastVelocity.X > 0) ||
                        (soldier.Input.LeftStick.X >= 0 && soldier.LastVelocity.X < 0)))
                        {
                            _doSlide = true;
                            // For the first slide step the target scale is 1, so with the stick at
                            // or against the motion the target is zero or opposite to the motion.
                            maxMoveSpeed = 1;
                            // Turns the velocity into a positive speed for the slide progress
                            // below.
                            float velocityX = soldier.LastVelocity.X;
                            if (velocityX < 1)
                                velocityX *= -1;
                            // Slide progress is 40 percent of speed as a share of run speed; at
                            // full run speed it is .4.
                            float slideProgress = velocityX / soldier.Attributes.Speed_Run * .4f;

                            float baseAccell = 0f;
                            // Base slowdown per type; any other type keeps 0.
                            switch (soldier.Type)
                            {
                                case SoldierType.Striker:
                                    baseAccell = .68f;
                                    break;
                                case SoldierType.Grunt:
                                    baseAccell = .66f;
                                    break;
                                case SoldierType.Destroyer:
                                    baseAccell = .6f;
                                    break;
                            }
                            // Faster slides slow down more gently: a Striker at full run speed
                            // slows by .68 - .4 = .28 per step, and at half run speed by .48.
                            _accelerationFactor = baseAccell - slideProgress;

                        }
                        else if (Math.Abs(soldier.Input.LeftStick.X) == 1 && !backSpeedChange)
                        {

                            // Full stick without backpedalling means running, with per-type
                            // acceleration.
                            switch (soldier.Type)
                            {
                                case SoldierType.Striker:
                                    _accelerationFactor = .25f;
                                    break;
                                case SoldierType.Grunt:
                                    _accelerationFactor = .22f;
                                    break;
                                case SoldierType.Destroyer:
                                    _accelerationFactor = .13f;
                                    break;
                            }
                            _doSlide = false;
                            // Run target speed, capped to half walk speed while the fire penalty
                            // is active.
                            maxMoveSpeed = soldier.Attributes.Speed_Run;

                            if (soldier.FireMovePenalty > 0)
                                maxMoveSpeed = (soldier.Attributes.Speed_Walk / 2);

                        }
                        else
                        {
                            // Partial stick or backpedalling means walking, with a slightly higher
                            // per-type acceleration than running.
                            switch (soldier.Type)
                            {
                                case SoldierType.Striker:
                                    _accelerationFactor = .3f;
                                    break;
                                case SoldierType.Grunt:
                                    _accelerationFactor = .25f;
                                    break;
                                case SoldierType.Destroyer:
                                    _accelerationFactor = .2f;
                                    break;
                            }
                            _doSlide = false;
                            // Walk target speed, with the same fire penalty cap.
                            maxMoveSpeed = soldier.Attributes.Speed_Walk;

                            if (soldier.FireMovePenalty > 0)
                                maxMoveSpeed = (soldier.Attributes.Speed_Walk / 2);

                        }
                    }
                    // The target scales with how far the stick is pushed and takes its sign, so a
                    // stick at -0.5 walking gives half walk speed to the left.
                    moveSpeed = maxMoveSpeed * soldier.Input.LeftStick.X;

                    // Speed builds on the last velocity, not the current one.
                    currentVelocity.X = soldier.LastVelocity.X;

                    // Standing still with no input ends the loop without using length; this
                    // matches Update returning Standing.
                    if (moveSpeed == 0 && currentVelocity.X == 0)
                    {
                        break;
                    }
                    // Step toward the target and clamp so it never overshoots: from 2.9 with a
                    // target of 3 and an acceleration of .25, it lands on 3 instead of 3.15.
                    if (moveSpeed > currentVelocity.X)
                    {
                        currentVelocity.X += _accelerationFactor;
                        if (currentVelocity.X >= moveSpeed)
                            currentVelocity.X = moveSpeed;
                    }
                    else if (moveSpeed < currentVelocity.X)
                    {
                        // The mirror case, slowing down or turning toward a lower target, with the
                        // same clamp.
                        currentVelocity.X -= _accelerationFactor;
                        if (currentVelocity.X <= moveSpeed)
                            currentVelocity.X = moveSpeed;
                    }  


                    // One step of time is used up, then the soldier is moved and collisions are
                    // resolved as in the rolling prediction.
                    length -= elapsedTime;
                    soldier.LastVelocity = currentVelocity;
                    soldier.Velocity = currentVelocity;
                    soldier.Position += soldier.LastVelocity;
                    soldier.UpdateCollisions();
                    soldier.Body.PositionMove(soldier.Position);
                    soldier.Body.SyncPolygons();
                    soldier.UpdateIsOnGround();

                    // Advances the shared collision engine so the next step's ground and collision
                    // checks see the moved body.
                    GlobalShare.CollisionEngine.Update();

                }
            }


            // Walking fields go back to their saved values; soldier position and velocity are not
            // part of the snapshot.
            LoadState();
            // Net move over the whole span, including any moves made by a delegated state's
            // prediction.
            currentVelocity = soldier.Position - posBefore;
            return currentVelocity;
        }
        /// <summary>
        /// Plays a material sound and dust burst at most once per .2 of gathered time; calls in
        /// between only add elapsed time.
        /// </summary>
        private void SlideStopParticles(float elapsed)
        {
            // The timer resets to 0 when it fires, so gathering starts over.
            if (_particleElapsed > .2f)
            {
                _particleElapsed = 0;
                // Only concrete and dirt give a burst; other materials leave the timer reset with
                // nothing played.
                if (soldier.StandingBody.Material == Discord.Collisions.Material.Concrete)
                {
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Concrete_Right, soldier);
                    if(soldier.Visible)
                    GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Run_Concrete, soldier.GroundPoint);
                }
                else if (soldier.StandingBody.Material == Discord.Collisions.Material.Dirt)
                {
                    if(soldier.Visible)
                    GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Run_Dirt, soldier.GroundPoint);
                    GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Footstep_Earth_Left, soldier);
                }
            }
            else
            {
                // Update calls this only when a slide animation starts, so the timer grows across
                // slide starts rather than per frame.
                _particleElapsed += elapsed;
            }
        }
        /// <summary>
        /// Enter this state.
        /// </summary>
        public override void Enter()
        {
            // Carries horizontal speed over from the previous state so walking resumes from that
            // speed.
            soldier.Velocity.X = soldier.LastVelocity.X;
            _doSlide = false;

        }
        /// <summary>
        /// Update the specified elapsedTime.
        /// </summary>
        /// <param name="elapsedTime">Elapsed time.</param>
        public override Soldier_State Update(float elapsedTime)
        {
            // A fall recovery animation stopped partway through is played back in reverse from its
            // current tick.
            if (!soldierClass.AnimationFall_Recover.Active && soldierClass.AnimationFall_Recover.CurrentTick > 0)
                soldierClass.AnimationFall_Recover.PlayReverse(soldierClass.AnimationFall_Recover.CurrentTick);
            // Transition priority: ladder, roll, airborne, crouch, jump; only if none apply does
            // walking movement run.
            if (soldier.IsOnLadder)
                return Soldier_State.Climbing;
            else if (soldier.Input.IsRolling)
                return Soldier_State.Rolling;
            else if (!soldier.IsOnGround)
                return Soldier_State.Falling;
            else if (soldier.Input.IsCrouching)
                return Soldier_State.Crouching;
            else if (soldier.CanJump)
                return Soldier_State.Jumping;
            else
            {
                // Keeps the walk move animation running for the whole time the soldier is walking.
                if (!soldierClass.AnimationWalk_Move.Active)
                    soldierClass.AnimationWalk_Move.Play(false);
                bool backSpeedChange = false;
                float maxMoveSpeed = 0;
                float moveSpeed = 0;
                // The previous animation, so a switch below can stop it.
                Animation currentAnimation = _currentAnimation;

                // Same backpedal test as in prediction; it also sets the animation direction
                // further down.
                if ((soldier.FacingDirection == Facing.Right && soldier.Input.LeftStick.X < 0) ||
                    (soldier.FacingDirection == Facing.Left && soldier.Input.LeftStick.X > 0))
                    backSpeedChange = true;
                else backSpeedChange = false;

                // While sliding, keep a zero target and the slide-stop animation.
                if (_doSlide)
                {
                    maxMoveSpeed = 0;
                    _currentAnimation = soldierClass.AnimationSlideStop;
                }
                if (!_doSlide)
                {
                    // Slide start test; as in prediction, it also restarts the slide animation
                    // from tick 0.
                    if (Math.Abs(soldier.LastVelocity.X) > soldier.Attributes.Speed_Walk &&
                        ((soldier.Input.LeftStick.X <= 0 && soldier.LastVelocity.X > 0) ||
                        (soldier.Input.LeftStick.X >= 0 && soldier.LastVelocity.X < 0)))
                    {
                        _doSlide = true;
                        maxMoveSpeed = 1;
                        // Stopped and rewound so the play call further down starts cleanly from
                        // the first tick.
                        _currentAnimation = soldierClass.AnimationSlideStop;
                        _currentAnimation.Stop();
                        _currentAnimation.SetTick(0);
                        // Turns the velocity into a positive speed for the progress share.
                        float velocityX = soldier.LastVelocity.X;
                        if (velocityX < 1)
                            velocityX *= -1;
                        // At full run speed the progress is .4, which is taken from the per-type
                        // base slowdown.
                        float slideProgress = velocityX / soldier.Attributes.Speed_Run * .4f;

                        float baseAccell = 0f;
                        switch (soldier.Type)
                        {
                            case SoldierType.Striker:
                                baseAccell = .68f;
                                break;
                            case SoldierType.Grunt:
                                baseAccell = .66f;
                                break;
                            case SoldierType.Destroyer:
                                baseAccell = .6f;
                                break;
                        }
                        // Slowdown per step for the rest of the slide.
                        _accelerationFactor = baseAccell - slideProgress;

                    }
                    else if (Math.Abs(soldier.Input.LeftStick.X) == 1 && !backSpeedChange)
                    {

                        switch (soldier.Type)
                        {
                            case SoldierType.Striker:
                                _accelerationFactor = .25f;
                                break;
                            case SoldierType.Grunt:
                                _accelerationFactor = .22f;
                                break;
                            case SoldierType.Destroyer:
                                _accelerationFactor = .13f;
                                break;
                        }
                        _doSlide = false;
                        // Running uses the run animation; its frame events give footsteps and
                        // dust.
                        _currentAnimation = soldierClass.AnimationRun;
                        maxMoveSpeed = soldier.Attributes.Speed_Run;

                        if (soldier.FireMovePenalty > 0)
                            maxMoveSpeed = (soldier.Attributes.Speed_Walk / 2);
                        // Rearms the slide start so the next slide plays its animation and sound
                        // again.
                        _startSlideanimation = true;

                    }
                    else
                    {
                        switch (soldier.Type)
                        {
                            case SoldierType.Striker:
                                _accelerationFactor = .3f;
                                break;
                            case SoldierType.Grunt:
                                _accelerationFactor = .25f;
                                break;
                            case SoldierType.Destroyer:
                                _accelerationFactor = .2f;
                                break;
                        }
                        _doSlide = false;
                        // Walking uses the walk animation, whose frame events give footsteps on
                        // frames 2 and 6.
                        _currentAnimation = soldierClass.AnimationWalk;
                        maxMoveSpeed = soldier.Attributes.Speed_Walk;

                        if (soldier.FireMovePenalty > 0)
                            maxMoveSpeed = (soldier.Attributes.Speed_Walk / 2);
                        _startSlideanimation = true;

                        // Checks the last slide-stop sound, if one was played, before calling
                        // FadeOut on it.
                        if (SlideStop != null)
                            if(SlideStop.State == SoundState.Stopped)
                            SlideStop.FadeOut(.05f);
                    }
                }
                // Target speed signed by the stick, as in prediction.
                moveSpeed = maxMoveSpeed * soldier.Input.LeftStick.X;

                // Starts from the last velocity so acceleration builds across ticks.
                soldier.Velocity.X = soldier.LastVelocity.X;

                // No input and no speed returns Standing.
                if (moveSpeed == 0 && soldier.Velocity.X == 0)
                    return Soldier_State.Standing;

                // Accelerate toward the target with clamping, the same rule as the prediction
                // loop.
                if (moveSpeed > soldier.Velocity.X)
                {
                    soldier.Velocity.X += _accelerationFactor;
                    if (soldier.Velocity.X >= moveSpeed)
                        soldier.Velocity.X = moveSpeed;
                }
                else if (moveSpeed < soldier.Velocity.X)
                {
                    soldier.Velocity.X -= _accelerationFactor;
                    if (soldier.Velocity.X <= moveSpeed)
                        soldier.Velocity.X = moveSpeed;
                }

                // When the chosen animation changed this tick, the old one is stopped so two
                // movement animations do not run at once.
                if (_currentAnimation != currentAnimation && currentAnimation != null)
                {
                    currentAnimation.Stop();
                }

                // Speed as a positive value, used to scale the slide playback and animation speed.
                float velocity = soldier.Velocity.X;
                if (velocity < 0)
                    velocity *= -1;
                // The movement animation is left alone while the jump animation is active.
                if (!soldierClass.AnimationJump.Active)
                {
                    if (_doSlide)
                    {
                        // First tick of a slide: emit effects, play to a speed-scaled tick and
                        // choose a sound.
                        if (_startSlideanimation)
                        {
                            SlideStopParticles(elapsedTime);
                            // The slide plays to a tick in proportion to speed: at speed 4 it
                            // plays to half of TotalTicks, and at 8 or above to the full length or
                            // beyond.
                            playtoTick = velocity / 8 * _currentAnimation.TotalTicks;
                            // The second argument is true only here, on the first play of a slide;
                            // a replay below passes false.
                            _currentAnimation.Play(playtoTick, true);
                            _startSlideanimation = false;

                            float extraSlideSpeed = Utility.RandomBetween(.1f, .2f);

                            // Plays the short slide sound above TotalTicks / 1.4, which is about
                            // speed 5.7 with the formula above, and the long sound otherwise.
                            if (playtoTick > _currentAnimation.TotalTicks / 1.4f)
                                SlideStop = GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_SlideStop_Short, soldier);
                            else SlideStop = GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_SlideStop_Long, soldier);
                        }
                        else
                        {
                            // After the first tick, the slide animation is restarted to the same
                            // tick each time it stops.
                            if (!_currentAnimation.Active)
                                _currentAnimation.Play(playtoTick, false);
                        }
                    }
                    else
                    {
                        // Run or walk animations are restarted whenever they stop.
                        if (!_currentAnimation.Active)
                            _currentAnimation.Play(false);
                    }
                    // Backpedalling plays the animation in reverse.
                    _currentAnimation.Reverse = backSpeedChange;
                    // Animation speed is the share of run speed: 1.0 at full run, 0.5 at half.
                    animationSpeed = velocity / soldier.Attributes.Speed_Run;
                    _currentAnimation.Speed = animationSpeed;
                }

                // Stays walking while moving or while input is held.
                return State;
            }
        }
        /// <summary>
        /// Exit the specified state.
        /// </summary>
        /// <param name="newstate">State.</param>
        public override void Exit(PState newstate)
        {
            // Stops fall recovery if it is still running, then resets the root bone so the next
            // state starts with no leftover offset.
            if (soldierClass.AnimationFall_Recover.Active)
                soldierClass.AnimationFall_Recover.Stop();
            soldierClass.Skeleton.RootBone.ModifiedPosition = Vector2.Zero;
            soldierClass.Skeleton.RootBone.PositionOffset = Vector2.Zero;
            // Stops the walking animations; a stopped _currentAnimation is replaced the next time
            // Update picks one.
            soldierClass.AnimationWalk_Move.Stop();
            if(_currentAnimation!=null)
            _currentAnimation.Stop();
        }
    }
}

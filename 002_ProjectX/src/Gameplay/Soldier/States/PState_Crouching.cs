/*
 * Runs the crouch: entering reshapes the soldier's first collision polygon, switches the weapon to
 * crouch aim and zooms a local soldier's camera in, and Exit reverses each of these, so the two
 * must stay paired. Update eases horizontal speed toward a crouch-walk target, drives the crouch
 * and crouch-walk animations, and leaves for Falling, Standing or Walking, or drops through a
 * one-way platform. PredicateVelocity replays the same movement rules step by step, handing off to
 * the Falling or Walking prediction where Update would switch.
 */
using Discord;
using Discord.Particles;
using Microsoft.Xna.Framework;

namespace ProjectX.Gameplay.Soldier.States
{
    public class PState_Crouching : PState
    {
        /// <summary>
        /// Speed change per update toward the target crouch-walk speed; e.g. from 0 toward 0.5 the
        /// X velocity goes 0.2, 0.4, then clamps at 0.5.
        /// </summary>
        private const float accelerationFactor = 0.2f;
        private const int collisionMod = 10;

        public PState_Crouching(SoldierClassData p, SoldierStateMachine stateMachine)
            : base(p, stateMachine)
        {
            State = Soldier_State.Crouching;
        }

        public override void SaveState()
        {
        }

        public override void LoadState()
        {
        }

        public override void Enter()
        {
            // Carries the previous horizontal speed in, so the crouch eases it toward the
            // crouch-walk speed rather than stopping it at once.
            soldier.Velocity.X = soldier.LastVelocity.X;


            // Vertex 0 shifts 10 left and +30 in Y, vertices 1 and 2 shift 10 right, and vertices
            // 4 and 5 shift 10 left; vertex 3 is untouched. Exit applies the exact opposite
            // offsets, so leaving without Exit would leave the polygon changed.
            soldier.Body.Polygons[0].Vertices[0] = new Vector2(soldier.Body.Polygons[0].Vertices[0].X - 10, soldier.Body.Polygons[0].Vertices[0].Y + 30);
            soldier.Body.Polygons[0].Vertices[1] = new Vector2(soldier.Body.Polygons[0].Vertices[1].X + 10, soldier.Body.Polygons[0].Vertices[1].Y);
            soldier.Body.Polygons[0].Vertices[2] = new Vector2(soldier.Body.Polygons[0].Vertices[2].X + 10, soldier.Body.Polygons[0].Vertices[2].Y);
            soldier.Body.Polygons[0].Vertices[4] = new Vector2(soldier.Body.Polygons[0].Vertices[4].X - 10, soldier.Body.Polygons[0].Vertices[4].Y);
            soldier.Body.Polygons[0].Vertices[5] = new Vector2(soldier.Body.Polygons[0].Vertices[5].X - 10, soldier.Body.Polygons[0].Vertices[5].Y);

            stateMachine.weaponManager.SelectedWeapon.SetCrouchAim();
            // Runs one update at once so velocity and animations are set this frame; the state it
            // returns is ignored.
            Update(0.0f);
            // Exit adds the same 0.15 back.
            if (soldier.IsLocal) GlobalShare.Camera.TargetZoom -= 0.15f;
            GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Crouch, soldier);

        }

        public override Vector2 PredicateVelocity(ref float length, float elapsedTime, bool first)
        {
            SaveState();
            Vector2 cur = Vector2.Zero;
            var change = 0.0f;
            Vector2 start = soldier.Position;
            // Each step consumes elapsedTime from length and moves the soldier by the whole
            // velocity, not scaled by time.
            while (length > 0)
            {
                cur = Vector2.Zero;
                if (!soldier.IsOnGround)
                {
                    // Airborne: hand the rest of length to the Falling prediction, which
                    // re-initializes itself because first is false.
                    stateMachine.GetState(Soldier_State.Falling).PredicateVelocity(ref length, elapsedTime, false);
                    break;
                }

                if (!soldier.Input.IsCrouching)
                {
                    // Crouch released with no stick input means Standing, which is not simulated,
                    // so prediction ends here.
                    if (soldier.Input.LeftStick.X == 0)
                    {
                        break;
                    }
                    stateMachine.GetState(Soldier_State.Walking).PredicateVelocity(ref length, elapsedTime, false);
                    break;
                }

                // Update drops through a one-way platform here; prediction simply stops.
                if (soldier.CanJump)
                    if (soldier.StandingBody.OneWay)
                        break;


                float walkVel = 0.0f;
                walkVel = Settings.Soldier_CrouchWalkSpeed*soldier.Input.LeftStick.X;
                cur.X = soldier.LastVelocity.X;
                if (walkVel > cur.X)
                {
                    cur.X += accelerationFactor;
                    if (cur.X >= walkVel) cur.X = walkVel;
                }
                else if (walkVel < cur.X)
                {
                    cur.X -= accelerationFactor;
                    if (cur.X <= walkVel) cur.X = walkVel;
                }
                length = length - elapsedTime;
                soldier.LastVelocity = cur;
                soldier.Velocity = cur;

                soldier.Position += soldier.LastVelocity;
                // Collisions are resolved, the body synced and ground checked before the collision
                // engine runs, so the next iteration sees the new ground state.
                soldier.UpdateCollisions();

                soldier.Body.PositionMove(soldier.Position);
                soldier.Body.SyncPolygons();

                soldier.UpdateIsOnGround();

                GlobalShare.CollisionEngine.Update();
                
                

            }
            // Crouching keeps no fields of its own, so this restore does nothing; the returned
            // vector is the total displacement since start.
            LoadState();
            cur = soldier.Position - start;
            return cur;
        }

        public override Soldier_State Update(float elapsedTime)
        {
            if (!soldier.IsOnGround) return Soldier_State.Falling;
            else
                if (!soldier.Input.IsCrouching)
                {
                    if (soldier.Input.LeftStick.X == 0)
                    {
                        return Soldier_State.Standing;
                    }
                    return Soldier_State.Walking;
                }
            else
            {
                // Crouching on a one-way platform that allows jumping drops through it: the
                // soldier is marked airborne and told to ignore that body, and Falling is told to
                // play its fall animation.
                if (soldier.CanJump)
                    if (soldier.StandingBody.OneWay)
                    {
                        var fs = (stateMachine.GetState(Soldier_State.Falling) as PState_Falling);
                        fs.PlayFallAnimation = true;
                        soldier.IsOnGround = false;
                        soldier.IgnoreBody = soldier.StandingBody;
                        GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Move_Foley_Left, soldier);
                        return Soldier_State.Falling;
                    }


                float walkVel = 0.0f;
                walkVel = Settings.Soldier_CrouchWalkSpeed*soldier.Input.LeftStick.X;
                soldier.Velocity.X = soldier.LastVelocity.X;
                if (walkVel > soldier.Velocity.X)
                {
                    soldier.Velocity.X += accelerationFactor;
                    if (soldier.Velocity.X >= walkVel) soldier.Velocity.X = walkVel;
                }
                else if (walkVel < soldier.Velocity.X)
                {
                    soldier.Velocity.X -= accelerationFactor;
                    if (soldier.Velocity.X <= walkVel) soldier.Velocity.X = walkVel;
                }


                // Fully stopped: a crouch-walk cycle still partway through keeps playing and is
                // stopped only once its tick is back at 0, while the crouch animation is played
                // from its TotalTicks position.
                if (soldier.Velocity.X == 0 && walkVel == 0)
                {
                    if (soldierClass.AnimationCrouch_Walk.Active)
                    {
                        if (!(soldierClass.AnimationCrouch_Walk.CurrentTick == 0))
                        {
                            soldierClass.AnimationCrouch_Walk.Play(1, true);
                        }
                        else
                        {
                            soldierClass.AnimationCrouch_Walk.Stop();
                        }
                    }
                    soldierClass.AnimationCrouch.Play(soldierClass.AnimationCrouch.TotalTicks, 1.5f, true);
                }
                else
                {
                    // Moving: hold the crouch pose and run the crouch-walk cycle.
                    soldierClass.AnimationCrouch.Play(soldierClass.AnimationCrouch.TotalTicks, false);
                    soldierClass.AnimationCrouch_Walk.Play(false, 1);
                }

                // The crouch-walk plays in reverse when the stick points opposite to the aim, so
                // stepping backward while aiming animates backward.
                if (soldierClass.AnimationCrouch_Walk.Active && soldier.AimVector.X > 0 && soldier.Input.LeftStick.X < 0 || soldier.AimVector.X < 0 && soldier.Input.LeftStick.X > 0)
                    soldierClass.AnimationCrouch_Walk.Reverse = true; else
                        soldierClass.AnimationCrouch_Walk.Reverse = false;
                return State;
            }
        }

        public override void Exit(PState newState)
        {
            if (soldier.IsLocal) GlobalShare.Camera.TargetZoom += 0.15f;
            if (soldierClass.AnimationCrouch_Walk.Active)
                soldierClass.AnimationCrouch_Walk.Stop();
            // Standing up plays the crouch animation in reverse; any other next state clears the
            // root bone offsets instead.
            if (newState.State == Soldier_State.Standing)
                soldierClass.AnimationCrouch.PlayReverse();
            else
            {
                soldierClass.Skeleton.RootBone.ModifiedPosition = Vector2.Zero;
                soldierClass.Skeleton.RootBone.PositionOffset = Vector2.Zero;
            }

            soldier.Body.Polygons[0].Vertices[0] = new Vector2(soldier.Body.Polygons[0].Vertices[0].X + 10, soldier.Body.Polygons[0].Vertices[0].Y - 30);
            soldier.Body.Polygons[0].Vertices[1] = new Vector2(soldier.Body.Polygons[0].Vertices[1].X - 10, soldier.Body.Polygons[0].Vertices[1].Y);
            soldier.Body.Polygons[0].Vertices[2] = new Vector2(soldier.Body.Polygons[0].Vertices[2].X - 10, soldier.Body.Polygons[0].Vertices[2].Y);
            soldier.Body.Polygons[0].Vertices[4] = new Vector2(soldier.Body.Polygons[0].Vertices[4].X + 10, soldier.Body.Polygons[0].Vertices[4].Y);
            soldier.Body.Polygons[0].Vertices[5] = new Vector2(soldier.Body.Polygons[0].Vertices[5].X + 10, soldier.Body.Polygons[0].Vertices[5].Y);
            stateMachine.weaponManager.SelectedWeapon.SetStandAim();
        }
    }
}

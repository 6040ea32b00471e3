/*
 * Handles a dead soldier: on entry it picks a death animation from the side the last damage came
 * from, then keeps that animation at its end and lets gravity pull an airborne body down, never
 * leaving the state by itself.
 */
using Discord.SkeletalAnimation;
using Microsoft.Xna.Framework;

namespace ProjectX.Gameplay.Soldier.States
{
    public class PStateDead : PState
    {
        private Animation current;

        public PStateDead(SoldierClassData p, SoldierStateMachine stateMachine)
            : base(p, stateMachine)
        {
            State = Soldier_State.Dead;
        }

        public override void SaveState()
        {
        }

        public override void LoadState()
        {
        }

        public override void Enter()
        {
            if (soldierClass.Soldier.LastDamagedBy != null)
            {
                // Damage dealt by the soldier to itself uses the fall animation.
                if (soldierClass.Soldier.LastDamagedBy == soldier)
                {
                    current = soldierClass.AnimationDeath_fall;
                }
                else
                {
                    // A hit from behind picks the forward death and a hit from the front the back
                    // one; e.g. a damager at X 100 and the soldier at X 200 facing Right give
                    // isLeft true and the forward animation.
                    var isLeft = soldierClass.Soldier.LastDamagedBy.Position.X < soldierClass.Soldier.Position.X;
                    if (isLeft && soldierClass.Soldier.FacingDirection == Facing.Right || !isLeft && soldierClass.Soldier.FacingDirection == Facing.Left)
                    {
                        current = soldierClass.AnimationDeath_forward;
                    }
                    else
                    {
                        current = soldierClass.AnimationDeath_back;
                    }
                }
            }
            else current = soldierClass.AnimationDeath_forward;

            current.Play(true);
        }

        public override Soldier_State Update(float elapsedTime)
        {
            // Once the animation stops, it is played again from TotalTicks so the body stays at
            // the end of the death pose.
            if (!current.Active) current.Play(current.TotalTicks, false);
            if (!soldier.IsOnGround)
                soldier.Velocity.Y += Settings.Gravity;

            return State;
        }

        public override void Exit(PState newState)
        {
            // Clears root bone offsets the death animation may have applied.
            soldierClass.Skeleton.RootBone.ModifiedPosition = Vector2.Zero;
            soldierClass.Skeleton.RootBone.PositionOffset = Vector2.Zero;
        }

        public override Vector2 PredicateVelocity(ref float length, float elapsedTime, bool first)
        {
            return Vector2.Zero;
        }
    }
}

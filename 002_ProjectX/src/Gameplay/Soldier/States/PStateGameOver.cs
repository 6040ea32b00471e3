/*
 * Plays the win animation for a winning soldier with attachments hidden, and hands control back to
 * the state that preceded game over once that animation is no longer active.
 */
using Discord.SkeletalAnimation;
using Microsoft.Xna.Framework;

namespace ProjectX.Gameplay.Soldier.States
{
    public class PStateGameOver : PState
    {
        private Animation current;
        bool forward = false;
        public PStateGameOver(SoldierClassData p, SoldierStateMachine stateMachine)
            : base(p, stateMachine)
        {
            State = Soldier_State.GameOver;
        }

        public override void Enter()
        {
            if (soldier.IsWinner)
            {
                soldierClass.AnimationWin.PlayPriority();
                soldierClass.Skeleton.AttachmentsVisible = false;
            }
        }

        public override Soldier_State Update(float elapsedTime)
        {
            if (!soldierClass.AnimationWin.Active)
            {
                // Returns the previous state's tag to go back to it; a soldier that did not win
                // leaves as soon as AnimationWin is inactive.
                return stateMachine.LastState.State;
            }
            else return State;
        }

        public override void Exit(PState newState)
        {
            // Undoes Enter's changes whether or not Enter made them.
            soldierClass.AnimationWin.Stop();
            soldierClass.Skeleton.AttachmentsVisible = true;
        }

        public override void SaveState()
        {
        }

        public override void LoadState()
        {
        }

        public override Vector2 PredicateVelocity(ref float length, float elapsedTime, bool first)
        {
            return Vector2.Zero;
        }
    }
}

/*
 * Owns one instance of each soldier movement state and switches between them. Every state is
 * created once in the constructor and then reused, so a state's fields persist across visits and
 * its Enter must reset whatever it needs. Each frame, Update asks the current state which state it
 * wants next and switches only when that differs. A switch calls Exit on the old state, passing
 * the new one, then Enter on the new one. The machine starts in Falling.
 */
using ProjectX.Weapons;
using ProjectX.Gameplay.Soldier.States;
using System;
using Microsoft.Xna.Framework;
namespace ProjectX.Gameplay.Soldier
{
    public class SoldierStateMachine
    {
        // States
        PState_Falling falling;
        PState_Standing standing;
        PState_Walking walking;
        PState_Jumping jumping;
        PState_Crouching crouching;
        PState_Climbing climbing;
        PStateRolling rolling;
        PStateDead dead;
        PStateGameOver gameOver;

        // Curent State
        public PState CurrentState;
        public PState LastState;

        /// <summary>
        /// Internal so that other code, such as SoldierInput, can read the selected weapon's state
        /// through the machine.
        /// </summary>
        internal WeaponManager weaponManager;
        internal SoldierClassData soldierClassData;

        public SoldierStateMachine(SoldierClassData s, WeaponManager w)
        {
            this.soldierClassData = s;
            this.weaponManager = w;

            falling = new PState_Falling(s, this);
            standing = new PState_Standing(s, this);
            walking = new PState_Walking(s, this);
            jumping = new PState_Jumping(s, this);
            crouching = new PState_Crouching(s, this);
            climbing = new PState_Climbing(s, this);
            rolling = new PStateRolling(s, this);
            gameOver = new PStateGameOver(s, this);
            dead = new PStateDead(s, this);

            // The first state is entered without any Exit call, and LastState equals CurrentState
            // until the first change.
            LastState = GetState(Soldier_State.Falling);
            CurrentState = LastState;
            CurrentState.Enter();
        }

        public void Update(float elapsedTime)
        {
            // A state stays active by returning its own State value.
            Soldier_State newState = CurrentState.Update(elapsedTime);
            if (newState != CurrentState.State)
            {
                ChangeState(newState);
            }
        }

        public void ChangeState(Soldier_State newState)
        {
            ChangeState(GetState(newState));
        }

        /// <summary>
        /// Exit runs while the outgoing state is still current and sees the incoming one, before
        /// CurrentState moves; a null state is ignored.
        /// </summary>
        public void ChangeState(PState newState)
        {
            if (newState == null)
                return;

            CurrentState.Exit(newState);
            LastState = CurrentState;
            CurrentState = newState;
            CurrentState.Enter();
        }

        /// <summary>
        /// Maps an enum value to its single shared instance; any value not listed throws.
        /// </summary>
        public PState GetState(Soldier_State state)
        {
            PState newState;

            switch (state)
            {
                case Soldier_State.Falling:
                    newState = falling;
                    break;
                case Soldier_State.Standing:
                    newState = standing;
                    break;
                case Soldier_State.Walking:
                    newState = walking;
                    break;
                case Soldier_State.Jumping:
                    newState = jumping;
                    break;
                case Soldier_State.Crouching:
                    newState = crouching;
                    break;
                case Soldier_State.Climbing:
                    newState = climbing;
                    break;
                case Soldier_State.Rolling:
                    newState = rolling;
                    break;
                case Soldier_State.Dead:
                    newState = dead;
                    break;
                case Soldier_State.GameOver:
                    newState = gameOver;
                    break;
                default:
                    throw new Exception("missingState");
            }

            return newState;
        }
    }
}

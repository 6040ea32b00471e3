/*
 * Ribbons are achievements: each carries an experience reward, an achieved flag and the update
 * events meant to drive it, and the base Save writes only the flag. ThreeDeathMatchWins counts
 * multiplayer deathmatch games in which no other soldier outscored the local player, and marks
 * itself achieved on the third one. Its Save writes the win count on the line after the flag.
 */
using System.IO;

namespace ProjectX.Ribbons {

    public class Ribbon
    {
        public float Experience;
        public bool Achieved;
        public RibbonUpdateEvents Events = RibbonUpdateEvents.None;
        public virtual void Update() { }

        public virtual void Save(StreamWriter writer)
        {
            writer.WriteLine(Achieved);
        }
        public virtual void Load(){ }
    }

    public class ThreeDeathMatchWins : Ribbon
    {
        private int WinCount;
        private const int Required = 3;

        public ThreeDeathMatchWins()
        {
            Experience = 200;
            Achieved = false;
            Events = RibbonUpdateEvents.EndGame;
        }

        public override void Update()
        {
            var world = GlobalShare.world;
            // Both checks must pass, so single-player deathmatches are never counted.
            if (world.GameType != GameType.Deathmatch) return;
            if (world.WorldType != WorldType.MultiPlayer) return;
            var highScore = GlobalShare.LocalPlayer.Soldier.Score;
            foreach (var soldier in world.AImanager.Soldiers)
            {
                if (soldier == GlobalShare.LocalPlayer.Soldier) continue;
                // Only a strictly higher score cancels the win, so a tie with the local player
                // still counts.
                if (soldier.Score > highScore) return;
            }
            // The count keeps rising past Required and is saved as is.
            WinCount++;
            if (WinCount >= Required)
            {
                Achieved = true;
            }
        }

        public override void Save(StreamWriter writer)
        {
            base.Save(writer);
            writer.WriteLine(WinCount);
        }
    }

}

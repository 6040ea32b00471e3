/*
 * Holds a spawn position and its team; both are set once by the constructor and can only be read
 * from outside.
 */
using Microsoft.Xna.Framework;

namespace ProjectX.Gameplay.Entity
{
    public class SpawnPoint
    {
        public SpawnPoint(Vector2 position, Team team) 
        {
            Position = position;
            Team = team;
        }
        public Vector2 Position
        {
            get;
            private set;
        }
        public Team Team
        {
            get;
            private set;
        }
    }
}

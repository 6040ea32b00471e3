/*
 * One row of score data: name, kills and deaths as display strings, score, rank, and whether the
 * player is local.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ProjectX.ScreenManagment.Screens.MainMenu
{
    public struct ScoreInfo
    {
        public bool IsLocal;
        public string Name;
        public string StringDeath;
        public string StringKills;
        public int Score;
        public int Rank;
    }
}

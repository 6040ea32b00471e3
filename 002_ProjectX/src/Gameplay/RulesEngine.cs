/*
 * Decides when a match ends on the host and tells the other machines. UpdateMatch runs one check
 * per game mode on each call. Deathmatch ranks individual soldier scores, and in single player AI
 * scores too. The team modes read the static RedScore and GreenScore that AddTeamPoint and
 * RemoveTeamPoint change. When a check settles the match, it sets world.GameWon, writes a GameWon
 * packet (or a SuddenDeath packet for a tied capture-the-flag match past time) to
 * world.PacketWriter, and sends it reliably in order from the host gamer, which the cast requires
 * to be a LocalNetworkGamer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace ProjectX.Gameplay
{
    /// <summary>
    /// The RulesEngine class manages a collection of rules that define the game engine (ie; game mode, game type, etc)
    /// </summary>
    public static class RulesEngine
    {
        /// <summary>
        /// Team totals shared by every match; they are static and nothing in this class resets
        /// them.
        /// </summary>
        public static Int32 RedScore;
        public static Int32 GreenScore;

        //Common
        /// <summary>
        /// Gets the score of the given team
        /// </summary>
        public static Int32 GetScore(Team t)
        {
            // Any team other than Red, Team.None included, gets GreenScore.
            return (t == Team.Red) ? RedScore : GreenScore;
        }
        public static Team GetWinningTeam()
        {
            // A tie returns Team.Green, since only a strictly greater RedScore picks Red.
            return (RedScore > GreenScore) ? Team.Red : Team.Green;
        }

        /// <summary>
        /// Called every frame on the host to determine if anyone has won the match yet
        /// </summary>
        public static void UpdateMatch(GameType type, World world)
        {
            // A GameType with no case here has no end check, so the call does nothing for it.
            switch (type)
            {
                case GameType.Deathmatch:
                    UpdateDeathmatch(world);
                    break;

                case GameType.TeamDeathmatch:
                    UpdateTeamDeathmatch(world);
                    break;

                case GameType.CaptureTheFlag:
                    UpdateCaptureTheFlag(world);
                    break;
            }
        }

        private static void UpdateDeathmatch(World world)
        {
            // m is the best score seen, p the index of its holder and n how many share it;
            // starting m at -1 lets a first score of 0 take the lead.
            int m = -1;
            int p = -1;
            int n = 0;

            bool IsBot = false;

            for (int i = 0; i < world.NetworkSession.AllGamers.Count; i++)
            {
                PlayerData d = world.NetworkSession.AllGamers[i].Tag as PlayerData;
                // Gamers without player data or without a soldier are left out of the ranking.
                if (d == null || d.Soldier == null) continue;

                // A tie with the current best only raises the count; p stays on the first holder.
                if (d.Soldier.Score == m)
                    n++;
                else if (d.Soldier.Score > m)
                {
                    m = d.Soldier.Score;
                    p = i;
                    n = 1;
                }
            }

            // In single player AI units are ranked after gamers, so a bot lead makes p an index
            // into AiUnits and sets IsBot, while a bot that only ties a gamer leaves IsBot false.
            // Example: gamers at 3 and 5 and a bot at 5 give m 5, p 1, n 2.
            if (world.WorldType == WorldType.SinglePlayer)
            {
                for (int i = 0; i < world.AImanager.AiUnits.Count; i++)
                {
                    if (world.AImanager.AiUnits[i].Score == m)
                        n++;
                    else if (world.AImanager.AiUnits[i].Score > m)
                    {
                        m = world.AImanager.AiUnits[i].Score;
                        p = i;
                        n = 1;
                        IsBot = true;
                    }
                }
            }

            // Ends the match when the best score reaches WinningScore or time passes MaxTime; with
            // nobody ranked, m and p both stay -1.
            if (m >= world.WinningScore || world.TotalElapsedTime > world.MaxTime)
            {
                // GameWon is set but not read in this class, so each further call while the
                // condition holds writes and sends another packet.
                world.GameWon = true;
                world.PacketWriter.Write((byte)World.PacketTypes.GameWon);
                // A shared top score is sent as -1 instead of an index, so the example above sends
                // -1.
                world.PacketWriter.Write((n > 1) ? -1 : p);
                world.PacketWriter.Write(IsBot);
                ((LocalNetworkGamer)world.NetworkSession.Host).SendData(world.PacketWriter, SendDataOptions.ReliableInOrder);
            }
        }

        /// <summary>
        /// Team.None or any other value changes neither score.
        /// </summary>
        public static void AddTeamPoint(Team team)
        {
            if (team == Team.Red) RedScore++;
            else if (team == Team.Green) GreenScore++;
        }

        /// <summary>
        /// Has no lower bound, so a score can fall below zero.
        /// </summary>
        public static void RemoveTeamPoint(Team team)
        {
            if (team == Team.Red) RedScore--;
            else if (team == Team.Green) GreenScore--;
        }

        private static void UpdateTeamDeathmatch(World world)
        {
            // Returns until a team reaches WinningScore or TotalElapsedTime passes MaxTime; a time
            // of exactly MaxTime still plays on.
            if (RedScore < world.WinningScore && GreenScore < world.WinningScore && world.TotalElapsedTime <= world.MaxTime) return;

            Team t = Team.None;

            // Only a strictly higher score wins; equal scores pick Team.None.
            if (RedScore > GreenScore)
                t = Team.Red;
            else if (GreenScore > RedScore)
                t = Team.Green;
            else
                t = Team.None;

            world.GameWon = true;
            world.PacketWriter.Write((byte)World.PacketTypes.GameWon);
            // The team goes through byte to int, so the payload is a 4-byte int, the same width as
            // the deathmatch index.
            world.PacketWriter.Write((int)(byte)t);
            ((LocalNetworkGamer)world.NetworkSession.Host).SendData(world.PacketWriter, SendDataOptions.ReliableInOrder);
        }

        private static void UpdateCaptureTheFlag(World world)
        {
            // This check doesn't return, so the time check below still runs in the same call.
            if (RedScore >= world.WinningScore || GreenScore >= world.WinningScore) EndGame(world);

            if (world.TotalElapsedTime > world.MaxTime)
            {
                // A tie past time starts sudden death once; each later call looks for a team with
                // no soldier left alive.
                if (RedScore == GreenScore)
                {
                    if (!world.SuddenDeath)
                    {
                        world.SuddenDeath = true;
                        world.PacketWriter.Write((byte)World.PacketTypes.SuddenDeath);
                        ((LocalNetworkGamer)world.NetworkSession.Host).SendData(world.PacketWriter, SendDataOptions.ReliableInOrder);
                    }
                    else
                    {
                        // The two checks are independent, so if both teams are empty in one call,
                        // two GameWon packets go out, Green's first.
                        if (!PlayersLeftOnTeam(Team.Red, world))
                        {
                            world.GameWon = true;
                            world.PacketWriter.Write((byte)World.PacketTypes.GameWon);
                            world.PacketWriter.Write((int)(byte)Team.Green);
                            ((LocalNetworkGamer)world.NetworkSession.Host).SendData(world.PacketWriter, SendDataOptions.ReliableInOrder);
                        }

                        if (!PlayersLeftOnTeam(Team.Green, world))
                        {
                            world.GameWon = true;
                            world.PacketWriter.Write((byte)World.PacketTypes.GameWon);
                            world.PacketWriter.Write((int)(byte)Team.Red);
                            ((LocalNetworkGamer)world.NetworkSession.Host).SendData(world.PacketWriter, SendDataOptions.ReliableInOrder);
                        }
                    }
                }
                else EndGame(world);
            }
        }

        /// <summary>
        /// Counts living soldiers of a team and reports whether any remain. Single player reads
        /// only AImanager.Soldiers and needs each one's PlayerData.Soldier set; networked play
        /// reads gamer tags and also requires the soldier's state machine not to be in Dead.
        /// </summary>
        private static bool PlayersLeftOnTeam(Team team, World world)
        {
            int cnt = 0;

            if (world.WorldType == WorldType.SinglePlayer)
            {
                foreach (var v in world.AImanager.Soldiers)
                {
                    if (v.PlayerData.Team == team && v.PlayerData.Soldier.Life > 0)
                    {
                        cnt++;
                    }
                }
            }
            else
            {
                foreach (NetworkGamer n in world.NetworkSession.AllGamers)
                {
                    PlayerData p = n.Tag as PlayerData;
                    if (p != null)
                    {
                        if (p.Team == team && p.Soldier != null && p.Soldier.Life > 0 && p.Soldier.StateMachine.CurrentState.State != Gameplay.Soldier.Soldier_State.Dead) cnt++;
                    }
                }
            }

            return cnt > 0;
        }

        /// <summary>
        /// Same decision and packet as team deathmatch: the higher score wins and a tie sends
        /// Team.None.
        /// </summary>
        private static void EndGame(World world)
        {
            Team t = Team.None;

            if (RedScore > GreenScore)
                t = Team.Red;
            else if (GreenScore > RedScore)
                t = Team.Green;
            else
                t = Team.None;

            world.GameWon = true;
            world.PacketWriter.Write((byte)World.PacketTypes.GameWon);
            world.PacketWriter.Write((int)(byte)t);
            ((LocalNetworkGamer)world.NetworkSession.Host).SendData(world.PacketWriter, SendDataOptions.ReliableInOrder);
        }
    }
}

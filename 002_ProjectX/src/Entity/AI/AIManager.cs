/*
 * Builds the bot navigation data for a level and drives the bots each frame. InitializeAI loads
 * waypoints and edges and groups the edges by type in a WayEdgeTypeLibrary. It also buckets the
 * waypoints into a square grid of Cells, so FindNearestNode only searches the 3x3 block around a
 * position. AddBot creates an AIUnit, places it at a spawn and snaps it to its nearest waypoint.
 * Update then runs every unit, hands out a few path-find and visibility-check permits per frame in
 * rotation, and clears the per-soldier nearest-waypoint cache. InitializeAI has to succeed before
 * bots are added or waypoints are searched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Discord;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Discord.Pathfinding;
using ProjectX.Gameplay.Soldier;
using ProjectX.Gameplay.Entity;
namespace ProjectX.Entity.AI
{
    /// <summary>
    /// Indexes waypoints by edge type and facing. For each WayEdgeType value, FacingLeftList holds
    /// the right-hand waypoint of every edge whose left type includes that value, and
    /// FacingRightList holds the left-hand waypoint of every edge whose right type includes it. A
    /// waypoint shared by several such edges appears once per edge.
    /// </summary>
    public class WayEdgeTypeLibrary
    {
        /// <summary>
        /// Keyed by t &amp; type, which is the enum value itself when the values are single bits.
        /// An entry exists only for values that some edge actually carries.
        /// </summary>
        public Dictionary<WayEdgeType, EdgeDirectionList> Edges = new Dictionary<WayEdgeType, EdgeDirectionList>();
        private readonly Array _WayEdgeTypes;
        public WayEdgeTypeLibrary(AIManager aiManager)
        {
            // Read once so that AddWayEdgeType can test every WayEdgeType value against each edge.
            _WayEdgeTypes = Utility.GetValues(typeof(WayEdgeType));

            // Each edge is registered twice, once per facing, and each pass reads the type of the
            // matching side.
            foreach (WayEdge edge in aiManager.Edges.Values)
            {
                AddWayEdgeType(aiManager, edge, Facing.Left);
                AddWayEdgeType(aiManager, edge, Facing.Right);
            }
        }

        private void AddWayEdgeType(AIManager aiManager, WayEdge edge, Facing direction)
        {
            WayEdgeType type;
            if (direction == Facing.Left)
            {
                type = edge.GetLeftEdgeType();
            }
            else
            {
                type = edge.GetRightEdgeType();
            }
            
            // The edge type is treated as a bit set, and ANDing it with each value splits it, so
            // an edge tagged with two values lands in both lists.
            foreach (WayEdgeType t in _WayEdgeTypes)
            {
                WayEdgeType actualType = t & type;
                if (actualType != 0)
                {
                    if (!Edges.ContainsKey(actualType))
                    {
                        Edges.Add(actualType, new EdgeDirectionList());
                    }

                    EdgeDirectionList wayEdgeList = Edges[actualType];
                    // A leftward pass files the edge's right-hand waypoint and a rightward pass
                    // files its left-hand one.
                    if (direction == Facing.Left)
                    {
                        WayPoint wayPoint = edge.GetRightWayPoint();
                        wayEdgeList.FacingLeftList.Add(wayPoint);
                    }
                    else
                    {
                        WayPoint wayPoint = edge.GetLeftWayPoint();
                        wayEdgeList.FacingRightList.Add(wayPoint);
                    }
                }
            }
        }
    }

    public class EdgeDirectionList
    {
        public List<WayPoint> FacingLeftList = new List<WayPoint>();
        public List<WayPoint> FacingRightList = new List<WayPoint>();
    }

    /// <summary>
    /// One square of the spatial index used by FindNearestNode. It may stay empty if it was only
    /// added to fill the column and row range.
    /// </summary>
    public class Cell
    {
        public List<WayPoint> WayPoints = new List<WayPoint>();
    }

    public class AIManager: IDisposable
    {
        /// <summary>
        /// Both AddBot overloads add each unit here and also to Soldiers.
        /// </summary>
        public List<AIUnit> AiUnits = new List<AIUnit>(); 

        // pathfinding
        internal Dijkstra DijkstaAlgorithm;
        public List<WayPoint> WayPoints = new List<WayPoint>();
        public Dictionary<uint, WayPoint> WayPointsById = new Dictionary<uint, WayPoint>();
        public Dictionary<uint, WayEdge> Edges = new Dictionary<uint, WayEdge>();
        public WayEdgeTypeLibrary WayEdgeTypeLib;

        /// <summary>
        /// Soldiers counted by GetRandomType, whose cached nearest waypoint Update clears each
        /// frame. It holds the bots plus any target passed to InitializeAI.
        /// </summary>
        internal List<Soldier> Soldiers = new List<Soldier>();

        /// <summary>
        /// Keyed by x + y * cellSize, where x and y are the cell's grid coordinates.
        /// </summary>
        public Dictionary<int, Cell> Cells = new Dictionary<int, Cell>();

        /// <summary>
        /// Per-soldier nearest-waypoint cache, valid only until the end of the current Update.
        /// </summary>
        private Dictionary<Soldier, PositionStorage> SoldierWayPointStorage = new Dictionary<Soldier, PositionStorage>();

        private class PositionStorage
        {
            public bool PositionGood;
            public WayPoint WayPoint;
        }

        // bot naming
        List<string> EasyBotNames;
        List<string> MediumBotNames;
        List<string> HardBotNames;
        /// <summary>
        /// Names already handed out by GetBotName, so that no two bots share a name.
        /// </summary>
        List<string> UsedBotNames;

        // pathfinding cell size
        private int cellSize;
        /// <summary>
        /// Added to positions before dividing by cellSize so that negative world coordinates map to
        /// non-negative cells. It stays zero on any axis whose world bound is not negative.
        /// </summary>
        Vector2 Offset;
        /// <summary>
        /// Reused across FindNearestNode calls to collect candidates, and cleared at the start of
        /// each call.
        /// </summary>
        private List<WayPoint> WayCatch = new List<WayPoint>();

        private bool useWalker = false;

        // initilization
        public bool InitializeAI(string levelname,List<SpawnPoint> SpawnPoints)
        {
            // The Target soldier is null here, and a null target is not added to Soldiers.
            return InitializeAI(levelname, SpawnPoints, null);
        }
        public bool InitializeAI(string levelname, List<SpawnPoint> SpawnPoints, Soldier Target)
        {
            // LoadWaypoints replaces both dictionaries through its out parameters. If the load
            // fails or leaves no points or no edges, InitializeAI returns false and builds neither
            // the grid nor Dijkstra.
            if (Loader.LoadWaypoints( levelname, out WayPointsById, out Edges))
            {
                if (WayPointsById.Count == 0 || Edges.Count == 0)
                    return false;
                // define points
                foreach (WayPoint i in WayPointsById.Values)
                    WayPoints.Add(i);
               
                // Built after the dictionaries are loaded, because its constructor reads Edges
                // from this manager.
                WayEdgeTypeLib = new WayEdgeTypeLibrary(this);

                if (Target != null)
                    Soldiers.Add(Target);

                UsedBotNames = new List<string>();
                EasyBotNames = new List<string>();
                MediumBotNames = new List<string>();
                HardBotNames = new List<string>();
                Loader.LoadBotNames(EasyBotNames, MediumBotNames, HardBotNames);

                // determine cell size off the max distance
                float max = 0;
                foreach (WayEdge e in Edges.Values)
                {
                    if (e.Distance > max)
                        max = e.Distance;
                }
                // A cell wider than the longest edge means the 3x3 block searched by
                // FindNearestNode reaches at least one full edge length from any point in the
                // centre cell. Example: a longest edge of 120.3 gives (int)(120.8) + 1 = 121.
                cellSize = (int)(max + 0.5f) + 1;

                if (GlobalShare.WorldBounds.X < 0)
                    Offset.X = -GlobalShare.WorldBounds.X;
                if (GlobalShare.WorldBounds.Y < 0)
                    Offset.Y = -GlobalShare.WorldBounds.Y;

                // fill cells
                // lazy min max
                Point small = new Point(Int32.MaxValue, Int32.MinValue);
                // small tracks the lowest (X) and highest (Y) cell column, and big tracks the
                // lowest (X) and highest (Y) cell row. Starting at MaxValue and MinValue lets the
                // first waypoint set them.
                Point big = new Point(Int32.MaxValue, Int32.MinValue);

                // define new cells
                for (int i = 0; i < WayPoints.Count; i++)
                {
                    WayPoint p = WayPoints[i];

                    // With cellSize 121 and zero offset, a waypoint at (250, 40) falls in column
                    // (int)(250.5 / 121) = 2 and row 0, so its cell code is 2 + 0 * 121 = 2.
                    int x = (int)((p.Position.X + Offset.X + 0.5f) / cellSize);
                    int y = (int)((p.Position.Y + Offset.Y + 0.5f) / cellSize);

                    if (x < small.X)
                        small.X = x;
                    if (x > small.Y)
                        small.Y = x;
                    if (y < big.X)
                        big.X = y;
                    if (y > big.Y)
                        big.Y = y;

                    int code = x + y * cellSize;

                    if (!Cells.ContainsKey(code))
                        Cells.Add(code, new Cell());

                    Cell cell = Cells[code];
                    cell.WayPoints.Add(p);
                }

                // go through all x and y to get gaps
                for (int x = small.X; x < small.Y; x++)
                {
                    for (int y = big.X; y < big.Y; y++)
                    {
                        int code = x + y * cellSize;

                        if (!Cells.ContainsKey(code))
                            Cells.Add(code, new Cell());
                    }
                }

                // Dijkstra is built last, from the completed point and edge sets.
                DijkstaAlgorithm = new Dijkstra(WayPointsById, Edges, WayPoints);
                return true;
            }
            else
                return false;
            
        }

        /// <summary>
        /// Picks the class the team has fewest of, counting soldiers in Soldiers plus the local
        /// player. Example: striker 2, grunt 1, destroyer 2 returns Grunt.
        /// </summary>
        public SoldierType GetRandomType(Team team)
        {
            // type counting
            int strikerCount = 0;
            int destroyerCount = 0;
            int gruntCount = 0;

            // count
            for (int i = 0; i < Soldiers.Count; i++)
            {
                // Outside deathmatch only soldiers on the given team are counted; in deathmatch
                // every soldier is counted.
                if (GlobalShare.world.GameType != GameType.Deathmatch && Soldiers[i].PlayerData.Team != team)
                    continue;

                switch (Soldiers[i].Type)
                {
                    case SoldierType.Striker:
                        strikerCount++;
                        break;
                    case SoldierType.Grunt:
                        gruntCount++;
                        break;
                    case SoldierType.Destroyer:
                        destroyerCount++;
                        break;
                }
            }

            // local player counting
            if (GlobalShare.world.GameType == GameType.Deathmatch || GlobalShare.LocalPlayer.Team == team)
            {
                // The local player's soldier is counted under the same team rule.
                switch (GlobalShare.LocalPlayer.Soldier.Type)
                {
                    case SoldierType.Striker:
                        strikerCount++;
                        break;
                    case SoldierType.Grunt:
                        gruntCount++;
                        break;
                    case SoldierType.Destroyer:
                        destroyerCount++;
                        break;
                }
            }

            // determine return type
            if (gruntCount < strikerCount && gruntCount < destroyerCount)
                return SoldierType.Grunt;
            if (strikerCount < destroyerCount && strikerCount < gruntCount)
                return SoldierType.Striker;
            if (destroyerCount < gruntCount && destroyerCount < strikerCount)
                return SoldierType.Destroyer;

            // Reached when no class is strictly lowest, for example striker 1, grunt 1, destroyer
            // 2. Any roll outside 1 to 3 falls through to Destroyer.
            switch (Utility.RandomBetween(1,4))
            {
                case 1:
                    return SoldierType.Striker;
                case 2:
                    return SoldierType.Grunt;
                case 3:
                    return SoldierType.Destroyer;
            }

            return SoldierType.Destroyer;
        }

        /// <summary>
        /// Draws random indices from 0 to 7 into the list for the given skill until it finds a name
        /// not in UsedBotNames, then records that name. The loop only ends once such a name is
        /// drawn.
        /// </summary>
        public string GetBotName(botSkill skill)
        {
            bool goodname = false;
            string botname =String.Empty;
            while (!goodname)
            {
                int index = Utility.RandomBetween(0, 7);
                switch (skill)
                {
                    case botSkill.easy:
                        botname = EasyBotNames[index];
                        break;
                    case botSkill.medium:
                        botname = MediumBotNames[index];
                        break;
                    case botSkill.hard:
                        botname = HardBotNames[index];
                        break;
                }

                if (!UsedBotNames.Contains(botname))
                    goodname = true;

            }

            UsedBotNames.Add(botname);
            return botname;
        }

        /// <summary>
        /// Returns whichever spawn the world chooses, regardless of team. AddBot uses it for
        /// deathmatch and for debugging bots.
        /// </summary>
        public Vector2 GetSpawn()
        {
            return GlobalShare.world.SpawnPoints[GlobalShare.world.GetSpawn()].Position;
        }

        /// <summary>
        /// Green draws from the green spawn indices; every other team, including None, draws from
        /// the red ones.
        /// </summary>
        public Vector2 GetSpawn(Team team)
        {
            if (team == Team.Green)
            {
                int index = Utility.RandomBetween(0, (GlobalShare.world.GreenTeamSpawnIndexs.Count -1));
                return GlobalShare.world.SpawnPoints[GlobalShare.world.GreenTeamSpawnIndexs[index]].Position;
            }
            else
            {
                int index = Utility.RandomBetween(0, (GlobalShare.world.RedTeamSpawnIndexs.Count - 1));
                return GlobalShare.world.SpawnPoints[GlobalShare.world.RedTeamSpawnIndexs[index]].Position;
            }
        }

        /// <summary>
        /// Returns the soldier's cached nearest waypoint for this frame, computing it from the
        /// soldier's position on the first request. A null result is not cached, so the search runs
        /// again on the next call. Update clears the cache only for soldiers that are in Soldiers.
        /// </summary>
        public WayPoint FindNearestNode(Soldier soldier)
        {
            if (!SoldierWayPointStorage.ContainsKey(soldier))
            {
                SoldierWayPointStorage.Add(soldier, new PositionStorage());
            }

            PositionStorage storage = SoldierWayPointStorage[soldier];
            if (storage.PositionGood)
            {
                return storage.WayPoint;
            }
            else
            {
                WayPoint wayPoint = FindNearestNode(soldier.Position);
                if (wayPoint != null)
                {
                    storage.PositionGood = true;
                    storage.WayPoint = wayPoint;
                }
                return wayPoint;
            }
        }

        /// <summary>
        /// Maps the position to a cell the same way InitializeAI does, then gathers waypoints from
        /// the 3x3 cells around it. Returns null when none of those cells hold a waypoint.
        /// </summary>
        public WayPoint FindNearestNode(Vector2 position)
        {
            int x = (int)((position.X + Offset.X + 0.5f) / cellSize);
            int y = (int)((position.Y + Offset.Y + 0.5f) / cellSize);

            // find waypoint after
            WayCatch.Clear();

            // check around
            int x_start = x - 1;
            int y_start = y - 1;
            for (int _x = x_start; _x <= x + 1; _x++)
            {
                for (int _y = y_start; _y <= y + 1; _y++)
                {
                    int code = _x + _y * cellSize;
                    if (Cells.ContainsKey(code))
                    {
                        for (int i = 0; i < Cells[code].WayPoints.Count; i++)
                        WayCatch.Add(Cells[code].WayPoints[i]);
                    }
                }
            }

            if (WayCatch.Count == 0)
            {
                return null;
            }
            else
            {
                // go through all waypoints
                float maxDist = float.MaxValue;
                // Tracks an ID rather than a waypoint, and resolves it through WayPointsById at
                // the end.
                uint index = 0;
                for (int i = 0; i < WayCatch.Count; i++)
                {
                    WayPoint w = WayCatch[i];

                    // A squared distance under 50 (about 7 units) returns that waypoint
                    // immediately, so the result is the first close-enough candidate in cell order
                    // rather than necessarily the closest.
                    float distsquared = Vector2.DistanceSquared(w.Position, position);

                    // first node priority
                    if (distsquared < 50)
                    {
                        return WayPointsById[w.ID];
                    }


                    if (distsquared < maxDist)
                    {
                        maxDist = distsquared;
                        index = w.ID;
                    }
                }

                return WayPointsById[index];
            }
        }

        public WayPoint GetRandomWayPoint()
        {
            int index = Utility.RandomBetween(0, WayPoints.Count - 1);
            return WayPoints[index];
        }

        /// <summary>
        /// Round-robin state: pathFindIndex is the next unit due a permit, and currentPathFindCount
        /// counts the permits given this frame, capped at MaxPathFinds.
        /// </summary>
        private int pathFindIndex = 0;
        private int currentPathFindCount = 0;
        private int MaxPathFinds = 3;

        // updating and drawing
        public void Update(float elapsed)
        {
            if (AiUnits.Count == 0)
                return;

            // update all ai
            for (int i = 0; i < AiUnits.Count; i++)
            {
                AIUnit ai = AiUnits[i];

                // Permits go to consecutive units starting at pathFindIndex. With five units,
                // frame one grants 0, 1 and 2. Frame two grants 3 and 4, then wraps pathFindIndex
                // to 0 and ends the pass with only two. Frame three grants 0, 1 and 2 again.
                if (i == pathFindIndex && currentPathFindCount < MaxPathFinds)
                {
                    pathFindIndex++;

                    ai.AllowedPathFinds = true;
                    ai.AllowVisiblityCheck = true;
                    currentPathFindCount++;
                    if (pathFindIndex >= AiUnits.Count)
                        pathFindIndex = 0;
                }

                ai.UpdateAI(elapsed, true);
                ai.UpdateR(elapsed);
            }

            // reset all ai
            for (int i = 0; i < AiUnits.Count; i++)
            {
                // Clearing the flags after every unit has run means a permit lasts for a single
                // UpdateAI call.
                AIUnit ai = AiUnits[i];
                ai.AllowedPathFinds = false;
                ai.AllowVisiblityCheck = false;
            }
            currentPathFindCount = 0;

            // good pathfind and visbiltyCheck
            for (int i = 0; i < Soldiers.Count; i++)
            {
                // Invalidates the cached nearest waypoints so that FindNearestNode recomputes them
                // from current positions next frame.
                if (SoldierWayPointStorage.ContainsKey(Soldiers[i]))
                {
                    PositionStorage storage = SoldierWayPointStorage[Soldiers[i]];
                    storage.PositionGood = false;
                }
            }
        }

        /// <summary>
        /// Initialize receives the spawn before FindNearestNode reads the unit's position, so
        /// Current is the waypoint nearest the spawn. Current is null if no waypoint lies in the
        /// 3x3 cells around the spawn.
        /// </summary>
        public void AddBot(SoldierType type, bool debuggingBot)
        {
            AIUnit aiUnit = new AIUnit(this,GlobalShare.world.BotSkill);
            aiUnit.DebuggingBot = debuggingBot;
            aiUnit.DebuggingType = type;
            AiUnits.Add(aiUnit);

            aiUnit.Initialize(type,GetSpawn());
            aiUnit.Current = FindNearestNode(aiUnit);
            Soldiers.Add(aiUnit);
        }

        /// <summary>
        /// Outside deathmatch the bot spawns at one of its team's points; in deathmatch it spawns
        /// at any world spawn. Its class is the one its team has fewest of.
        /// </summary>
        public void AddBot(Team team)
        {
            AIUnit aiUnit = new AIUnit(this,GlobalShare.world.BotSkill);
            AiUnits.Add(aiUnit);

            if (GlobalShare.world.GameType != GameType.Deathmatch)
            {
                aiUnit.Initialize(GetRandomType(team), GetSpawn(team));
            }
            else
            {
                aiUnit.Initialize(GetRandomType(team), GetSpawn());
            }
            aiUnit.Current = FindNearestNode(aiUnit);
            Soldiers.Add(aiUnit);
            
        }

        internal void AddBot(bool debuggingBot)
        {
            // Balances classes against Team.None, so outside deathmatch only soldiers on Team.None
            // are counted.
            AddBot(GetRandomType(Team.None),debuggingBot);
        }

        public void Draw(SpriteBatch sb)
        {

        }

        /// <summary>
        /// Clears the units, the graph data and the soldiers, and disposes Dijkstra if InitializeAI
        /// built one.
        /// </summary>
        public void Dispose()
        {
            AiUnits.Clear();
            if (DijkstaAlgorithm != null)
                DijkstaAlgorithm.Dispose();
            WayPoints.Clear();
            WayPointsById.Clear();
            Edges.Clear();
            Soldiers.Clear();
        }

    }
}

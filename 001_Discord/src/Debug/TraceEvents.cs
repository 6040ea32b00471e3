/*
 * Holds integer ids for named timing events so other code can refer to them without repeating
 * labels. Only Register assigns them, through the private setters, and every id stays 0 until it
 * runs. Colours group the events: dark green for update work, red for drawing, blue for thread
 * waits, Generic, PreThread and BotUpdate, and orange for FPS.
 */
using Microsoft.Xna.Framework;

namespace Discord.Debug {

	public static class TraceEvents {
		public static bool TraceEnabled = false;

		/// <summary>
		/// Registered under the label Soldier_Update, not under its own name.
		/// </summary>
		public static int SoliderEventId { get; private set; }

		public static int SoliderEventweapons { get; private set; }

		public static int SoliderEventPack { get; private set; }

		public static int SoliderEventState { get; private set; }

		public static int FrameEventId { get; private set; }

		public static int UpdateEventId { get; private set; }

		/// <summary>
		/// Registered as CollisionUpdate, one of the dark green update-phase events.
		/// </summary>
		public static int CollisionEventID {
			get; private set;

		}

		public static int SoldierRay {
			get; private set;
		}

		public static int SoldierRayHead {
			get; private set;
		}

		public static int SoldierPolyMove {
			get; private set;
		}

		public static int SoldierPolyCollisions {
			get; private set;
		}

		/// <summary>
		/// Draw ids are registered in red, alongside Hud_Draw, Normal_Draw, Post_Processing,
		/// Particle_Draw and Map_Draw.
		/// </summary>
		public static int DrawEventId { get; private set; }
		public static int NormalDrawEventId { get; private set; }

		public static int HudDrawEventID {
			get; private set;
		}

		public static int CameraCull { get; private set; }
		public static int PostProcessing {
			get;
			private set;
		}

		public static int Skeletone {
			get; private set;
		}

		public static int CullMove {
			get;
			private set;
		}

		public static int ParticleUpdate {
			get;private set;
		}

		public static int ParticleDraw {
			get;
			private set;
		}

		public static int Generic {
			get;private set;
		}

		/// <summary>
		/// Registered under the label ThreadWait, in blue.
		/// </summary>
		public static int ThreadUpdate {
			get; private set;
		}

		public static int MapDraw {
			get; private set;
		}

		public static int PreThread {
			get; private set;
		}

		public static int BotUpdate {
			get;
			private set;
		}

		/// <summary>
		/// Each id is whatever et.Register returns for its label and colour, so the values depend
		/// on the IEventTrace passed in. Calling it again overwrites all ids with the new results.
		/// </summary>
		public static void Register(IEventTrace et) {
			FrameEventId = et.Register("FPS", Color.Orange);
			UpdateEventId = et.Register("Total_Update", Color.DarkGreen);
			ParticleUpdate = et.Register("ParticleUpdate", Color.DarkGreen);
			CollisionEventID = et.Register("CollisionUpdate", Color.DarkGreen);
			SoldierRay = et.Register("Soldier_Rays", Color.DarkGreen);
			SoldierRayHead = et.Register("Soldier_HRAY", Color.DarkGreen);
			SoldierPolyMove = et.Register("Soldier_PolyMove", Color.DarkGreen);
			SoldierPolyCollisions = et.Register("SoldierPolyCollisions", Color.DarkGreen);
			SoliderEventweapons = et.Register("Soldier_Weap", Color.DarkGreen);
			SoliderEventPack = et.Register("Soldier_Pack", Color.DarkGreen);
			SoliderEventState = et.Register("Soldier_State", Color.DarkGreen);
			ThreadUpdate = et.Register("ThreadWait", Color.Blue);
			SoliderEventId = et.Register("Soldier_Update", Color.DarkGreen);
			Skeletone = et.Register("Skeleton_Update", Color.DarkGreen);
			CameraCull = et.Register("CameraCull_Update", Color.DarkGreen);
			CullMove = et.Register("CullMove_Update", Color.DarkGreen);
			DrawEventId = et.Register("Total_Draw", Color.Red);
			HudDrawEventID = et.Register("Hud_Draw", Color.Red);
			NormalDrawEventId = et.Register("Normal_Draw", Color.Red);
			PostProcessing = et.Register("Post_Processing", Color.Red);
			ParticleDraw = et.Register("Particle_Draw", Color.Red);
			MapDraw = et.Register("Map_Draw", Color.Red);
			Generic = et.Register("Generic", Color.Blue);
			PreThread = et.Register("PreThread", Color.Blue);
			BotUpdate = et.Register("BotUpdate", Color.Blue);
		}
	}
}

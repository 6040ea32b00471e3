/*
 * Builds and draws a match scoreboard and, at match end, a timed top-three results sequence.
 * UpdateBoard collects the PlayerData of network gamers and AI units into sortedPlayers, sorts it
 * and fills each entry's cached rank, score and death text; the last entry is treated as the
 * leader. Rebuilding happens only while doUpdate is set, which the constructor and ScheduleRefresh
 * do. ShowEndResults builds the tweens that Update advances, Draw drives the fade and hold timers
 * through EndResults, and DrawAdditive draws a flare where DrawEndResult recorded the leader's
 * name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Discord;
using Discord.Graphics;
using Discord.Particles;
using Discord.Tween;
using ProjectX.Gameplay;

namespace ProjectX.ScreenManagment.Screens
{
	/// <summary>
	/// This is a fancy scoreboard.
	/// </summary>
	public class ScoreScreen : IDisposable
	{
		#region attributes
		protected World world;

        /// <summary>
        /// Draw returns early when this is false and no end sequence is running, and UpdateBoard
        /// returns it as its result.
        /// </summary>
        public bool Visible { get; set; }

		protected NetworkSession networkSession;
		/// <summary>
		/// Ordered by PlayerData's own comparison; every method here reads the last entry as first
		/// place.
		/// </summary>
		protected List<PlayerData> sortedPlayers;

		protected readonly SpriteFont font;
		protected readonly SpriteFont smallFont;
        protected readonly SpriteFont Bigfont;
		protected readonly Sprite skullTexture;
		protected readonly Sprite Latency;

		public Sprite RedTeamLogo;
		public Sprite GreenTeamLogo;

        public Sprite RedTeamLogoSmall;
        public Sprite GreenTeamLogoSmall;

		/// <summary>
		/// Dirty flag: while false, UpdateBoard leaves the list and its cached texts untouched, so
		/// scores shown can lag until ScheduleRefresh is called.
		/// </summary>
		protected bool doUpdate;
		#endregion attributes
		#region helper methods

		 /// <summary>
		 /// Grows by 0.001 per DrawAdditive call and wraps to 0 once it passes 3.14.
		 /// </summary>
		 float flareRotation = 0f;
        /// <summary>
		/// Returns the text for the rank of an arbitrary player according to the sort order.
		/// </summary>
		public virtual string GetRank(PlayerData data)
		{
			// Matches by reference and counts from the end, so with 5 players index 4 passes 1 and
			// index 0 passes 5 to RankHelper.Rank; a player not in the list gets an empty string.
			for (int index = 0; index < sortedPlayers.Count; index++)
			{
				if (sortedPlayers[index] == data)
					return RankHelper.Rank(sortedPlayers.Count - index);
			}

			return string.Empty;
		}


        /// <summary>
        /// Chosen so the text, drawn at 0.65 scale, ends at x = 1010.
        /// </summary>
        internal float scoreLimitX;
        

        /// <summary>
        /// The winning score is appended once in the constructor, so this holds the full caption
        /// afterwards.
        /// </summary>
        internal string scoreLimitString = "Score Limit: ";
        internal string StringGameType;
        internal float gameTypeX;
        protected int screenWidth;
        protected int screenHeight;

        protected Vector2 FontOrigin;

        protected readonly string rankString = "Rank";
		protected readonly string playerString = "Player";
        protected readonly string killsString = "Kills";
		protected readonly string pingString = "Ping";

		private readonly string deathString = "Deaths";

		/// <summary>
		/// Half the header width with Y zeroed, so Kills and Deaths headers centre horizontally on
		/// their point but hang down from it.
		/// </summary>
		Vector2 KillsOrigin;
		Vector2 DeathsOrigin;

        protected Vector2 BigFontOrigin;

        readonly protected string suddenDeath = "Sudden Death";

        internal readonly string DeathmatchGameType = "Deathmatch";
        internal readonly string TeamDeathmatchGameType = "Team Deathmatch";
        internal readonly string CaptureTheFlagGameType = "Capture the Flag";
        internal readonly float gameTypeScale = 1f;

        public readonly string period = ".";

		Sprite Flare;

		protected Vector2 FlarPosition;

		/// <summary>
		/// StringBuilder for use with ScoreTilFirst.
		/// </summary>
		internal StringBuilder StringBuilder1 = new StringBuilder();

        /// <summary>
        /// Loads fonts and sprites, measures the fixed captions once and picks the game type
        /// caption, so the draw methods only position cached values.
        /// </summary>
        public ScoreScreen(World world, NetworkSession networkSession1)
		{
			this.world = world;
			Visible = false;
			font = GlobalShare.SharedContent.Load<SpriteFont>("Fonts/MenuFont1");
			smallFont = GlobalShare.SharedContent.Load<SpriteFont>("Fonts/bank27");
            Bigfont = GlobalShare.SharedContent.Load<SpriteFont>("Fonts/MenuFont72");
            
            this.networkSession = networkSession1;
			smallFont.Spacing = -10;
			screenWidth = GlobalShare.NativeResolution.X;
			screenHeight = GlobalShare.NativeResolution.Y;
			sortedPlayers = new List<PlayerData>();
			// Half the size of a single digit; its Y is the row spacing unit, each row advancing
			// FontOrigin.Y + 4.
			FontOrigin = font.MeasureString("0") * .5f;
			RedTeamLogo = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "redLogo");
			GreenTeamLogo = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "greenLogo");
            RedTeamLogoSmall = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "redLogoSmall");
            GreenTeamLogoSmall = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "greenLogoSmall");
			skullTexture = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "skull");
			Latency = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "latency");

			Flare = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "flar1");

			KillsOrigin = font.MeasureString(killsString) * .5f; KillsOrigin.Y = 0;
			DeathsOrigin = font.MeasureString(deathString) * .5f; DeathsOrigin.Y = 0;
			doUpdate = true;

            buttonwidth = GraphicUtil.GetButtonWidth(Buttons.X).X;

            switch (world.GameType)
            {
                case GameType.Deathmatch:
                    StringGameType = DeathmatchGameType;
                    break;
                case GameType.TeamDeathmatch:
                    StringGameType = TeamDeathmatchGameType;
                    break;
                case GameType.CaptureTheFlag:
                    StringGameType = CaptureTheFlagGameType;
                    break;
            }


            //Center align this on screen
            gameTypeX = 640 - (font.MeasureString(StringGameType).X * gameTypeScale) / 2;

            // Example: a winning score of 25 gives "Score Limit: 25".
            scoreLimitString += world.WinningScore.ToString();
            scoreLimitX = 1010 - (font.MeasureString(scoreLimitString) * (.65f)).X;
        }

        /// <summary>
        /// Builds the score difference between a player and the leader.
        /// </summary>
		public virtual StringBuilder ScoreTilFirst(PlayerData data)
		{
			// The one builder is cleared and returned on every call, and DrawBoard and Draw also
			// reuse it, so a caller must use the result before any of these run again.
			StringBuilder1.Remove(0, StringBuilder1.Length);
			// With fewer than two players there is no one to compare against, so the difference is
			// "0".
			if (sortedPlayers.Count < 2)
				StringBuilder1.Append('0');
			else
			{
				// The leader is the last entry of the sorted list.
				int playerMax = sortedPlayers[sortedPlayers.Count - 1].Soldier.Score;
				int curScore = data.Soldier.Score;

				// The leader shows the lead over second place: 12 against 9 gives "+3", a tie
				// gives "0". Anyone else shows the gap to the leader: 7 against 12 gives "-5", and
				// equal to the leader gives "0".
				if (data == sortedPlayers[sortedPlayers.Count - 1])
					if (sortedPlayers[sortedPlayers.Count - 2].Soldier.Score == curScore)
						StringBuilder1.Append('0');
					else
					{
						StringBuilder1.Append('+');
						Utility.AppendWithoutGarbage(StringBuilder1, curScore - sortedPlayers[sortedPlayers.Count - 2].Soldier.Score);
					}
				else
					if (playerMax == curScore)
						StringBuilder1.Append('0');
					else
					{
						StringBuilder1.Append('-');
						Utility.AppendWithoutGarbage(StringBuilder1, playerMax - curScore);
					}
			}

			return StringBuilder1;
		}

        /// <summary>
        /// Processes positions and other info to buildup the data structure.
        /// </summary>
		protected virtual bool UpdateBoard()
		{
			// The list and all cached texts are rebuilt only when a refresh was scheduled.
			if (doUpdate)
			{ 
				sortedPlayers.Clear();
				for (int index = 0; index < networkSession.AllGamers.Count; index++)
				{
					NetworkGamer gamer = networkSession.AllGamers[index];

					// The Contains check keeps each PlayerData once even when it turns up through
					// several entries.
					PlayerData data = gamer.Tag as PlayerData;
					
					if (!sortedPlayers.Contains(data))
						sortedPlayers.Add(data);

				}

              
				// AI units are added after the network gamers, deduplicated the same way, so bots
				// are ranked with humans.
				for (int index = 0; index < GlobalShare.world.AImanager.AiUnits.Count; index++)
				{
					if (!sortedPlayers.Contains(GlobalShare.world.AImanager.AiUnits[index].PlayerData))
						sortedPlayers.Add(GlobalShare.world.AImanager.AiUnits[index].PlayerData);
				}

				// The loop below walks from the end, so with 3 players index 2 gets "1.", index 1
				// "2." and index 0 "3.".
				sortedPlayers.Sort();
				int myrank = 1;
				for (int index = sortedPlayers.Count - 1; index > -1; index--)
				{
					if (sortedPlayers[index].ScoreText.Length > 0)
						sortedPlayers[index].ScoreText.Remove(0, sortedPlayers[index].ScoreText.Length);
					if (sortedPlayers[index].RankText.Length > 0)
						sortedPlayers[index].RankText.Remove(0, sortedPlayers[index].RankText.Length);
					// Existing builders are cleared and refilled instead of replaced, so the text
					// objects held by PlayerData stay the same instances.
					sortedPlayers[index].Deaths.Remove(0, sortedPlayers[index].Deaths.Length);
					Utility.AppendWithoutGarbage(sortedPlayers[index].RankText, myrank);
					sortedPlayers[index].RankText.Append(".");
					Utility.AppendWithoutGarbage(sortedPlayers[index].Deaths, sortedPlayers[index].Soldier.Deaths);
					Utility.AppendWithoutGarbage(sortedPlayers[index].ScoreText, sortedPlayers[index].Soldier.Score);
					myrank++;
				}

				doUpdate = false;
			}

			// The board is rebuilt whether or not it is shown; only the result depends on
			// visibility.
			if (this.Visible)
			{
				return true;
			}
			else
				return false;
		}

        /// <summary>
        /// Advances the end game animations and refreshes the board.
        /// </summary>
		public bool Update(float elapsedTime)
		{
			// End-game tweens and particles advance only between ShowEndResults and the hold timer
			// running out; EndGame stays false before ShowEndResults, so the null list is never
			// read here.
			if (!HideEndResults && EndGame)
			{
				for (int index = 0; index < EndResultPositions.Count; index++)
				{
					EndResultPositions[index].Update(elapsedTime);
				}

				for (int index = 0; index < ParticleEffects.Count; index++)
				{
					if (ParticleEffects[index].Active)
					{
						// Active effects are marked visible every frame before being advanced.
						ParticleEffects[index].IsVisible = true;
						ParticleEffects[index].Update(elapsedTime);
					}
				}
			}

			// Runs even during the end sequence, so a scheduled refresh still rebuilds the list.
			return UpdateBoard();
		}

        /// <summary>
        /// Requests the board to be rebuilt on the next update.
        /// </summary>
		public void ScheduleRefresh()
		{
			// Only sets the flag; the work happens in the next UpdateBoard.
			doUpdate = true;
		}
		#endregion helper methods
		#region endresult
      
#region EndGameStuff
		/// <summary>
		/// Seconds to show Rank crap
		/// </summary>
		protected float TimeForRank = 4f;
		/// <summary>
		/// Seconds since it was activated.
		/// </summary>
		protected float elaphsedRankTime = 0f;

		/// <summary>
		/// Overall panels alpha value fading in.
		/// </summary>
		protected float endResultAlphaValue = 0f;

		/// <summary>
		/// Determines if we are still fading in.
		/// </summary>
		protected bool EndResultsVisible = false;
		
		/// <summary>
		/// Timer is up
		/// </summary>
		protected bool HideEndResults = false;
		
		/// <summary>
		/// Game Deular
		/// </summary>
		protected bool EndGame = false;

		/// <summary>
		/// Shows end results rank.
		/// </summary>
		protected List<PositionInfo> EndResultPositions;

		/// <summary>
		/// State of showing rank info.
		/// </summary>
		protected bool showEndResults = false;
		/// <summary>
		/// A half-second slide from (-400, 0) to zero with no delay, appended after the player
		/// entries so their indexes stay aligned with DrawEndResult's loop.
		/// </summary>
		private PositionInfo Endbutton;
		private Rectangle srcGradientBottom;
		float buttonwidth;
		#endregion EndGameStuff

		/// <summary>
		/// Effects spawned by DrawEndResult, advanced in Update, drawn in Draw and cleared by
		/// ShowEndResults.
		/// </summary>
		protected List<ParticleEffect> ParticleEffects = new List<ParticleEffect>();

		/// <summary>
		/// Initiates showing the rank stuff
		/// </summary>
		public void ShowEndResults()
		{
			
			// Resets every timer and flag, so the sequence can be started again; the new tweens
			// come from the current sortedPlayers, so the board should be up to date first.
			elaphsedRankTime = 0f;
			showEndResults = true;
			EndResultsVisible = false;
			endResultAlphaValue = 0f;
			HideEndResults = false;
			EndGame = true;
			ParticleEffects.Clear();

			EndResultPositions = new List<PositionInfo>();
			InitializeEndGamePositions();

			// Uses the same constructor as the player tweens, but with zero sizes and delay.
			Endbutton = new PositionInfo(Quadratic.EaseIn, new Vector2(-400, 0), Vector2.Zero, 0, 0, 0f,.5f);


			EndResultPositions.Add(Endbutton);

		}


		/// <summary>
		/// Initialiezes position jujuicies
		/// </summary>
		protected virtual void InitializeEndGamePositions()
		{
			// Adds one tween per player for at most the top three; the count > Count - 4 test
			// stops the loop after three, so with 5 players counts 4, 3 and 2 are used, and with 2
			// players only two entries exist.
			int index = 0;
			for (int count = sortedPlayers.Count - 1; count > -1 && (count) > (sortedPlayers.Count -4); count--)
			{
					// Each entry starts offset by (200, 200) and 20 larger, then eases to no
					// offset and size 0 over 0.2 seconds after a delay of index seconds, so places
					// appear one second apart.
					EndResultPositions.Add(new PositionInfo(
										Quadratic.EaseOut,
										new Vector2(200, 200),
										Vector2.Zero,
										20,
										0, index, .2f));
				index++;
			}

		}
		#region EndResults
        /// <summary>
        /// Draws end game stuff.
        /// </summary>
		protected virtual void DrawEndResult(SpriteBatch sb)
		{
			//Bottom black gradient
			Rectangle srcGradientTop = new Rectangle(0, 50, screenWidth, 50);
			// Anchor for the first row; each shown row moves it 100 pixels down.
			Vector2 piviot = new Vector2(450, 200);

			// Walks the same players in the same order as InitializeEndGamePositions, so index
			// selects the matching tween; rows whose tween has not started are skipped but index
			// still advances.
			for (int index = 0, count = sortedPlayers.Count - 1; count > -1 && (count) > (sortedPlayers.Count - 4); count--)
			{
				if (EndResultPositions[index].Start)
				{
					PlayerData player = sortedPlayers[count];
					// The argument reduces to Count - count, so the last entry gets 1, matching
					// GetRank.
					string rank = RankHelper.Rank(sortedPlayers.Count - (count + 1)+ 1);

					Vector2 size = Bigfont.MeasureString(rank);

					Vector2 RankPosition = piviot + EndResultPositions[index].CurrentPosition;

					// First place starts from 0.7 and others from 0.5; CurrentSize adds 20 at the
					// start of a tween and shrinks to 0, so the text zooms in.
					float scale = .7f;
					if (index != 0)
						scale = .5f;

					scale += EndResultPositions[index].CurrentSize;
					// Right-aligns the rank text on the anchor and centres it vertically at the
					// current scale.
					RankPosition.X -= (size.X * scale);
					RankPosition.Y -= (size.Y / 2) * scale;
					sb.DrawString(Bigfont, rank, RankPosition, new Color(1, 1, 1, endResultAlphaValue), 0, Vector2.Zero, scale, SpriteEffects.None, 1f);

					Vector2 gamertagPosition = piviot;
					gamertagPosition.X += 20;
					// Keeps the fade alpha but takes its RGB from forecolor: red for first place,
					// dark red for the others.
					Color backcolor = new Color(1, 1, 1, endResultAlphaValue);
					Color forecolor = Color.DarkRed;
					//Top player
					if (index == 0)
					{
						forecolor = Color.Red;
					}
					backcolor.R = forecolor.R;
					backcolor.G = forecolor.G;
					backcolor.B = forecolor.B;

					float scale2 = .6f + EndResultPositions[index].CurrentSize;
					size = Bigfont.MeasureString(player.GamerTag);
					// Centres the gamer tag vertically on the anchor at its own scale.
					gamertagPosition.Y -= (size.Y * scale2) / 2;

					//Record the position of the top player
					if (index == 0)
						FlarPosition = gamertagPosition + new Vector2(1, 1) * scale2;
						
					sb.DrawString(Bigfont, player.GamerTag, gamertagPosition, backcolor, 0, Vector2.Zero, scale2, SpriteEffects.None, 1f);

					// Once a tween passes half its run time (0.1 s here) a cue and one score
					// particle effect fire; FinishCheck stops them repeating on later frames.
					if (EndResultPositions[index].ElapsedTime > EndResultPositions[index].EndTime / 2 && !EndResultPositions[index].FinishCheck)
					{
						GlobalShare.AudioEngine.PlayCue(SoundEffects.HUD_Match_Scoring);
						EndResultPositions[index].FinishCheck = true;
						ParticleEffect p = GlobalShare.ParticleEffectManager1.GetParticleEffect(ParticleEffectType.ScoreParticle);

						p.Reset();
						p.Active = true;
						p.Position = piviot + new Vector2(100, 0);
						ParticleEffects.Add(p);
					}

					// Moves the anchor to the next place's row.
					piviot.Y += 100;
				}

				index++;
			}
		}
#endregion EndResults

		/// <summary>
		/// Draws game state. Draw me please.
		/// </summary>
		/// <param name="matchOver">Shows end game results when true.</param>
		/// <param name="sb">allows draw</param>
		public virtual void DrawBoard(bool matchOver, SpriteBatch sb, Rectangle bar)
		{
			//Draw game type text
			sb.DrawString(font, StringGameType, new Vector2(gameTypeX, bar.Y - 67), Color.White, 0, Vector2.Zero, gameTypeScale, SpriteEffects.None, 1);

			//Draw Score Limit text
			sb.DrawString(font, scoreLimitString, new Vector2(scoreLimitX, bar.Y - 5), Color.Black, 0, Vector2.Zero, .65f, SpriteEffects.None, 1);

			// The table starts 398 pixels left of the screen centre, 150 pixels down.
			Vector2 pos = new Vector2(screenWidth / 2 - 398, 150);
			DrawBoard(sb, sortedPlayers, Team.None, ref pos, matchOver);
		}
		/// <summary>
		/// Draws player board
		/// </summary>
		protected void DrawBoard(SpriteBatch sb, List<PlayerData> list, Team team, ref Vector2 basePosition, bool matchOver)
		{
			// Column positions are fixed offsets from basePosition; basePosition is passed by ref
			// and left at the row below the table.
			Vector2 namePosition = new Vector2(basePosition.X + 74, basePosition.Y + FontOrigin.Y / 2);
			Vector2 scorePosition = new Vector2(basePosition.X + 500, basePosition.Y + FontOrigin.Y / 2);
			Vector2 deathsPosition = new Vector2(basePosition.X + 620, scorePosition.Y);
			Vector2 teamPosition = new Vector2(basePosition.X + 20, basePosition.Y + 30);
			Vector2 indicatorPosition = new Vector2(basePosition.X + 735, scorePosition.Y + 12);

			Rectangle teamColor = new Rectangle((int)basePosition.X + 19, (int)basePosition.Y + 32, 741, 29);
			// Translucent white header strip behind the column captions.
			GraphicUtil.DrawRectangle(sb, teamColor, new Color(1, 1, 1, .5f));

			int firstScore = 0;

			Color top;
			Color topColor = new Color(0, 0, 0);
			Color bottomColor;

			// The team picks the row colour and logo; the public DrawBoard always passes
			// Team.None, which gives steel blue and no logo.
			if (team == Team.Red)
			{
				top = ColorScheme.RedTeamColor;
				Vector2 the = teamPosition; the.X += 25;
				the.Y += 15;
				RedTeamLogoSmall.Draw(sb, the);
				top.A = 120;
			}
			else if (team == Team.Green)
			{
				top = ColorScheme.GreenTeamColor;
				Vector2 the = teamPosition; the.X += 25;
				the.Y += 15;
				GreenTeamLogoSmall.Draw(sb, the);
				top.A = 120;
			}
			else
			{
				top = Color.SteelBlue;
				top.A = 120;
			}

			Vector2 pivot = new Vector2(0, 15);

			// Deathmatch shows the "Player" caption; other game types show the team score in its
			// place.
			if (world.GameType == GameType.Deathmatch)
			{
				sb.DrawString(smallFont, playerString, new Vector2(namePosition.X + 15, namePosition.Y + pivot.Y - 9), topColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
			}
			else
			{
				// Reuses the shared builder, overwriting any text ScoreTilFirst left in it.
				StringBuilder1.Remove(0, StringBuilder1.Length);
				Utility.AppendWithoutGarbage(StringBuilder1,  RulesEngine.GetScore(team));
				sb.DrawString(font, StringBuilder1, new Vector2(namePosition.X + 15, namePosition.Y + pivot.Y - 15), topColor, 0, Vector2.Zero, .78f, SpriteEffects.None, 1);
			}

			sb.DrawString(smallFont, killsString, new Vector2(scorePosition.X + 50, scorePosition.Y + pivot.Y - 9), topColor, 0, KillsOrigin, 1, SpriteEffects.None, 1);
			sb.DrawString(smallFont, deathString, new Vector2(deathsPosition.X + 84, deathsPosition.Y + pivot.Y - 9), topColor, 0, DeathsOrigin, 1, SpriteEffects.None, 1);

			namePosition.X += 18f;

			namePosition.Y += 40;

			scorePosition.Y += 40;
			deathsPosition.Y += 40;
			indicatorPosition.Y += 48;
			firstScore = 0;
			if (list.Count > 0)
				firstScore = list[list.Count - 1].Soldier.Score;

			pivot.Y = 3;

			//Black panel behind players
			Rectangle rect = new Rectangle((int)basePosition.X + 19, (int)scorePosition.Y + 2, 742, 162);
			// Deathmatch doubles the dark panel from 162 to 324 pixels tall.
			if (GlobalShare.world.GameType == GameType.Deathmatch)
			{
				rect.Height += 162;
			}
			
			GraphicUtil.DrawRectangle(sb, rect, new Color(0, 0, 0, .4f));

			// Iterates from the end so the leader is drawn in the top row.
			for (int i = list.Count - 1; i > -1; i--)
			{
				Rectangle panelRect = new Rectangle((int)basePosition.X + 20, (int)scorePosition.Y + 8, 740, 30);

				GraphicUtil.DrawRectangle(sb, panelRect, top);

				bottomColor = new Color(217, 217, 217);
				
				//THis is our local player, show slightly different coloring
				if (list[i].Soldier.IsLocal)
					bottomColor = Color.Orange;

				// Only non-bot players get the rank badge and its number.
				if (list[i].Soldier.IsBot == false)
				{
					GraphicUtil.DrawRank(sb, new Vector2(namePosition.X - 54, namePosition.Y + 20),list[i].Rank);
					GraphicUtil.Buttonbuilder.Clear();
					Utility.AppendWithoutGarbage(GraphicUtil.Buttonbuilder, list[i].Rank);
					Color c2 = new Color(.8f,.8f,.8f,1f);
					sb.DrawString(font, GraphicUtil.Buttonbuilder, new Vector2(namePosition.X - 43, namePosition.Y + 5), c2, 0, Vector2.Zero, .45f, SpriteEffects.None, 1);


				}

				Color color = new Color(230, 230, 230);
				
				// A name is greyed when its soldier is inactive or has life below 1.
				if (!(list[i].Soldier != null && list[i].Soldier.Active) || list[i].Soldier.Life < 1)
				{
					
					color = new Color(140, 140, 140);
				}

				sb.DrawString(font, list[i].GamerTag, namePosition, color, 0, Vector2.Zero, .6f, SpriteEffects.None, 1);


				sb.DrawString(font, list[i].ScoreText, scorePosition + pivot, bottomColor, 0, Vector2.Zero, .5f, SpriteEffects.None, 1);
				sb.DrawString(font, list[i].Deaths, deathsPosition + pivot, bottomColor, 0, Vector2.Zero, .5f, SpriteEffects.None, 1);
					//draw latency grey
					if (world.WorldType == WorldType.MultiPlayer)
					{
						Color LatencyLaterColor = new Color(0, 0, 0, .3f);
						Latency.Draw(sb, indicatorPosition + pivot, LatencyLaterColor, 0, 1.5f);

						// Latency as a share of 500 scaled to the sprite width; the bar width
						// shrinks as latency grows. If the source width is 15, a latency of 250
						// gives 7.5, truncated to 7, so the bar is 8 wide, and 500 gives 0.
						float latencyalpha = list[i].Soldier.Latency / 500f * Latency.SourceRect.Width;

						Rectangle latencyrect = Latency.SourceRect;
						latencyrect.Width = 15 - (int)(((int)latencyalpha / 3.75f * (3.75f)));

						Latency.Draw(sb, indicatorPosition + pivot, latencyrect, bottomColor, 1.5f);

					}
				
				//Draw Skull
				if (list[i].Soldier.Life <= 0)
				{
					// The skull sits just left of the name, centred on the row's panel.
					skullTexture.Draw(sb, new Vector2(namePosition.X - skullTexture.Texture.Width, panelRect.Center.Y), Color.White, 0f, .7f);
				}

				// Every column moves down by the same row height.
				namePosition.Y += FontOrigin.Y + 4;
				scorePosition.Y += FontOrigin.Y + 4;
				deathsPosition.Y += FontOrigin.Y + 4;

				indicatorPosition.Y += FontOrigin.Y + 4;
			}

			//Where the Y is when we are done with writing.
			basePosition.Y = namePosition.Y;
		}

        /// <summary>
        /// Main Draw
        /// </summary>
		public virtual void Draw(SpriteBatch sb)
		{
			// Draws while the board is visible or while an end sequence is running.
			if (!EndGame)
				if (!Visible)
					return;

			// EndResults returns false while the top three are shown, which hides the normal board
			// until the hold timer runs out.
			if (EndResults(sb))
			{
				//Just to show a diffrence in scores on sides
				Rectangle teamColor = new Rectangle(0, 114, screenWidth, 38);
				GraphicUtil.DrawRectangle(sb, teamColor, new Color(1, 1, 1, .2f));

				teamColor = new Rectangle(0, 115, screenWidth, 38);
				GraphicUtil.DrawRectangle(sb, teamColor, new Color(1, 1, 1, .5f));

				// Only timed matches show a clock.
				if (world.MaxTime != float.MaxValue)
				{
					// Example: a limit of 600 with 475 elapsed leaves 125 seconds, drawn as
					// "2:05".
					TimeSpan t = TimeSpan.FromSeconds(world.MaxTime - world.TotalElapsedTime);

					if (showEndResults == false)
					{
						if (GlobalShare.world.SuddenDeath == false)
						{
							StringBuilder1.Remove(0, StringBuilder1.Length);
							Utility.AppendWithoutGarbage(StringBuilder1, t.Minutes);
							StringBuilder1.Append(':');
							// Pads single-digit seconds to two digits.
							if (t.Seconds < 10)
								StringBuilder1.Append('0');
							Utility.AppendWithoutGarbage(StringBuilder1, t.Seconds);
							sb.DrawString(font, StringBuilder1, new Vector2(257, teamColor.Y - 12), Color.Black, 0, Vector2.Zero, .85f, SpriteEffects.None, 1);
						}
						else
						{
							sb.DrawString(font, suddenDeath, new Vector2(257, teamColor.Y - 9), Color.Black, 0, Vector2.Zero, .75f, SpriteEffects.None, 1);

						}
					}

				}

				DrawBoard(showEndResults, sb, teamColor);
			}

			// Particles are drawn on top of the board during the end sequence.
			if (EndGame)
			{
				for (int i = 0; i < ParticleEffects.Count; i++)
				{
					ParticleEffects[i].Draw(sb, 0);
				}
			}
		}

        /// <summary>
        /// Additive layer on board to draw flares. Screen must be en additive mode.
        /// </summary>
		public virtual void DrawAdditive(SpriteBatch sb)
		{
			// The caller must have the batch in additive mode; the flare sits at the leader's
			// recorded name position plus (5, 10).
			if (!EndGame)
				return;

			if (!HideEndResults)
			{
				Vector2 flarpo = new Vector2(5, 10);
				Flare.Draw(sb, FlarPosition + flarpo, new Color(1,1,1,.5f), flareRotation);
				flareRotation += .001f;
				if (flareRotation > 3.14f)
					flareRotation = 0;
			}
		}

		/// <summary>
		/// Advances a fixed 0.0167 per call rather than real elapsed time, so the timers count draw
		/// calls: the fade ends after about 60 calls and the hold lasts about 240 more, with
		/// TimeForRank at 4.
		/// </summary>
		private bool EndResults(SpriteBatch sb)
		{
			if (showEndResults)
			{
				elaphsedRankTime += .0167f;
				if (!EndResultsVisible)
				{
					// Eases alpha from 0 to 1 over a duration of 1, then restarts the timer for
					// the hold phase.
					endResultAlphaValue = Linear.EaseIn(elaphsedRankTime, 0, 1, 1);
					if (endResultAlphaValue >= 1)
					{
						EndResultsVisible = true;
						elaphsedRankTime = 0;
					}
				}
				else
				{

					if (!HideEndResults)
					{
						if (elaphsedRankTime >= TimeForRank)
						{
							HideEndResults = true;
							elaphsedRankTime = 0;
						}
					}

					
				}

				Rectangle bottom = new Rectangle(0, 0, screenWidth, screenHeight);
				// The backdrop follows the fade but never darkens past 0.5 alpha.
				if (endResultAlphaValue < .5f)
					GraphicUtil.DrawRectangle(sb, bottom, new Color(0f, 0f, 0f, endResultAlphaValue));
				else
					GraphicUtil.DrawRectangle(sb, bottom, new Color(0f, 0f, 0f, .5f));

				if (!HideEndResults)
					DrawEndResult(sb);

				// Becomes true once the hold has ended, letting Draw show the board again.
				return HideEndResults;
			}
			else
				return true;
		}
		#endregion endresult
		#region IDisposable Members

		/// <summary>
		/// Only drops references to the world and session; loaded fonts and sprites are not
		/// released here.
		/// </summary>
		public void Dispose()
		{
			world = null;
			networkSession = null;
		}

		#endregion

		#region Helper Class

		/// <summary>
		/// A delayed tween: ElapsedTime first counts toward DelayStart, then restarts at 0 and
		/// eases position and size over EndTime. Example: delay 1 and total 0.2 start after one
		/// second and finish 0.2 seconds later.
		/// </summary>
		public class PositionInfo
		{
			public Vector2 CurrentPosition;
			public float CurrentSize;
			
			public bool Finished;
			public bool Start;
			public float ElapsedTime;
			public float EndTime;

			Vector2 DiffrencePosition;
			Vector2 StartPosition;

			float DiffrenceSize;
			float StartSize;
			TweeningFunction Function;
			float DelayStart;
			public bool FinishCheck = false;

			public PositionInfo(TweeningFunction function, Vector2 startPosition, Vector2 endPosition, float startSize, float endSize, float delayStart, float totalTime)
			{
				// Combining with the null field leaves just the given function.
				Function += function;
				StartPosition = startPosition;
				StartSize = startSize;
				CurrentSize = startSize;
				CurrentPosition = startPosition;
				EndTime = totalTime;
				DelayStart = delayStart;

				// Stored as differences because the tween functions take a start value and a
				// change.
				DiffrencePosition = endPosition - StartPosition;
				DiffrenceSize = endSize - StartSize;
			}

			public void Update(float Elapsed)
			{
				// Keeps counting after Finished, so the EndTime / 2 check in DrawEndResult still
				// passes for finished entries.
				ElapsedTime += Elapsed;
				if (!Finished)
				{
					if (Start)
					{
						if (ElapsedTime >= EndTime)
						{
							Finished = true;
							return;
						}

						CurrentPosition.X = Function(ElapsedTime, StartPosition.X, DiffrencePosition.X, EndTime);
						CurrentPosition.Y = Function(ElapsedTime, StartPosition.Y, DiffrencePosition.Y, EndTime);
						CurrentSize = Function(ElapsedTime, StartSize, DiffrenceSize, EndTime);
					}
					else
					{
						// The delay must be exceeded, not just reached, before easing starts.
						if (ElapsedTime > DelayStart)
						{
							Start = true;
							ElapsedTime = 0;
						}
					}
				}
			}

			/// <summary>
			/// Returns the tween to its waiting state; CurrentPosition and CurrentSize keep their
			/// last values.
			/// </summary>
			public void Reset()
			{
				Start = false;
				ElapsedTime = 0;
				Finished = false;
				FinishCheck = false;
			}
		}
		#endregion Helper Class
	}
}

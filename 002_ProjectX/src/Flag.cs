/*
 * A capture-the-flag flag that owns a physics body with a rectangular hitbox and a sprite-sheet
 * wave animation. Each frame Update moves it according to State: it follows the carrier, or rises
 * and then falls after a drop until a raycast finds ground. UpdateHostState turns soldier contacts
 * and capture conditions into changes. For bots it applies them at once; for humans it writes a
 * packet through World.PacketWriter and parks the flag in Transitioning. ReadFlagData and
 * ReadFlagDataInProgress decode those packets, map the gamer index to PlayerData and call Pickup,
 * Drop, Return or Score, which share MoveToBase and Drop(Vector2).
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Discord.SkeletalAnimation;
using Discord.Collisions;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using ProjectX.Gameplay.Soldier;

namespace ProjectX
{
	/// <summary>
	/// Transitioning is matched by no branch of Update's movement, Draw or UpdateHostState, so
	/// while in it the flag is neither moved, drawn nor rechecked.
	/// </summary>
	public class Flag : Audio.IAudioEmitter, IDisposable
	{
		public FlagBase Base;
		public Body Body;
		/// <summary>
		/// Set only by Pickup and cleared by MoveToBase and Drop; Update, Draw and UpdateHostState
		/// dereference it whenever State is EnRoute.
		/// </summary>
		public Soldier Carrier;
		public FlagState State;
		public Team Team;
		public World World;
		
		private Color color;
		private Polygon hitbox;
		private Texture2D texturePole;
		private Texture2D textureFlag;

		private int animationCurrentFrame;
		/// <summary>
		/// Counts frames across all rows, while animationCurrentFrame is only the column within the
		/// current row.
		/// </summary>
		private int animationFramesDone;
		private int animationCurrentRow;
		private float animationElapsedTime;
		/// <summary>
		/// The constructor replaces this with 0.012 s, and the first completed cycle in Update
		/// switches it to 0.05 s.
		/// </summary>
		private float animationFrameTime = 0.1f;

		private Rectangle animationSourceRect;
		/// <summary>
		/// Still holds this default when origin is computed, so origin is (32, 22) for both teams.
		/// </summary>
		private Rectangle animationFrameSize = new Rectangle(0, 0, 65, 44);

		private int animationMaxFrames = 28;
		private int framesPerRow = 6;

		/// <summary>
		/// True during the first phase after a drop, while the flag rises until it is more than 60
		/// units above dropStartPosition.
		/// </summary>
		private bool dropFlyUp;
		private Vector2 dropStartPosition;
		private bool onGround;
		private Vector2 origin;
		private Vector2 position;
		/// <summary>
		/// Set only by MoveToBase and cleared by a pickup; chooses the stolen cue over the plain
		/// pickup cue.
		/// </summary>
		private bool atBase;
		private float halfHeight;

		public Flag(World world, Team team, FlagBase flagBase)
		{
			World = world;
			Team = team;
			Base = flagBase;
			texturePole = GlobalShare.SharedContent.Load<Texture2D>("Textures/Entity/flagPole");
			color = (Team == Team.Red ? ColorScheme.RedTeamColor : ColorScheme.GreenTeamColor);

			origin = new Vector2(animationFrameSize.Width / 2, animationFrameSize.Height / 2);

			if(team == Team.Red)
			{
				textureFlag = GlobalShare.SharedContent.Load<Texture2D>("Textures/Entity/redflag");
				animationFrameSize = new Rectangle(0, 0, 79, 41);
				animationMaxFrames = 39;
				framesPerRow = 6;
				animationCurrentRow = 0;
				animationFrameTime = 0.012f;
			}
			else
			{
				textureFlag = GlobalShare.SharedContent.Load<Texture2D>("Textures/Entity/greenflag");
				animationFrameSize = new Rectangle(0, 0, 80, 45);
				animationMaxFrames = 39;
				framesPerRow = 6;
				animationCurrentRow = 0;
				animationFrameTime = 0.012f;
			}

			// Half the pole texture height; it sizes the hitbox and the length of the ground ray.
			halfHeight = texturePole.Height / 2f;

			Body = new Body();
			Body.Tag = this;
			// A 16-unit-wide box as tall as the pole and centred on Position, matching the pole
			// sprite, which is drawn with its centre as origin.
			List<Vector2> verticies = new List<Vector2>();
			verticies.Add(new Vector2(-8, -halfHeight));
			verticies.Add(new Vector2( 8, -halfHeight));
			verticies.Add(new Vector2( 8,  halfHeight));
			verticies.Add(new Vector2(-8,  halfHeight));
			
			hitbox = Body.SetPolygon(verticies);
			hitbox.Type = CollisionCatagory.Cat8;
			hitbox.CollidesWith = CollisionCatagory.Cat1 | CollisionCatagory.Cat3;
			
			// Leaves the new flag in MovingToBase, 65 units above its base.
			MoveToBase();
		}

		public Vector2 Position
		{
			get { return position; }
			// Moves and re-syncs the body too, so the hitbox stays aligned; assigning the field
			// position directly would leave the body behind.
			set
			{
				position = value;

				Body.SetPosition(position);
				Body.SyncPolygons();
			}
		}

		void MoveToBase()
		{
			atBase = true;
			// Empties the contact list so that UpdateHostState, which walks it, finds no contact
			// left over from the previous position.
			Body.GetContactList().Clear();
			State = FlagState.MovingToBase;
			Carrier = null;
			Position = new Vector2(Base.Position.X, Base.Position.Y - 65);
		}
		
		public void Update(float elapsedTime)
		{
			if(State == FlagState.MovingToBase)
			{
				// MovingToBase lasts exactly one Update before becoming Flying; Draw and
				// UpdateHostState treat the two alike.
				State = FlagState.Flying;
			}
			else if(State == FlagState.EnRoute)
			{
				Position = Carrier.Position;
			}
			else if(State == FlagState.Dropped)
			{
				if(!onGround)
				{
					if(dropFlyUp)
					{
						// Moves by Settings.Gravity per call, not scaled by elapsedTime. If
						// Gravity were 5, the rise would stop on the 13th call, once the gap
						// reaches 65 and so exceeds 60.
						Position = new Vector2(Position.X, position.Y-Settings.Gravity);

						if((dropStartPosition.Y - Position.Y) > 60) 
							dropFlyUp = false;
					}
					else
					{
						Position = new Vector2(Position.X, position.Y + Settings.Gravity);

						UpdateIsOnGround();
					}
				}
			}

			animationElapsedTime += elapsedTime;
			// Advances at most one frame per call; the timer resets to zero rather than
			// subtracting, so leftover time is discarded.
			if (animationElapsedTime >= animationFrameTime)
			{
				animationCurrentFrame++;
				animationFramesDone++;

				// With 39 as the maximum, the cycle restarts after 38 advances, back at column 0
				// of row 0.
				if (animationFramesDone >= animationMaxFrames - 1)
				{
					animationFrameTime = 0.05f;
					animationCurrentFrame = 0;
					animationFramesDone = 0;
					animationCurrentRow = 0;
				}

				// Six columns per row, so frame n sits at column n % 6 and row n / 6.
				if (animationCurrentFrame >= framesPerRow)
				{
					animationCurrentFrame = 0;
					animationCurrentRow++;
				}

				// For example, frame 14 of the red sheet is column 2, row 2, giving a source
				// rectangle at (158, 82), sized 79 by 41.
				animationSourceRect.X = animationCurrentFrame * animationFrameSize.Width;
				animationSourceRect.Y = animationCurrentRow * animationFrameSize.Height;
				animationSourceRect.Width = animationFrameSize.Width;
				animationSourceRect.Height = animationFrameSize.Height;

				animationElapsedTime = 0.0f;
			}

			Body.SyncPolygons();
		}

		/// <summary>
		/// Casts a ray from the flag's centre down to the pole's bottom, shifted one unit in X. It
		/// skips the flag's own polygon and only tests Cat13 and Cat1.
		/// </summary>
		public void UpdateIsOnGround()
		{
			// use raycast to check for contact with the ground
			float traction = 0.0f;
			Vector2 normal = new Vector2();

			Vector2 tmp = new Vector2(Position.X, Position.Y);
			Segment segment = new Segment();
			segment.P1 = tmp;
			segment.P2 = new Vector2(tmp.X + 1, tmp.Y+halfHeight);

			var hit = GlobalShare.CollisionEngine.RaycastOne(segment, out traction, out normal, Body.Polygons[0], 
			                                                   CollisionCatagory.Cat13 | CollisionCatagory.Cat1);

			// traction is the hit's fraction along the segment, so this interpolates the world hit
			// point.
			Vector2 hitPosition = (1 - traction) * segment.P1 + traction * segment.P2;
			
			if(hit != null)
			{
				// Example: Y = 100 and halfHeight = 50, with a hit at traction 0.6, gives hitY =
				// 130. The bottom sits at 150, so Y becomes 80 and the bottom rests at 130.
				onGround = true;
				// Lifts Y by the gap between the pole's bottom and the hit point, so the pole rests
				// on the ground, and stops further falling.
				Position = new Vector2(Position.X, Position.Y - (((Position.Y+halfHeight) - hitPosition.Y)));
			}
		}

		/// <summary>
		/// Reads what the Send methods write after their Flag and team bytes: a type byte, a gamer
		/// index byte, and for Drop a packed position. Alerts and sounds are enabled, and unknown
		/// types are ignored.
		/// </summary>
		public void ReadFlagData(PacketReader reader)
		{
			FlagPacketTypes packetType = (FlagPacketTypes)reader.ReadByte();

			switch(packetType)
			{
				case FlagPacketTypes.Pickup:
					int gamerIndex = reader.ReadByte();
					Pickup(gamerIndex, true);
					break;
				case FlagPacketTypes.Drop:
					int gamerindex = reader.ReadByte();
					HalfVector2 hv = new HalfVector2();
					// The position arrives as two half-precision floats, so large coordinates come
					// back rounded.
					hv.PackedValue = reader.ReadUInt32();
					Drop(gamerindex, hv.ToVector2(), true);
					break;
				case FlagPacketTypes.Return:
					int gindex = reader.ReadByte();
					Return(gindex, true);
					break;
				case FlagPacketTypes.Score:
					int index = reader.ReadByte();
					Score(index);
					break;
			}
		}

		/// <summary>
		/// Same layout, but it handles only Pickup and Drop and always passes events false, so no
		/// alerts or sounds play. Other types read nothing further.
		/// </summary>
		public void ReadFlagDataInProgress(System.IO.BinaryReader binaryReader)
		{
			FlagPacketTypes packetType = (FlagPacketTypes)binaryReader.ReadByte();
			
			switch(packetType)
			{
				case FlagPacketTypes.Pickup:
					int gamerIndex = binaryReader.ReadByte();
					Pickup(gamerIndex, false);
					break;
				case FlagPacketTypes.Drop:
					int gamerindex = binaryReader.ReadByte();
					HalfVector2 hv = new HalfVector2();
					hv.PackedValue = binaryReader.ReadUInt32();
					Drop(gamerindex, hv.ToVector2(), false);
					break;
			}
		}

		public void Draw(SpriteBatch sb, float elapsed)
		{
			Vector2 offset = new Vector2(0, -60);
			
			if(State == FlagState.MovingToBase || State == FlagState.Flying || State == FlagState.Dropped)
			{
				// Pole is centred on Position; the flag's top-left corner sits 60 units above it.
				sb.Draw(texturePole, Position, null, Color.White, 0, 
				        new Vector2(texturePole.Width/2, texturePole.Height/2), 1, SpriteEffects.None, 1);
				
				sb.Draw(textureFlag, position+offset, animationSourceRect, Color.White);
			}
			else if(State == FlagState.EnRoute)
			{
				Vector2 poleOffset = new Vector2(10, -12);
				offset.X = 45;
				offset.Y = -50;
				SpriteEffects effect = SpriteEffects.None;

				// Tilts with the carrier's root bone. Facing right mirrors both offsets and the
				// sprite and negates the angle.
				float rotation = 0.15f + -Carrier.Skeleton.RootBone.Rotation;
				
				if(Carrier.FacingDirection == Facing.Right)
				{
					effect = SpriteEffects.FlipHorizontally;
					poleOffset.X = -poleOffset.X;
					offset.X = -offset.X;

					rotation = -rotation;
				}
				
				// Only the flag offset is rotated, keeping the cloth at the pole top as the body
				// leans; the pole offset stays fixed.
				offset = Vector2.Transform(offset, Matrix.CreateRotationZ(rotation));
				
				// draw pole
				sb.Draw(texturePole, Position + poleOffset+Carrier.Skeleton.RootBone.PositionOffset, 
				        null, Color.White, rotation, new Vector2(texturePole.Width/2, texturePole.Height/2), 1, 
				        SpriteEffects.None, 1);
				
				// draw flag
				sb.Draw(textureFlag, Position + offset+Carrier.Skeleton.RootBone.PositionOffset, 
				        animationSourceRect, Color.White, rotation, 
				        new Vector2(animationSourceRect.Width/2, animationSourceRect.Height/2), 1, effect, 1);
			}
		}
		
		public void DrawAddative(SpriteBatch sb)
		{
		}

		public void UpdateHostState(Flag oppositionFlag)
		{
			if(State == FlagState.MovingToBase || State == FlagState.Flying || State == FlagState.Dropped)
			{
				// Each contact is rechecked with SAT, and the first live soldier that qualifies
				// ends the call.
				LinkedListNode<ContactEdge> node = Body.GetContactList().First;
				while(node != null)
				{
					Polygon otherPoly = node.Value.Poly;
					PolygonCollisionResult result = SAT.PolygonCollision(Body.Polygons[0], otherPoly, Vector2.Zero);

					if(result.Intersect || result.WillIntersect)
					{
						// Cat3 is the soldier hitbox category.
						if(otherPoly.Type == CollisionCatagory.Cat3)  // soldier hitbox category
						{
							Soldier s = otherPoly._body.Tag as Soldier;

							if(!s.Active || s.Life < 1) {
								node = node.Next;
								continue;
							}

							// An enemy takes the flag in any of these states, including at base; a
							// teammate only returns it once Dropped, and touching it at base does
							// nothing.
							if(s.PlayerData.Team != Team) // enemy soldier
							{
								SendPickup(s.PlayerData);
								return;
							}
							else if(State == FlagState.Dropped)
							{
								SendReturn(s.PlayerData);
								return;
							}
						}
					}

					node = node.Next;
				}
			}
			else if(State == FlagState.EnRoute)
			{
				// Flying is reached only through MovingToBase and ends on pickup or drop, so
				// capturing requires the passed flag to be sitting at its base.
				if(oppositionFlag.State == FlagState.Flying)
				{
					if(Carrier.StandingBody != null &&
					   Carrier.StandingBody.Polygons[0].Type == CollisionCatagory.Cat7)
					{
						FlagBase fb = Carrier.StandingBody.Tag as FlagBase;
						
						if(fb.Team == Carrier.PlayerData.Team)
						{
							SendScore(Carrier.PlayerData);
							return;
						}
					}
				}

				// Checked after the capture test, which returns early when it scores.
				if(!Carrier.Active)
				{
					SendDrop(Carrier.PlayerData, Carrier.Position);
				}
			}
		}

		void SendPickup(PlayerData playerData)
		{
			// Bots are applied locally at once with alerts. For humans, the packet goes out
			// reliable and in order, and Transitioning stops this flag from resending next frame.
			if(playerData.Soldier.IsBot)
			{
				Pickup(playerData, true);
				return;
			}

			LocalNetworkGamer gamer = World.NetworkSession.Host as LocalNetworkGamer;
			
			World.PacketWriter.Write((byte)World.PacketTypes.Flag);
			World.PacketWriter.Write((byte)Team);
			World.PacketWriter.Write((byte)FlagPacketTypes.Pickup);
			// One byte, matching ReadByte on the reading side, which range-checks it against
			// AllGamers.
			World.PacketWriter.Write((byte)World.GetPlayerIndex(playerData));
			gamer.SendData(World.PacketWriter, SendDataOptions.ReliableInOrder);
			
			State = FlagState.Transitioning;
		}

		void SendReturn(PlayerData playerData)
		{
			if(playerData.Soldier.IsBot)
			{
				Return(playerData, true);
				return;
			}
			
			LocalNetworkGamer gamer = World.NetworkSession.Host as LocalNetworkGamer;
			
			World.PacketWriter.Write((byte)World.PacketTypes.Flag);
			World.PacketWriter.Write((byte)Team);
			World.PacketWriter.Write((byte)FlagPacketTypes.Return);
			World.PacketWriter.Write((byte)World.GetPlayerIndex(playerData));
			gamer.SendData(World.PacketWriter, SendDataOptions.ReliableInOrder);
			
			State = FlagState.Transitioning;
		}

		void SendDrop(PlayerData playerData, Vector2 dropPosition)
		{
			if(playerData.Soldier.IsBot)
			{
				Drop(playerData, dropPosition, true);
				return;
			}
			
			// Packs the drop position into the uint32 that ReadFlagData unpacks.
			HalfVector2 hv = new HalfVector2(dropPosition);
			LocalNetworkGamer gamer = World.NetworkSession.Host as LocalNetworkGamer;

			World.PacketWriter.Write((byte)World.PacketTypes.Flag);
			World.PacketWriter.Write((byte)Team);
			World.PacketWriter.Write((byte)FlagPacketTypes.Drop);
			World.PacketWriter.Write((byte)World.GetPlayerIndex(playerData));
			World.PacketWriter.Write(hv.PackedValue);
			gamer.SendData(World.PacketWriter, SendDataOptions.ReliableInOrder);
			
			State = FlagState.Transitioning;
		}

		void SendScore(PlayerData playerData)
		{
			if(playerData.Soldier.IsBot)
			{
				Score(playerData);
				return;
			}

			LocalNetworkGamer gamer = World.NetworkSession.Host as LocalNetworkGamer;

			World.PacketWriter.Write((byte)World.PacketTypes.Flag);
			World.PacketWriter.Write((byte)Team);
			World.PacketWriter.Write((byte)FlagPacketTypes.Score);
			World.PacketWriter.Write((byte)World.GetPlayerIndex(playerData));
			gamer.SendData(World.PacketWriter, SendDataOptions.ReliableInOrder);
			
			// Unlike the other senders, it resets the flag to its base locally; points and alerts
			// for a human wait for the received packet.
			MoveToBase();
		}

		void Pickup(int playerIndex, bool events)
		{
			// Indexes outside AllGamers, and gamers whose Tag is not PlayerData, are ignored.
			if(playerIndex >= World.NetworkSession.AllGamers.Count || playerIndex < 0)
				return;

			PlayerData pd = World.NetworkSession.AllGamers[playerIndex].Tag as PlayerData;
			
			if(pd != null) Pickup(pd, events);
		}

		void Pickup(PlayerData playerData, bool events)
		{
			if(events)
			{
				if(atBase)
					GlobalShare.AudioEngine.PlayCue(SoundEffects.HUD_Flag_Stolen);
				else GlobalShare.AudioEngine.PlayCue(SoundEffects.HUD_Flag_Pickup);
			}

			State = FlagState.EnRoute;
			Carrier = playerData.Soldier;
			
			if(events) GlobalShare.HUD.AlertSystem.AddFlagAlert(Graphics.GUI.FlagAlert.FlagMessage.PickedUp, playerData);
			
			atBase = false;
		}

		void Return(int playerIndex, bool events)
		{
			if(playerIndex >= World.NetworkSession.AllGamers.Count || playerIndex < 0)
				return;

			PlayerData pd = World.NetworkSession.AllGamers[playerIndex].Tag as PlayerData;
			
			if(pd != null) Return(pd, events);
		}

		void Return(PlayerData playerData, bool events)
		{
			MoveToBase();
			
			if(events)
			{
				GlobalShare.HUD.AlertSystem.AddFlagAlert(Graphics.GUI.FlagAlert.FlagMessage.Returned, playerData);
				GlobalShare.AudioEngine.PlayCue(SoundEffects.HUD_Flag_Pickup);
			}
		}

		void Drop(int playerIndex, Vector2 position, bool events)
		{
			// Unlike Pickup, Return and Score, a bad index still drops the flag at the position,
			// just without alerts.
			if(playerIndex >= World.NetworkSession.AllGamers.Count || playerIndex < 0)
			{
				Drop(position);
				return;
			}

			PlayerData pd = World.NetworkSession.AllGamers[playerIndex].Tag as PlayerData;
			if(pd != null) Drop(pd, position, events);
		}

		void Drop(PlayerData playerData, Vector2 position, bool events)
		{
			Drop(position);

			if(events)
			{
				GlobalShare.HUD.AlertSystem.AddFlagAlert(Graphics.GUI.FlagAlert.FlagMessage.Dropped, playerData);
				GlobalShare.AudioEngine.PlayCue(SoundEffects.HUD_Flag_Drop);
			}
		}

		void Drop(Vector2 position)
		{
			State = FlagState.Dropped;
			Carrier = null;
			Position = position;
			// Starts the rise-then-fall sequence that Update runs until UpdateIsOnGround sets
			// onGround.
			dropFlyUp = true;
			onGround = false;
			dropStartPosition = position;
		}

		void Score(int playerIndex)
		{
			if(playerIndex >= World.NetworkSession.AllGamers.Count || playerIndex < 0)
				return;

			PlayerData pd = World.NetworkSession.AllGamers[playerIndex].Tag as PlayerData;
			
			if(pd != null) Score(pd);
		}

		void Score(PlayerData playerData)
		{
			MoveToBase();

			GlobalShare.HUD.AlertSystem.AddFlagAlert(Graphics.GUI.FlagAlert.FlagMessage.Captured, playerData);
			// The point goes to the scorer's team; the cue depends on whether that matches the
			// local player's team.
			Gameplay.RulesEngine.AddTeamPoint(playerData.Team);

			if(playerData.Team == GlobalShare.LocalPlayer.Team) GlobalShare.AudioEngine.PlayCue(SoundEffects.HUD_Flag_Capture);
			else GlobalShare.AudioEngine.PlayCue(SoundEffects.HUD_Flag_Capture_Opponent);

			if(playerData.Soldier != null && playerData.Soldier.IsLocal)
			{
				// Single player needs more than one AI soldier; otherwise the match must be public
				// or have more than one gamer. A private session with one gamer earns no stat or
				// XP.
				bool eligible = (World.WorldType == WorldType.SinglePlayer && World.AImanager.Soldiers.Count > 1) ||
				   	        (World.WorldType != WorldType.SinglePlayer && (!World.IsPrivate || World.NetworkSession.AllGamers.Count > 1));
				
				if(eligible)
				{
					playerData.MatchStats.FlagsCaptured++;
					// Awards 150 XP at the local player's soldier position.
					GlobalShare.world.XpTracker.AddXP(XPType.FlagCapture, 150, GlobalShare.LocalPlayer.Soldier.Position);
				}
			}
		}
		
		public void Dispose()
		{
			// Only drops references; the textures and Body are left untouched.
			World = null;
			Carrier = null;
		}
	}
}

/*
 * Simulates one soldier, whether local player, remote player or bot. Each frame it runs aim,
 * regeneration, wall and ladder checks, a downward ground probe and the state machine, then moves
 * Position by Velocity and carries the skeleton and the seven collision bodies along.
 * LoadCollisions must run before Initialize: it builds the bodies and the three class data sets
 * that SetClass switches between, and Initialize then spawns the soldier. Damage and Die change
 * Life, score and effects. The static shake fields drive a camera jitter that UpdateLocal adds to
 * the camera target, and those fields are shared by every instance.
 */
using System;
using System.Collections.Generic;
using Discord.Collisions;
using Discord.Graphics;
using Discord.Particles;
using Discord.SkeletalAnimation;
using static Discord.SkeletalAnimation.xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectX.Entity;
using ProjectX.Gameplay.Soldier.States;
using ProjectX.Weapons;
using Utility = Discord.Utility;

namespace ProjectX.Gameplay.Soldier
{
    /// <summary>
    /// Controls the characters movement, drawing and AI logic. This class is used for
    /// both the player and the AI.
    /// </summary>
    public class Soldier : ProjectX.Audio.IAudioEmitter
    {
        // The time the soldier has to wait before re-spawning after dying
		protected static float RespawnTimerOnDeath = 5;

		// how far down can we see
		protected static float RayOffset = -28;
		/// <summary>
		/// With HalfHeight 73, the ground ray starts 73 - 28 = 45 below Position and reaches 45 +
		/// 39 = 84 below it. Relative to the feet, it finds ground from 28 above them down to 11
		/// below them.
		/// </summary>
		protected static float RayLength = 22 + 17;

		/// <summary>
		/// Distance from Position down to the feet. Grounding sets Position.Y to the ray hit point
		/// minus this value.
		/// </summary>
		public static readonly int HalfHeight = 73;
		/// <summary>
		/// Horizontal reach of the ladder probe in IsTouchingLadder. It is tripled once the soldier
		/// is already on a ladder.
		/// </summary>
		public static readonly int LadderRayDist = 25;

		// is soldier active or not
		public bool Active;

		// this players aim vector
		public Vector2 AimVector;

		// this players attributes
		public SoldierAttributes Attributes;

		// draw bones
		public Bone BackBone;

		// This character's main body
		public Body Body;

		// Camera direcitona and position
		public CameraPosition CameraPosition;

		// Current slope of the terrain
		public float CurrentSlope;

		// was this soldier intialized?
		public bool Initialized;

		// Soldier bones
		public Bone Head;

		public Pack Pack;

		public SoldierInfoDisplay InfoDisplay;

		public SoldierInput Input;

		// the last network updates
		public SoldierInput NetworkInput;

		public SoldierInput LastNetworkInput;

		// is soldier a bot
		public bool IsBot;

		// is soldier the local player
		public bool IsLocal;

		public bool IsMovingOnIncline;

		public bool IsOnGround;

		public bool IsOnLadder;

		/// <summary>
		/// Ladder pop move
		/// </summary>
		public bool DoLadderPop;

		/// <summary>
		/// Last soldier damaged by
		/// </summary>
		public Soldier LastDamagedBy;

		public SoldierInput LastInput;

		// last velocity before current change on
		public Vector2 LastVelocity;

		/// <summary>
		/// Players latency
		/// </summary>
		public int Latency;

		// the hands
		public Bone LeftHand;

		/// <summary>
		/// Set to 100 on spawn and floored at 0 by Damage. Regeneration only raises it while it is
		/// below LifeRegenMax.
		/// </summary>
		public int Life;

		public float MiniMapAlphaValue;

		private PlayerData _playerData;

		public Bone RShoulder;
		public Discord.Collisions.Body _headBody;

		// bodies
		public Polygon _headHitbox;
		private Animation _idleAnimation;
		private bool _isSniping;

		private Body _lLowerLegBody;
		private Polygon _lLowerLegHitbox;
		private Bone _lLowerLegbone;
		private Body _lUpperLegBody;
		private Polygon _lUpperLegHitbox;
		private Bone _lUpperLegbone;
		private Polygon _lastRayHitPoly;
		private Body _rLowerLegBody;
		private Polygon _rLowerLegHitbox;
		private Bone _rLowerLegbone;
		private Body _rUpperLegBody;
		private Polygon _rUpperLegHitbox;
		private Bone _rUpperLegbone;
		private Body _lowerWaistBody;
		private Polygon _lowerWaistHitBox;

		/// <summary>
		/// Did this player win the round
		/// </summary>
		public bool IsWinner;

		private Vector2 _rayCastPoint;

		private Body _upperBody;
		public Bone RightHand;

		public int Score;
		public int Deaths;

		public static Point ScreenHalf;

		public Skeleton Skeleton;
		public Polygon SoldierPolygon;
		public bool SpawnReady;
		public SoldierStateMachine StateMachine;
		public SoldierType Type;
		public Polygon UpperBodyHitbox;
		public Vector2 Velocity;
		public WeaponManager WeaponManager;

		/// <summary>
		/// Built once in LoadCollisions. SetClass copies a set's skeleton, weapons, state machine
		/// and attributes into the live fields, so those fields always belong to the current class.
		/// </summary>
		private SoldierClassData _classDataCurrent;
		private SoldierClassData _classDataDestoryer;
		private SoldierClassData _classDataGrunt;
		private SoldierClassData _classDataStriker;
		private Facing _facingDirection;

		/// <summary>
		/// While this is positive, IsTouchingLadder reports no ladder. Update counts it down and
		/// clamps it at 0.
		/// </summary>
		public float LadderLockOutTime;
		public const float LadderLockOutMax = 0.40f;

		/// <summary>
		/// Move penalty for firing
		/// </summary>
		public float FireMovePenalty;

		/// <summary>
		/// Damage sets this to 0.9 for the local player. UpdateLocal lowers it by 0.032 per call,
		/// so it fades out after about 29 calls.
		/// </summary>
		public float BloodEffectAlpha;

		/// <summary>
		/// Seconds of spawn protection. While it lasts, Draw skips the skeleton on odd sync ticks.
		/// </summary>
		private const float InvincibleTimeMax = 1.8f;
		private float InvincibleTimeCurrent;

		/// <summary>
		/// Life regeneration
		/// </summary>
		private const float LifeRegenMax = 30;

		/// <summary>
		/// How long to wait before regen
		/// </summary>
		private const float LifeRegenLockoutWait = 2.5f;

		/// <summary>
		/// Seconds between single life points. LifeRegenLockoutWait must pass after the last hit
		/// before regeneration starts.
		/// </summary>
		private const float LifeRegenRate = 0.4f;
		private float LifeRegenWait;
		private float LifeRegenLockout;

		/// <summary>
		/// Platform to ignore collisions on
		/// </summary>
		public Body IgnoreBody;

		/// <summary>
		/// The platform we are standing on
		/// </summary>
		public Body StandingBody;

		/// <summary>
		/// Shared by all soldiers and loaded once by the first SoldierConstruct call. SwicthTexture
		/// picks one of them by class and team.
		/// </summary>
		private static Texture2D RedGrunt;
		private static Texture2D GreenGrunt;
		
		private static Texture2D RedSriker;
		private static Texture2D GreenStriker;

		private static Texture2D RedDestroyer;
		private static Texture2D GreenDestroyer;

		public bool Visible = true;
		public Vector2 CrossHairPosition = Vector2.Zero;

		public Vector2 CrossHairPositionWorld = Vector2.Zero;

		public Vector2 CrossHairPositionWorldUnmodified = Vector2.Zero;

		public Vector2 GroundPoint = Vector2.Zero;

		public Vector2 LastRayHitPoint = Vector2.Zero;

		public Vector2 Shakes = Vector2.Zero;

		private Vector2 _rayNormal = Vector2.Zero;
		public float ArrowAlpha = 1.0f;

		private bool _wasMovingLeft = false;

		public Vector2 TargetCamPosition;


		private Vector2 camPositionFont;

		private Vector2 camPositionBack;
		private Vector2 camPositionBack2;

		private Vector2 CamPositionTarget;
		public Vector2 SimulatedVelocity;

		public bool HasSpawnedIntial = false;

		private Vector2 predictedPosition;

		/// <summary>
		/// Its Seed is passed into each new SoldierInput built in UpdateInput.
		/// </summary>
		public Discord.FastRandom RandomValues = new Discord.FastRandom(2000);

		// For Prediction
		private Vector2 LastPosition = Vector2.Zero;

		// for state machine and movement
		private float _aAngle = 0;
		/// <summary>
		/// Surface angles of the two candidate ground polygons and the left stick angle, from the
		/// latest multi-hit ground probe. PredictPosition saves and restores them.
		/// </summary>
		private float _bAngle = 0;
		private float _moveAngle = 0;
		private bool _rayOnEdge = false;
		private bool _wasMovingRight = false;

		private bool HasPlayedWin = false;

	    /// <summary>
	    /// Divisor of the walk speed while slowed. It starts at 1.1 on the first hit and grows by
	    /// 0.1 per extra hit, until a hit finds it at 2 or more.
	    /// </summary>
	    private float speedReductionModifier;

	    private List<Vector2> Positions = new List<Vector2>();
		private Vector2 LastPlayerPosition = Vector2.Zero;

		private Vector2 GoodAimVector = Vector2.Zero;

		public float AimAngle = 0;
		/// <summary>
		/// Set by Damage. Update uses it to cap horizontal speed for one second after the latest
		/// hit.
		/// </summary>
		private bool slowdown = false;
		private float elapsedSlowTime = 0;

		/// <summary>
		/// Set when the local soldier dies. After 3 seconds Update moves the camera off the killer.
		/// </summary>
		private bool trackKiller = false;
		private float elapsedDeathTrack = 0;

		/// <summary>
		/// The bool constructor makes the camera position, info display and pack only for non-bots,
		/// so a bot built this way has none of them.
		/// </summary>
		public Soldier(bool bot)
		{
			IsBot = bot;

			if (!bot)
			{
				IsLocal = false;
				Type = SoldierType.Undecided;
				CameraPosition = new CameraPosition();
				InfoDisplay = new SoldierInfoDisplay(this);
				Pack = new Pack(this);
			}

			// Created for every soldier so that incoming input always has a target.
			NetworkInput = new SoldierInput();
		}

		/// <summary>
		/// A constructor taking only player data always makes a bot that is not local.
		/// </summary>
		public Soldier(PlayerData playerData) 
		{
			IsBot = true;
			SoldierConstruct(playerData, false);
		}

		/// <summary>
		/// Always makes a human player. isLocal picks the local player over a remote one.
		/// </summary>
		public Soldier(PlayerData playerData, bool isLocal)
		{
			IsBot = false;
			SoldierConstruct(playerData, isLocal);
		}

		/// <summary>
		/// Gets the player data for this character or sets them
		/// </summary>
		public PlayerData PlayerData
		{
			get { return _playerData; }
			set
			{
				// InfoDisplay must already exist when this runs, because the setter forwards the
				// data to it at once.
				_playerData = value;
				InfoDisplay.SetPlayerData(_playerData);
			}
		}

		/// <summary>
		/// Is the soldier still protected after spawning
		/// </summary>
		public bool IsInvincible
		{
			// Assigning true restarts the full 1.8 second timer. Assigning false clears it, and
			// Update counts it down.
			get { return InvincibleTimeCurrent > 0; }
			set { InvincibleTimeCurrent = value ? InvincibleTimeMax : 0; }
		}

		/// <summary>
		/// Data of the current soldier class
		/// </summary>
		public SoldierClassData ClassData
		{
			get { return _classDataCurrent; }
			set { _classDataCurrent = value; }
		}

		public Vector2 PlotPosition;

		public void Dispose()
		{
			Active = false;
		}

		/// <summary>
		/// Shared setup for the PlayerData constructors. InfoDisplay is created before PlayerData
		/// is assigned because the setter uses it. The class stays Undecided until SetClass runs.
		/// </summary>
		protected void SoldierConstruct(PlayerData playerData, bool isLocal)
		{
			IsLocal = isLocal;
			Type = SoldierType.Undecided;

			CameraPosition = new CameraPosition();
			InfoDisplay = new SoldierInfoDisplay(this);
			PlayerData = playerData;
			Pack = new Pack(this);



			// GreenGrunt guards the one-time load of all six static textures and of ScreenHalf,
			// the screen centre used to measure and reset the mouse.
			if (GreenGrunt == null)
			{
				ScreenHalf = new Point(GlobalShare.NativeResolution.X / 2, GlobalShare.NativeResolution.Y / 2);


				RedGrunt = GlobalShare.SharedContent.Load<Texture2D>("Textures/Skeletons/red_grunt");
				GreenGrunt = GlobalShare.SharedContent.Load<Texture2D>("Textures/Skeletons/green_grunt");
				
				
				RedSriker = GlobalShare.SharedContent.Load<Texture2D>("Textures/Skeletons/red_striker");
				GreenStriker = GlobalShare.SharedContent.Load<Texture2D>("Textures/Skeletons/green_striker");
				
				
				RedDestroyer = GlobalShare.SharedContent.Load<Texture2D>("Textures/Skeletons/red_destroyer");
				GreenDestroyer = GlobalShare.SharedContent.Load<Texture2D>("Textures/Skeletons/green_destroyer");


			}
		}

		/// <summary>
		/// Picks the red texture for Team.Red and the green one for any other team. Types other
		/// than the three classes leave the texture as it is.
		/// </summary>
		private void SwicthTexture(SoldierType type)
		{
			switch (type)
			{
				case SoldierType.Striker:

					if (PlayerData.Team == Team.Red)
						Skeleton.Texture = RedSriker;
					else
						Skeleton.Texture = GreenStriker;

					break;

				case SoldierType.Grunt:

					if (PlayerData.Team == Team.Red)
						Skeleton.Texture = RedGrunt;
					else
						Skeleton.Texture = GreenGrunt;

					break;
				case SoldierType.Destroyer:

					if (PlayerData.Team == Team.Red)
						Skeleton.Texture = RedDestroyer;
					else
						Skeleton.Texture = GreenDestroyer;

					break;
			}
		}

		/// <summary>
		/// The class swap only runs when the type changes. The texture is refreshed on every call
		/// with player data, so a team change shows up even for the same class.
		/// </summary>
		protected void SetClass(SoldierType type)
		{
			if (Type != type)
			{

				switch (type)
				{
					case SoldierType.Striker:
						_idleAnimation = _classDataStriker.IdleAnimation;
						Skeleton = _classDataStriker.Skeleton;

						// Should be reset to the base values.
						WeaponManager = _classDataStriker.WeaponManager;
						StateMachine = _classDataStriker.SoldierStateMachine;
						Attributes = _classDataStriker.Attributes;
						_classDataCurrent = _classDataStriker;
						break;
					case SoldierType.Grunt:
						_idleAnimation = _classDataGrunt.IdleAnimation;
						Skeleton = _classDataGrunt.Skeleton;

						// Should be reset to the base values.
						WeaponManager = _classDataGrunt.WeaponManager;
						StateMachine = _classDataGrunt.SoldierStateMachine;
						Attributes = _classDataGrunt.Attributes;
						_classDataCurrent = _classDataGrunt;
						break;
					case SoldierType.Destroyer:

						_idleAnimation = _classDataDestoryer.IdleAnimation;
						Skeleton = _classDataDestoryer.Skeleton;

						// Should be reset to the base values.
						WeaponManager = _classDataDestoryer.WeaponManager;
						StateMachine = _classDataDestoryer.SoldierStateMachine;
						Attributes = _classDataDestoryer.Attributes;
						_classDataCurrent = _classDataDestoryer;
						break;
				}

				// Bone references point into a specific skeleton, so they are looked up again
				// whenever the skeleton is swapped. Otherwise the hitboxes would follow the old
				// class's bones.
				RightHand = Skeleton.RootBone.GetChild(BoneType.RightHand);
				RShoulder = Skeleton.RootBone.GetChild(BoneType.RShoulder);
				LeftHand = Skeleton.RootBone.GetChild(BoneType.LeftHand);
				Head = Skeleton.RootBone.GetChild(BoneType.Head);
				BackBone = Skeleton.RootBone.GetChild(BoneType.TorsoBack);

				_rLowerLegbone = Skeleton.RootBone.GetChild(BoneType.LowerLegRight);
				_rUpperLegbone = Skeleton.RootBone.GetChild(BoneType.UpperLegRight);
				_lLowerLegbone = Skeleton.RootBone.GetChild(BoneType.LowerLegLeft);
				_lUpperLegbone = Skeleton.RootBone.GetChild(BoneType.UpperLegLeft);
				Type = type;
			}

			// Skipped when PlayerData is null, because the team decides the texture.
			if (PlayerData != null)
				SwicthTexture(type);
		}

		/// <summary>
		/// Does nothing while the soldier is Active, so a live soldier is never respawned. Order
		/// matters: SetClass may swap the skeleton and weapon manager, so it runs before they are
		/// reset.
		/// </summary>
		public virtual void Initialize(SoldierType type, Vector2 position)
		{
			if (!Active)
			{

				SetClass(type);
				
				// The Skeleton here is the one from the class just chosen.
				Skeleton.Reset();
				// Init weapons
				WeaponManager.Initialize();

				// Save last player position
				LastPlayerPosition = position;

				Position = position;

				// Update bodies
				Body.SetPosition(position);

				IgnoreBody = null;

				StandingBody = null;

				// change to falling
				StateMachine.ChangeState(Soldier_State.Falling);
				// This cast works only because ChangeState has just made the falling state
				// current. The soldier spawns falling and lands through the ground probe.
				var state = StateMachine.CurrentState as PState_Falling;
				_classDataCurrent.AnimationJump.Play(_classDataCurrent.AnimationJump.TotalTicks, false);
				state.PlayFallAnimation = true;

				// Die and LoadCollisions put every body to sleep, so each one is woken here.
				Body.IsSleeping = false;
				_headBody.IsSleeping = false;

				_headBody.IsSleeping = false;
				_upperBody.IsSleeping = false;
				_rLowerLegBody.IsSleeping = false;
				_rUpperLegBody.IsSleeping = false;
				_lLowerLegBody.IsSleeping = false;
				_lUpperLegBody.IsSleeping = false;
				_lowerWaistBody.IsSleeping = false;

				HasPlayedWin = false;

				IsSniping = false;

				FacingDirection = Facing.Right;

				// Reset stuff
				BloodEffectAlpha = 0.0f;
				slowdown = false;

				Life = 100;
				LadderLockOutTime = 0;

				// Save last position
				LastPlayerPosition = position;

				Active = true;

				if (IsLocal)
				{
					GlobalShare.HUD.UpdateLife();
					GlobalShare.HUD.UpdateGrenades();
					GlobalShare.HUD.UpdateAmmoClip();
					GlobalShare.HUD.UpdateAmmoCache();


					// The default crosshair sits 1500 units from the spawn point, in the direction
					// of the world centre.
					var angle = Utility.AngleBetweenVectors(Position, new Vector2(GlobalShare.WorldBounds.Center.X, GlobalShare.WorldBounds.Center.Y));

					// Cross hair default
					CrossHairPosition = Utility.GetVectorFromDistanceAndAngle(Position, 1500, angle);

					CrossHairPosition = GlobalShare.Camera.WorldToScreen(CrossHairPosition);

					// The crosshair goes to the screen and back through the inverse camera matrix,
					// so the world value matches what the camera will show.
					CrossHairPositionWorld =
						Vector2.Transform(CrossHairPosition,
							Matrix.Invert(GlobalShare.Camera.CameraMatrix));

					CrossHairPositionWorldUnmodified = CrossHairPositionWorld;

					GoodAimVector = CrossHairPositionWorld;

					UpdateInput();

					CameraPosition.Position = Position;
					GlobalShare.Camera.SetPosition(CameraPosition.Position);

					// Starts at zoom 2, and the camera then moves toward the selected weapon's
					// zoom.
					GlobalShare.Camera.Zoom = 2;
					GlobalShare.Camera.TargetZoom = WeaponManager.SelectedWeapon.ZoomValue;

					// Passing true snaps the camera target instead of easing it.
					UpdateTargetCam(true);
				}
				else
				{
					// Non-local soldiers only refresh their facing angle from the AimVector they
					// already have.
					UpdateAim(ref AimVector);
				}

				// Brings the polygons up to date with the new spawn position before any collision
				// query.
				Body.SyncPolygons();

				GlobalShare.ParticleEffectManager1.SpawnEffect(ParticleEffectType.Spawn_Effect, Position);

				IsWinner = false;
				Initialized = true;
				// Starts the 1.8 second spawn protection.
				IsInvincible = true;

				// Copies the current mouse state so the first frame does not see a click edge that
				// happened before the spawn.
				LastInput.MouseState = Input.MouseState;

				// Garvage collect on spawn
				if (IsLocal)
					GC.Collect();
			}
		}

		/// <summary>
		/// Casts a short ray down from the hips to find ground, snaps Position.Y onto it, and
		/// records StandingBody, GroundPoint and RayNormal. Update calls it before the state
		/// machine, which relies on IsOnGround.
		/// </summary>
		public void UpdateIsOnGround()
		{
			IsOnGround = false;

		    // A jumping soldier is never grounded, so the upward launch is not snapped back to the
		    // floor.
		    if (StateMachine.CurrentState.State == Soldier_State.Jumping)
		        return;

			// Example: with Position.Y = 100, the ray runs from y 145 to y 184. Its end is also 1
			// unit to the right, so the segment is never exactly vertical.
			_rayCastPoint = new Vector2(Position.X, Position.Y + HalfHeight + RayOffset);

			StandingBody = null;

			// The mask adds 32 and PolygonChecker.Platform32, so the probe hits what those
			// categories mark, and SoldierPolygon is passed to the raycast along with the ray.
			var ray = new Segment {P1 = _rayCastPoint, P2 = new Vector2(_rayCastPoint.X + 1, _rayCastPoint.Y + RayLength)};

			float lambda = 0;

			bool query = true;

			// If something was hit last frame, up to three hits are asked for, so that where two
			// surfaces meet under the feet the right one can be chosen.
			if (_lastRayHitPoly != null)
			{
				// What we hit last frame did not have any jagged edges so we can use that...
				query = false;

				_lastRayHitPoly = null;

				var count = GlobalShare.CollisionEngine.RaycastOne(ray,
					SoldierPolygon, (CollisionCatagory) (32 + PolygonChecker.Platform32),3);

				// With two hits and at least one of them terrain, the hit whose surface direction
				// is closer to the left stick direction wins.
				if (count > 1)
				{
					if (
						GlobalShare.CollisionEngine.OutPolies[0].poly != null &&
						GlobalShare.CollisionEngine.OutPolies[1].poly != null &&
						(CollisionEngine.CheckType(GlobalShare.CollisionEngine.OutPolies[0].poly.Type,
							CollisionCatagory.Terrain) ||
						 CollisionEngine.CheckType(GlobalShare.CollisionEngine.OutPolies[1].poly.Type,
							 CollisionCatagory.Terrain)))
					{
						// Adding 1.57 radians (about a quarter turn) turns each hit normal into
						// the direction along its surface, so it can be compared with the move
						// direction.
						_moveAngle =
							Utility.HalfWrapAngle(Utility.Vector2ToRadians(Input.LeftStick));

						_aAngle =
							Utility.HalfWrapAngle(Utility.Vector2ToRadians(
								GlobalShare.CollisionEngine.OutPolies[0].Normal) + 1.57f);

						_bAngle =
							Utility.HalfWrapAngle(Utility.Vector2ToRadians(
								GlobalShare.CollisionEngine.OutPolies[1].Normal) + 1.57f);

						float aDiff = 0;
						float bDiff = 0;

						aDiff = Utility.FAngleDiffDegree(_aAngle, _moveAngle);

						bDiff = Utility.FAngleDiffDegree(_bAngle, _moveAngle);

						{
							query = false;

							// Ties go to the first hit.
							if (bDiff < aDiff)
							{
								_lastRayHitPoly = GlobalShare.CollisionEngine.OutPolies[1].poly;
								lambda = GlobalShare.CollisionEngine.OutPolies[1].Lambda;
								_rayNormal = GlobalShare.CollisionEngine.OutPolies[1].Normal;
							}
							else
							{
								_lastRayHitPoly = GlobalShare.CollisionEngine.OutPolies[0].poly;
								lambda = GlobalShare.CollisionEngine.OutPolies[0].Lambda;
								_rayNormal = GlobalShare.CollisionEngine.OutPolies[0].Normal;
							}
						}
					}
					else if (GlobalShare.CollisionEngine.OutPolies[0].poly != null)
					{
						lambda = GlobalShare.CollisionEngine.OutPolies[0].Lambda;
						_lastRayHitPoly = GlobalShare.CollisionEngine.OutPolies[0].poly;
						_rayNormal = GlobalShare.CollisionEngine.OutPolies[0].Normal;
					}
				}
				else if (count > 0)
				{
					if (GlobalShare.CollisionEngine.OutPolies[0].poly != null)
					{
						lambda = GlobalShare.CollisionEngine.OutPolies[0].Lambda;
						_lastRayHitPoly = GlobalShare.CollisionEngine.OutPolies[0].poly;
						_rayNormal = GlobalShare.CollisionEngine.OutPolies[0].Normal;
					}
				}
			}
			// Runs when nothing was hit last frame: a single nearest-hit cast.
			if (query)
			{
				_lastRayHitPoly = GlobalShare.CollisionEngine.RaycastOne(ray,
					out lambda, out _rayNormal,
					SoldierPolygon, (CollisionCatagory) (32 + PolygonChecker.Platform32));


			}

			// Edge probe: with no ground under the centre and not falling, a second ray is cast 24
			// units behind the direction of travel. This keeps the soldier grounded while the
			// centre is past a ledge.
			if (_lastRayHitPoly == null && StateMachine.CurrentState.State != Soldier_State.Falling)
			{
				// -24 probes behind a soldier moving right. It becomes +24 when the soldier was
				// moving left.
				int offX = -24;

				if (!_wasMovingRight && ((Input.IsAttemptingMoveLeft || LastInput.IsAttemptingMoveLeft) || LastVelocity.X < 0))
				{
					_wasMovingLeft = true;
				}
				else
				{
					_wasMovingRight = true;
				}

				// The left/right flags stick once set and are only cleared when the centre ray
				// finds ground again. The probe side therefore does not flip while the soldier
				// hangs over the edge.
				if (_wasMovingLeft) offX = 24;

				ray.P1 = _rayCastPoint + new Vector2(offX, 0);
				ray.P2 = new Vector2(_rayCastPoint.X + 1 + offX, _rayCastPoint.Y + RayLength);

				_lastRayHitPoly = GlobalShare.CollisionEngine.RaycastOne(ray,
					out lambda, out _rayNormal,
					SoldierPolygon, (CollisionCatagory) (32 + PolygonChecker.Platform32));

				_rayOnEdge = true;
			}
			else
			{
				_wasMovingRight = false;
				_wasMovingLeft = false;
				_rayOnEdge = false;
			}

			// Interpolates along the ray: lambda 0.5 on a ray from y 145 to y 184 gives a hit at y
			// 164.5.
			LastRayHitPoint = (1 - lambda)*ray.P1 + lambda*ray.P2;

			if (_lastRayHitPoly != null)
			{
				// While falling, a platform hit within 22 of the ray start (more than 6 above the
				// feet) is ignored, so a soldier falling past a platform's top does not catch on
				// it.
				if (StateMachine.CurrentState.State == Soldier_State.Falling && (_lastRayHitPoly.Type & (CollisionCatagory)PolygonChecker.Platform32) != 0)
				{
					float d = LastRayHitPoint.Y - _rayCastPoint.Y;
					if (d < 22)
						return;
				}

				// The body set as IgnoreBody never grounds the soldier. This is what lets him drop
				// through a platform.
				if (_lastRayHitPoly._body == IgnoreBody)
				{
					return;
				}

				IsOnGround = true;

				// Example: a hit at y 170 puts Position.Y at 97, which places the feet on the hit
				// point.
				float newPosY = LastRayHitPoint.Y - HalfHeight;

				if (StateMachine.CurrentState.State != Soldier_State.Climbing)
				{
					// A falling soldier eases halfway toward the ground height each frame, since
					// SmoothStep at 0.5 gives 0.5, instead of snapping there. A climbing soldier
					// is not moved at all.
					if(StateMachine.CurrentState.State == Soldier_State.Falling)

					Position = Vector2.SmoothStep(Position, new Vector2(Position.X, newPosY), 0.5f);
					else
						Position = new Vector2(Position.X, newPosY);
				}

				// GroundPoint is the hit point pushed 5 units down, into the surface.
				GroundPoint = new Vector2(LastRayHitPoint.X, LastRayHitPoint.Y + 5);

				StandingBody = _lastRayHitPoly._body;
				IgnoreBody = null;
			}


		}

		/// <summary>
		/// Returns true if a wall is right above the soldier's head
		/// </summary>
		public bool IsHeadTouching()
		{
			// Remote soldiers always answer false.
			if (!IsBot && !IsLocal)
				return false;

			float lambda = 0;

			_rayCastPoint = new Vector2(Position.X, Position.Y - 5);

			// The ray goes up from 5 above Position for LifeRegenMax (30) units, and only Wall
			// polygons count.
			var ray = new Segment {P1 = _rayCastPoint, P2 = new Vector2(_rayCastPoint.X + 1, _rayCastPoint.Y - LifeRegenMax)};

			// This writes the same fields the ground probe uses, _rayCastPoint, _lastRayHitPoly
			// and _rayNormal. A call between frames therefore changes which path UpdateIsOnGround
			// takes next.
			_lastRayHitPoly = GlobalShare.CollisionEngine.RaycastOne(ray,
				out lambda, out _rayNormal,
				SoldierPolygon, CollisionCatagory.Wall);

			if (_lastRayHitPoly != null)
				return true;

			return false;
		}

		/// <summary>
		/// Figures out if you are touching a ladder but not popping off
		/// </summary>
		private void IsTouchingLadder()
		{
			Polygon poly = null;

			// During the lockout after leaving a ladder, a ladder the soldier is still touching
			// does not grab him again.
			if (LadderLockOutTime > 0)
			{
				IsOnLadder = false;
				return;
			}

			float lambda = 0;

			Vector2 norm = Vector2.Zero;

			poly = null;

			// Example: facing left and already on a ladder gives a reach of -75. Facing right and
			// not on one gives 25.
			int add = LadderRayDist;
			if (FacingDirection == Facing.Left)
				add = -add;

			// if on ladder and moving up or down
			if (IsOnLadder)
				add *= 3;

			// The ray is horizontal from Position, in the facing direction.
			var ray = new Segment {P1 = Position, P2 = new Vector2(Position.X + add, Position.Y)};

			poly = GlobalShare.CollisionEngine.RaycastOne(ray,
				out lambda, out norm,
				SoldierPolygon, CollisionCatagory.Ladder);

			LastRayHitPoint = (1 - lambda)*ray.P1 + lambda*ray.P2;

			// A hit behind the facing direction does not count, so only the ladder in front
			// attaches the soldier.
			if (poly != null && poly.Type == CollisionCatagory.Ladder)
			{
				if (LastRayHitPoint.X < Position.X && _facingDirection == Facing.Right)
				{
					IsOnLadder = false;
				}
				else if (LastRayHitPoint.X > Position.X && _facingDirection == Facing.Left)
				{
					IsOnLadder = false;
				}
				else
				{
					// Snaps the soldier to 35 units short of the ladder face on the side he came
					// from, which keeps him in a fixed spot against it.
					if (_facingDirection == Facing.Right)
					{
						Position = new Vector2(LastRayHitPoint.X - 35, Position.Y);
					}
					else
					{
						Position = new Vector2(LastRayHitPoint.X + 35, Position.Y);
					}
					IsOnLadder = true;

				}
			}
			else
			{
				IsOnLadder = false;
			}
		}

		/// <summary>
		/// Frame update for the local player: runs the shared Update, then fades the blood overlay,
		/// applies shake and places the camera target.
		/// </summary>
		public void UpdateLocal(float eplasedTime)
		{
			Update(eplasedTime);

			if (BloodEffectAlpha > 0)
			{
				// The fade is a fixed step per call, not scaled by elapsed time.
				BloodEffectAlpha -= 0.032f ;
				BloodEffectAlpha = BloodEffectAlpha < 0 ? 0 : BloodEffectAlpha;
			}

			if (Active)
			{
				UpdateShake();

				// Update cam posiiton
				if (IsSniping)
				{
					// When sniping, the camera goes straight to the world crosshair and bypasses
					// the eased look-ahead.
					CameraPosition.Position = CrossHairPositionWorld;
					GlobalShare.Camera.Position = CrossHairPositionWorld;
				}
				else
				{

					// Eases TargetCamPosition before the shake offset is added to it.
					var speed = UpdateTargetCam(false);

					CameraPosition.Position = Shakes +
											  TargetCamPosition;
				}
			}
			else
			{
				// When dead, the camera target is offset along the aim by 450 by 250, scaled by
				// the camera's InvZoom.
				CameraPosition.Position = Position + Shakes + new Vector2(AimVector.X * (450 * GlobalShare.Camera.InvZoom), AimVector.Y * (250 * GlobalShare.Camera.InvZoom));
			}


			if (GlobalShare.InputState.CurrentKeyboardState.IsKeyDown(Keys.K))
			{
				Life = -1;
				GlobalShare.HUD.UpdateLife();
			}
		}

		/// <summary>
		/// Computes a look-ahead point along the aim and retargets only when probe points around
		/// the player leave the viewport. TargetCamPosition then eases toward the target. The
		/// return value is 0.1 for standing or walking and 0.25 otherwise.
		/// </summary>
		private float UpdateTargetCam(bool spawn)
		{
			var camAmount = 0.25f;

			switch (StateMachine.CurrentState.State)
			{
				case Soldier_State.Standing:
				case Soldier_State.Walking:

					// Standing or walking leads the aim by 320 across and 170 down. Example:
					// AimVector (1, 0) puts the look-ahead point 320 right of Position.
					var newCamPos = Position + new Vector2(AimVector.X * 320, AimVector.Y * 170);
					var lvFrmPlayerToPos = Vector2.Distance(Position, newCamPos);
					float roomleft = GlobalShare.Camera.ViewPort.Width - lvFrmPlayerToPos;
					// A point roomleft - 300 out along the negated AimAngle. It serves as one of
					// the viewport probes.
					var normalCenter = Utility.GetVectorFromDistanceAndAngle(Position, roomleft - 300, -AimAngle);

					if (FacingDirection == Facing.Left)
						lvFrmPlayerToPos = -lvFrmPlayerToPos;

					var newCamPositionX = (int) (Position.X - lvFrmPlayerToPos);

					var newCamPositionYBack = (int) (Position.Y + 150);

					var newCamPositionYBack2 = (int) (Position.Y - 150);

					camPositionBack = new Vector2(newCamPositionX, newCamPositionYBack);
					camPositionBack2 = new Vector2(newCamPositionX, newCamPositionYBack2);
					camPositionFont = normalCenter;

					// The target only moves when one of three points leaves the viewport: the
					// forward point, or the points 150 above and below a spot mirrored behind the
					// player. Small aim changes therefore leave the camera still.
					if (spawn || !GlobalShare.Camera.ViewPort.Contains((int) normalCenter.X, (int) normalCenter.Y)
						 || !GlobalShare.Camera.ViewPort.Contains(newCamPositionX,newCamPositionYBack)
						 || !GlobalShare.Camera.ViewPort.Contains(newCamPositionX,newCamPositionYBack2))
					{
						CamPositionTarget = newCamPos;
					}
					camAmount = 0.1f;
					break;

				default:

					// Other states use a shorter lead of 280 by 130. The probing is otherwise the
					// same.
					newCamPos = Position + new Vector2(AimVector.X * 280, AimVector.Y * 130);
					lvFrmPlayerToPos = Vector2.Distance(Position, newCamPos);
					roomleft = GlobalShare.Camera.ViewPort.Width - lvFrmPlayerToPos;
					normalCenter = Utility.GetVectorFromDistanceAndAngle(Position, roomleft - 300, -AimAngle);

					if (FacingDirection == Facing.Left)
						lvFrmPlayerToPos = -lvFrmPlayerToPos;

					newCamPositionX = (int)(Position.X - lvFrmPlayerToPos);

					newCamPositionYBack = (int)(Position.Y + 150);

					newCamPositionYBack2 = (int)(Position.Y - 150);

					camPositionBack = new Vector2(newCamPositionX, newCamPositionYBack);
					camPositionBack2 = new Vector2(newCamPositionX, newCamPositionYBack2);
					camPositionFont = normalCenter;

					if (spawn || !GlobalShare.Camera.ViewPort.Contains((int)normalCenter.X, (int)normalCenter.Y)
						 || !GlobalShare.Camera.ViewPort.Contains(newCamPositionX, newCamPositionYBack)
						 || !GlobalShare.Camera.ViewPort.Contains(newCamPositionX, newCamPositionYBack2))
					{
						CamPositionTarget = newCamPos;
					}
					break;
			}

			// On spawn the target is taken at once, and later frames ease toward it.
			if (spawn)
			{
				TargetCamPosition = CamPositionTarget;
			}
			else
			{
				// SmoothStep at 0.15 gives 0.15² × (3 - 0.3) ≈ 0.061, so the camera covers about
				// 6% of the remaining gap per call.
				TargetCamPosition = Vector2.SmoothStep(TargetCamPosition, CamPositionTarget, 0.15f);
			}
		

			return camAmount;
		}

		/// <summary>
		/// Remote soldiers share Update and only get a camera point offset along their aim, with no
		/// shake or eased look-ahead.
		/// </summary>
		public void UpdateRemote(float eplasedTime)
		{
			Update(eplasedTime);

			// Update cam posiiton
			CameraPosition.Position = Position + new Vector2(AimVector.X * (450 * GlobalShare.Camera.InvZoom), AimVector.Y * (250 * GlobalShare.Camera.InvZoom));
		}

		/// <summary>
		/// Main per-frame step shared by local, remote and bot soldiers. Ground detection must run
		/// before StateMachine.Update, and Position must be integrated before the skeleton and
		/// hitboxes are moved to it.
		/// </summary>
		public void Update(float elapsedTime)
		{
			// Registers with the draw layers every frame, even before Initialize.
			GlobalShare.Layers.SoliderAdd(this);

			if (!Initialized)
				return;

			// Set Velocity to zero
			Velocity = Vector2.Zero;

			// Velocity was just cleared, so only velocity assigned after that reset moves the
			// soldier this frame.
			if (Active)
			{
				// After a win, a standing soldier switches to GameOver once. From then on only the
				// state machine and skeleton are updated and the rest of the frame is skipped.
				if (GlobalShare.world.GameWon)
				{
					if (StateMachine.CurrentState.State == Soldier_State.Standing || StateMachine.CurrentState.State == Soldier_State.GameOver)
					{
						if (!HasPlayedWin)
						{
							HasPlayedWin = true;
							StateMachine.ChangeState(Soldier_State.GameOver);
						}

						if (StateMachine.CurrentState.State == Soldier_State.GameOver)
						{
							StateMachine.Update(elapsedTime);
							Skeleton.Update(elapsedTime, Visible);
							return;
						}
					}
				}


				// Leaving the world bounds deals 100 fall damage with the soldier as its own
				// source, which brings any Life of 100 or less to 0.
				if (Position.X < GlobalShare.WorldBounds.Left || Position.X > GlobalShare.WorldBounds.Right || Position.Y < GlobalShare.WorldBounds.Top || Position.Y > GlobalShare.WorldBounds.Bottom)
				{
					Damage(this, DamageType.Fall, 100);
				}

				// Spawn protection counts down in real seconds.
				if (IsInvincible)
					InvincibleTimeCurrent -= elapsedTime;



				// While not sniping, aim follows the input's right stick.
				if (!IsSniping)
				{
					UpdateAim(ref Input.RightStick);
				}
                else
                {
                    // Remote snipers aim from their weapon muzzle toward the synced world
                    // crosshair.
                    if (!IsLocal && !IsBot)
                    {
                        Vector2 stick = CrossHairPositionWorld - WeaponManager.SelectedWeapon.Muzzle.WorldPosition;
                        AimVector = stick;
                        UpdateAim(ref AimVector);
                    }
                }


				// Update idle animation
				if (!_idleAnimation.Active)
					_idleAnimation.Play(true);


				// reduce ladder polL
				if (LadderLockOutTime > 0)
				{
					// Clamped at 0 so the ladder check's positive test stays exact.
					LadderLockOutTime -= elapsedTime;
					
					if(LadderLockOutTime < 0)
						LadderLockOutTime = 0;
				}

				// Snip mode
                if (Input.IsSniperMode != IsSniping)
                {
                    // Sniper mode can only turn on while a WeaponSniper is selected. For any other
                    // weapon it is forced off.
                    if (WeaponManager.SelectedWeapon is WeaponSniper)
                        IsSniping = Input.IsSniperMode;
                    else
                        IsSniping = false;
                }

                // Life regeneration
				if (LifeRegenLockout > 0)
				{
					// Each hit resets this 2.5 second lockout. Life only regenerates after it runs
					// out.
					LifeRegenLockout -= elapsedTime;
				}
				else if (Life < LifeRegenMax)
				{
					// Example: after a hit to 20 Life and the lockout, Life rises one point per
					// 0.4 seconds. It reaches 30 after ten steps, about 4 seconds, and then stops.
					if (LifeRegenWait > 0)
					{
						LifeRegenWait -= elapsedTime;
					}
					else
					{
						LifeRegenWait = LifeRegenRate;
						Life ++;

						if(IsLocal)
						GlobalShare.HUD.UpdateLife();
					}
				}

				// Fire penality
				if (FireMovePenalty > 0)
					FireMovePenalty -= elapsedTime;

				// Wall pushback runs before the ladder probe, so the ladder snap uses the
				// corrected position.
				UpdateCollisions();
				IsTouchingLadder();
			}
			else
			{

				if (IsLocal)
				{
					// While dead, the local camera watches the killer for 3 seconds and then moves
					// on.
					if (trackKiller)
					{
						elapsedDeathTrack += elapsedTime;
						if (elapsedDeathTrack > 3)
						{

							// In Capture the Flag single player, the camera moves to the first
							// living bot on the local team. If there is none, it returns to this
							// soldier and trackKiller stays set, so the search runs again each
							// frame.
							if (GlobalShare.world.GameType == GameType.CaptureTheFlag
								||
							    GlobalShare.world.GameType == GameType.CaptureTheFlag)
							{
								if (GlobalShare.world.WorldType == WorldType.SinglePlayer)
								{
									var found = false;
									for (int i = 0; i < GlobalShare.world.AImanager.Soldiers.Count; i++)
									{
										var bot = GlobalShare.world.AImanager.Soldiers[i];
										if (bot.PlayerData.Team == GlobalShare.LocalPlayer.Team && bot.Life > 0)
										{
											found = true;
											GlobalShare.Camera.TrackingPoly = bot.CameraPosition;
											trackKiller = false;
											break;
										}
									}

									if (!found)
										GlobalShare.Camera.TrackingPoly = CameraPosition;
								}
							}
							else
							{
								// In every other mode, the camera returns to this soldier's own
								// camera point.
								GlobalShare.Camera.TrackingPoly = CameraPosition;
								trackKiller = false;
							}
						}
					}
				}
			}

			// The pack and the ground probe update even while dead.
			Pack.Update(elapsedTime);

			// Is the soldier on the ground. Call the state machine after this is called
			UpdateIsOnGround();

			StateMachine.Update(elapsedTime);

            // Climbing and rolling keep their facing. Otherwise the aim decides it, or the
            // velocity when there is no aim.
            if (Active && StateMachine.CurrentState.State != Soldier_State.Climbing && StateMachine.CurrentState.State != Soldier_State.Rolling)
            {
                if (AimVector != Vector2.Zero)
                {
                    // The ±0.5 dead zone keeps the current facing for near-vertical aim, so the
                    // skeleton does not flip back and forth.
                    if (AimVector.X < -0.5f) FacingDirection = Facing.Left;
                    else if (AimVector.X >= 0.5f) FacingDirection = Facing.Right;
                }
                else
                {
                    if (Velocity.X < -0.5f) FacingDirection = Facing.Left;
                    else if (Velocity.X > 0.5f) FacingDirection = Facing.Right;
                }
            }

            if (slowdown)
            {
                // Example: with modifier 1.1 and a walk speed of 5.5, the cap is 5. Faster
                // horizontal speed moves about 10% of the way to the cap each frame, since
                // SmoothStep at 0.2 gives 0.104.
                var speedLimit = Attributes.Speed_Walk / speedReductionModifier;

                if (Velocity.X > speedLimit)
                {
                    Velocity.X = MathHelper.SmoothStep(Velocity.X, speedLimit, 0.2f);
                }
                else if (Velocity.X < -speedLimit)
                    Velocity.X = MathHelper.SmoothStep(Velocity.X, -speedLimit, 0.2f);

                // The slowdown ends once more than one second has passed since the last hit,
                // because Damage resets elapsedSlowTime.
                if (elapsedSlowTime > 1)
                {
                    slowdown = false;
                    speedReductionModifier = 1.1f;
                }

                elapsedSlowTime += elapsedTime;
            }

            // Velocity is in units per 1/60 second frame. At 30 fps the elapsed 1/30 gives a
            // factor of 2. An elapsed time of zero or less applies the velocity once, unscaled.
            if (elapsedTime > 0)
                Position += Velocity * (elapsedTime / (1f / 60));
            else
            {
                Position += Velocity;
            }

		    // The skeleton has to be posed at the new Position before the hitboxes read bone
		    // positions in UpdatePolyPositions.
		    Skeleton.Position = Position;
            Skeleton.Update(elapsedTime, Visible);
            UpdatePolyPositions();

            if (Active)
            {
                // Weapons update only while alive. They get the previous input for edge detection,
                // and LastInput is overwritten just after.
                WeaponManager.Update(ref Input, ref LastInput, elapsedTime);
            }

            LastInput = Input;
            LastVelocity = Velocity;
        }

        /// <summary>
        /// Runs the given state's velocity prediction as if the soldier stood at position, then
        /// restores every movement field it may touch, so the live soldier is unchanged. Mili is
        /// passed by reference to the state.
        /// </summary>
        public Vector2 PredictPosition(PState state, Vector2 position, float Mili, float elapsedTime)
		{
			var grounded2 = IsOnGround;
			var ladeb2 = IsOnLadder;
			var dolp = DoLadderPop;

			var wasMovingLeft = _wasMovingLeft;
			var wasMovingRight = _wasMovingRight;

			var aa = _aAngle;
			var ab = _bAngle;
			var ac = _moveAngle;

			var rp = GroundPoint;
			var pos = Position;

			var lvl = LastVelocity;
			var raypoly = _lastRayHitPoly;
			var vv = Velocity;

			var st = StandingBody;
			var ignor = IgnoreBody;

			var rh = LastRayHitPoint;

			var rayCast = _rayCastPoint;


			// The ground probe is only rerun when the position differs, because it depends on the
			// body being at that spot.
			if (position != Position)
			{
				Position = position;
				Body.SetPosition(position);
				Body.SyncPolygons();

				UpdateIsOnGround();
			}
				
					predictedPosition = state.PredicateVelocity(ref Mili, elapsedTime, true);


			// The restores undo what UpdateIsOnGround and the prediction may have changed.
			StandingBody = st;

			IsOnGround = grounded2;
			IsOnLadder = ladeb2;
			DoLadderPop = dolp;

			Position = pos;

			_lastRayHitPoly = raypoly;

			LastVelocity = lvl;
			Velocity = vv;

			IgnoreBody = ignor;

			_aAngle = aa;
			_bAngle = ab;
			_moveAngle = ac;

			_wasMovingLeft = wasMovingLeft;
			_wasMovingRight = wasMovingRight;

			_rayCastPoint = rayCast;

			GroundPoint = rp;

			LastRayHitPoint = rh;

			// The body goes back to the real position so later collision queries see the soldier
			// where he really is.
			Body.SetPosition(Position);
			Body.SyncPolygons();

			return predictedPosition;
		}

		

		/// <summary>
		/// Moves the main body to Position and each hitbox body to its bone's world transform, then
		/// syncs their polygons.
		/// </summary>
		private void UpdatePolyPositions()
		{
			// Update bodies
			Body.PositionMove(Position);
			Body.SyncPolygons();

			// The skeleton is mirrored when facing left, so bone rotations are negated to keep the
			// hitboxes lined up with the drawn limbs.
			if (FacingDirection == Facing.Left)
			{
				_headBody.PositionMove(Head.WorldPosition, -Head.Rotation);
				_upperBody.PositionMove(BackBone.WorldPosition, -BackBone.Rotation);
				_lLowerLegBody.PositionMove(_lLowerLegbone.WorldPosition, -_lLowerLegbone.Rotation);
				_rLowerLegBody.PositionMove(_rLowerLegbone.WorldPosition, -_rLowerLegbone.Rotation);
				_rUpperLegBody.PositionMove(_rUpperLegbone.WorldPosition, -_rUpperLegbone.Rotation);
				_lUpperLegBody.PositionMove(_lUpperLegbone.WorldPosition, -_lUpperLegbone.Rotation);
				_lowerWaistBody.PositionMove(Skeleton.RootBone.WorldPosition, -Skeleton.RootBone.Rotation);
			}
			else
			{
				_headBody.PositionMove(Head.WorldPosition, Head.Rotation);
				_upperBody.PositionMove(BackBone.WorldPosition, BackBone.Rotation);
				_lLowerLegBody.PositionMove(_lLowerLegbone.WorldPosition, _lLowerLegbone.Rotation);
				_rLowerLegBody.PositionMove(_rLowerLegbone.WorldPosition, _rLowerLegbone.Rotation);
				_rUpperLegBody.PositionMove(_rUpperLegbone.WorldPosition, _rUpperLegbone.Rotation);
				_lUpperLegBody.PositionMove(_lUpperLegbone.WorldPosition, _lUpperLegbone.Rotation);
				_lowerWaistBody.PositionMove(Skeleton.RootBone.WorldPosition, Skeleton.RootBone.Rotation);
			}


			_headBody.SyncPolygons();
			_upperBody.SyncPolygons();
			_lLowerLegBody.SyncPolygons();
			_rLowerLegBody.SyncPolygons();
			_rUpperLegBody.SyncPolygons();
			_lUpperLegBody.SyncPolygons();
			_lowerWaistBody.SyncPolygons();
		}

		/// <summary>
		/// Pushes the soldier out of polygons his main body overlaps now or would overlap after
		/// moving by Velocity, using the separating axis test.
		/// </summary>
		public void UpdateCollisions()
		{
			// for each vertext in this soldier poly
			// see if he is false colliding into the top of a platform and slide back he way he came

			var lst = Body.GetContactList();
			var next = lst.First;

			while (next != null)
			{
				var poly = next.Value.Poly;

				// A wall contact is skipped only when the input attempts move left and move right
				// at once.
				if (poly.Type != CollisionCatagory.Wall || (!Input.IsAttemptingMoveLeft || !Input.IsAttemptingMoveRight))
				{

					// The current ground polygon is left to the ground probe, so it is never
					// pushed against here.
					if (poly != _lastRayHitPoly)
					{
						// One-way bodies never push back, so the soldier can pass through them
						// from below or the side.
						if (poly._body.OneWay)
						{
							next = next.Next;
							continue;
						}

						// Velocity is passed so that overlaps the coming move would cause are
						// found too.
						var result = SAT.PolygonCollision(SoldierPolygon, poly, Velocity);

						if (result.Intersect || result.WillIntersect)
						{
							if (poly.Type == CollisionCatagory.Ladder)
							{
								// A ladder only pushes when it is behind the facing direction. One
								// in front is left to IsTouchingLadder to attach to.
								if (poly._body.Position.X < Position.X && _facingDirection == Facing.Right)
									Position += result.MinimumTranslationVector;

								if (poly._body.Position.X > Position.X && _facingDirection == Facing.Left)
									Position += result.MinimumTranslationVector;
							}
							else
							{
								// Any other solid polygon pushes the soldier out by the minimum
								// translation vector.
								Position = new Vector2(Position.X + result.MinimumTranslationVector.X, Position.Y + result.MinimumTranslationVector.Y);
							}
						}
					}
				}

				next = next.Next;
			}
		}

		/// <summary>
		/// Update input messsages
		/// </summary>
		public void UpdateInput()
		{
			// Mouse aim: the pointer is read as an offset from screen centre and is reset to
			// centre afterwards. Each call therefore sees only the movement since the last call.
			if (!GlobalShare.IsGamepad)
			{
                bool hitBoundry = false;
				var mouseVect = new Vector2(GlobalShare.InputState.CurrentMouseState.X,
					GlobalShare.InputState.CurrentMouseState.Y);

				// find out where the mouse vect is
				mouseVect = new Vector2(mouseVect.X - ScreenHalf.X, mouseVect.Y - ScreenHalf.Y);

				// Aim is measured from the right shoulder, not from Position.
				var mainBonePos = Skeleton.RootBone.GetChild(BoneType.RShoulder).WorldPosition;

				if (_isSniping)
				{
					CrossHairPosition = new Vector2(GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y) / 2;
					// When sniping, the world crosshair moves by twice the mouse offset and is
					// clamped to the camera's Min and Max.
					var ss = CrossHairPositionWorldUnmodified + (mouseVect * 2);

					Vector2.Clamp(ref ss, ref GlobalShare.Camera.Min, ref GlobalShare.Camera.Max, out ss);

					// SmoothStep at 0.4 gives 0.352, so the crosshair covers about a third of the
					// gap per call.
					Vector2.SmoothStep(ref CrossHairPositionWorld, ref ss,
						0.4f, out CrossHairPositionWorld);

					var angle = Utility.AngleBetweenVectors(Position, CrossHairPositionWorld);
					var dist = Vector2.Distance(Position, CrossHairPositionWorld);

					// The sniper crosshair is kept between 300 and 2400 units from the soldier
					// along the same angle.
					if (dist > 2400)
					{
						dist = 2400;
					}

					if(dist < 300) dist = 300;

					CrossHairPositionWorld = Utility.GetVectorFromDistanceAndAngle(Position, dist, angle);

					CrossHairPositionWorldUnmodified = CrossHairPositionWorld;
				}
				else
				{
					// Shifting by the player's movement since the last call keeps the crosshair
					// fixed relative to the player while he moves.
					var dist =  LastPlayerPosition - Position;

					CrossHairPosition = GlobalShare.Camera.WorldToScreen(CrossHairPositionWorld - dist);


					// The mouse offset is scaled by 1.1 on screen.
					CrossHairPosition += (mouseVect * 1.1f);

					var screenMainBonePos = GlobalShare.Camera.WorldToScreen(mainBonePos);

					var dista = Vector2.Distance(screenMainBonePos, CrossHairPosition);

					// The crosshair is held within 400 pixels of the shoulder on screen.
					if (dista > 400)
					{
						dista = 400;
					}
					else if (dista < 10)
					{
						// Within 10 pixels of the shoulder the direction is unreliable, so the
						// last good aim point is used instead.
						hitBoundry = true;
					}

					var angle = Utility.AngleBetweenVectors(screenMainBonePos, CrossHairPosition);

					CrossHairPosition = Utility.GetVectorFromDistanceAndAngle(screenMainBonePos, dista,
						angle);

					CrossHairPositionWorld =
						Vector2.Transform(CrossHairPosition,
							Matrix.Invert(GlobalShare.Camera.CameraMatrix));

					CrossHairPositionWorldUnmodified = CrossHairPositionWorld;

					if (!hitBoundry)
					{
						GoodAimVector = CrossHairPositionWorld;
					}

					// Stores the position this offset was measured from, for the next call.
					LastPlayerPosition = Position;
				}

				// Move mouse pointer back to center screen
				Mouse.SetPosition(ScreenHalf.X, ScreenHalf.Y);

				// The aim is the normalised direction from the shoulder to the crosshair, or to
				// the last good point when the crosshair was too close.
				Vector2 ppp;
				if (hitBoundry)
					Vector2.Subtract(ref GoodAimVector, ref mainBonePos, out ppp);
				else
					Vector2.Subtract(ref CrossHairPositionWorld, ref mainBonePos, out ppp);

				ppp.Normalize();

				AimVector = ppp;

				UpdateAim(ref AimVector);
			}
			else
			{
				if (_isSniping)
				{
					// Stick Y is negated because the stick reports up as positive, while world Y
					// grows downward.
					var stick = new Vector2(Input.GamePadState.ThumbSticks.Right.X, -Input.GamePadState.ThumbSticks.Right.Y);

					// Stick sniping moves the crosshair up to 26 units per call and applies the
					// same clamps as mouse sniping.
					var ss = CrossHairPositionWorldUnmodified + (stick * 26);

					Vector2.Clamp(ref ss, ref GlobalShare.Camera.Min, ref GlobalShare.Camera.Max, out ss);

					CrossHairPositionWorld = ss;

					var angle = Utility.AngleBetweenVectors(Position, CrossHairPositionWorld);

					var dist = Vector2.Distance(Position, CrossHairPositionWorld);

					if (dist > 2400)
					{
						dist = 2400;
					}
					if (dist < 300) dist = 300;

					CrossHairPositionWorld = Utility.GetVectorFromDistanceAndAngle(Position, dist, angle);

					CrossHairPositionWorldUnmodified = CrossHairPositionWorld;

					CrossHairPosition = new Vector2(GlobalShare.NativeResolution.X, GlobalShare.NativeResolution.Y) / 2;

					// Aim only changes when the crosshair is outside a box around the soldier (±20
					// across, 40 above, 28 below). This avoids wild turns when it sits on top of
					// him.
					if ((CrossHairPositionWorld.X < Position.X - 20 || CrossHairPositionWorld.X > Position.X + 20) ||
					    CrossHairPositionWorld.Y < Position.Y - 40 || CrossHairPositionWorld.Y > Position.Y + 28)
					{
						Vector2 poo = CrossHairPositionWorld - WeaponManager.SelectedWeapon.Muzzle.WorldPosition;
						AimVector = poo;
						UpdateAim(ref AimVector);
					}
				}
				else
				{
					// Without sniping, the gamepad crosshair is drawn 400 units along the aim from
					// 28 above Position.
					CrossHairPositionWorld = Position;
					CrossHairPositionWorld.Y -= 28;

					var add = AimVector*400;

					// With no aim, the crosshair is placed straight ahead in the facing direction.
					if (AimVector == Vector2.Zero)
					{
						add = new Vector2(400, 0);

						if (_facingDirection == Facing.Left)
							add.X = -add.X;
					}

					CrossHairPositionWorld += add;

					CrossHairPosition = GlobalShare.Camera.WorldToScreen(CrossHairPositionWorld);
					CrossHairPositionWorldUnmodified = CrossHairPositionWorld;
				}
			}
			// Builds this frame's input from the shared device states, the final aim, the random
			// seed and the sniper flag.
			Input = new SoldierInput(this, ref LastInput, ref GlobalShare.InputState.CurrentGamePadState, ref GlobalShare.InputState.CurrentKeyboardState, ref GlobalShare.InputState.CurrentMouseState, AimVector, RandomValues.Seed, IsSniping);
		}


        /// <summary>
        /// Turns a target direction into AimAngle and a unit AimVector. Y is negated on the way in
        /// and back out, because screen Y points down.
        /// </summary>
        private void UpdateAim(ref Vector2 target)
        {
            if (!IsSniping)
            {
                // When not sniping, a target on the other side horizontally is taken as is,
                // without rebuilding through the angle, so turning around is instant.
                if ((target.X < 0 && AimVector.X > 0) || (target.X > 0 && AimVector.X < 0))
                {
                    AimVector = target;
                    return;
                }
                // A zero target keeps the current aim.
                if (target == Vector2.Zero)
                    return;
            }

            AimAngle = (float)Math.Atan2(-target.Y, target.X);

            if (GlobalShare.IsGamepad)
            {
                // On gamepad, the aim turns part of the way from the current AimVector toward the
                // target. Example: current 0, target 0.8 rad gives turn -0.8, step 0.125 × 0.8 =
                // 0.1, new angle 0.1.
                double poo = Math.Atan2(-AimVector.Y, AimVector.X);

                var targetAngle = (float)poo;
                float maxTurnAngle = .125f;
                var turn = targetAngle - AimAngle;
                while (turn > MathHelper.Pi) turn -= MathHelper.TwoPi;
                while (turn < -MathHelper.Pi) turn += MathHelper.TwoPi;
                // The step is 12.5% of the remaining wrapped difference. It shrinks as the aim
                // closes in, giving an ease-out.
                maxTurnAngle *= Math.Abs(turn);
                if (turn < 0)
                    AimAngle = targetAngle + Math.Min(maxTurnAngle, -turn);
                else
                    AimAngle = targetAngle - Math.Min(maxTurnAngle, turn);
            }

            AimVector = Utility.RadiansToVector2(AimAngle);
            AimVector.Y = -AimVector.Y;
        }

		/// <summary>
		/// Replaces the shake range, speed and fade rate. These fields are static, so this affects
		/// every soldier's shake.
		/// </summary>
		public void ShakeCamera(Vector2 minShake, Vector2 maxShake, Vector2 Velocity, float FadeSpeed)
		{
			_fadeSpeed = FadeSpeed;
			_minShake = minShake;
			_maxShake = maxShake;
			_shakeVelocity = Velocity;
		}

		/// <summary>
		/// Adds to the current shake instead of replacing it, so overlapping shakes stack. The fade
		/// rate is still replaced.
		/// </summary>
		public void AddShakeCamera(Vector2 minShake, Vector2 maxShake, Vector2 Velocity, float FadeSpeed)
		{
			_fadeSpeed = FadeSpeed;
			_minShake += minShake;
			_maxShake += maxShake;
			_shakeVelocity += Velocity;
		}

		/// <summary>
		/// Called once per local update. It fades the shake settings toward their defaults and
		/// moves Shakes back and forth between the current minimum and maximum.
		/// </summary>
		private void UpdateShake()
		{
			// Adjust values by fade speed
			if (_maxShake != _defaultMax)
			{
				// Each setting moves toward its default by _fadeSpeed per call. Example: a hit
				// with velocity 80 and fade 1.5 returns to the default 1.5 after about 52 calls.
				AdjustValue(ref _maxShake, ref _defaultMax, _fadeSpeed);
			}

			if (_minShake != _defaultMin)
				AdjustValue(ref _minShake, ref _defaultMin, _fadeSpeed);
			if (_shakeVelocity != _defaultVelocity)
				AdjustValue(ref _shakeVelocity, ref _defaultVelocity, _fadeSpeed);

			// Update positions
			if (_shakeX)
			{
				// Each axis climbs until it passes the maximum, then falls until it passes the
				// minimum. Once the range fades to the zero defaults, the swing shrinks to almost
				// nothing.
				if (Shakes.X > _maxShake.X)
				{
					_shakeX = false;
				}
				else
				{
					Shakes.X += _shakeVelocity.X;
				}
			}
			else
			{
				if (Shakes.X < _minShake.X)
				{
					_shakeX = true;
				}
				else
				{
					Shakes.X -= _shakeVelocity.X;
				}
			}

			if (_shakeY)
			{
				if (Shakes.Y > _maxShake.Y)
				{
					_shakeY = false;
				}
				else
				{
					Shakes.Y += _shakeVelocity.Y;
				}
			}
			else
			{
				if (Shakes.Y < _minShake.Y)
				{
					_shakeY = true;
				}
				else
				{
					Shakes.Y -= _shakeVelocity.Y;
				}
			}
		}

		/// <summary>
		/// Shared by every soldier. Die clears the range and speed when the local soldier dies.
		/// </summary>
		private static bool _shakeY;
		
		private static Vector2 _maxShake = new Vector2(3, 3);
		private static Vector2 _minShake = new Vector2(-3, -3);
		private static Vector2 _shakeVelocity = new Vector2(.1f, .2f);

		private static bool _shakeX = true;

		/// <summary>
		/// Fade targets: zero range, so the shake dies out, and speed 1.5.
		/// </summary>
		private static Vector2 _defaultMax = new Vector2(0, 0);
		private static Vector2 _defaultMin = new Vector2(0, 0);

		private static Vector2 _defaultVelocity = new Vector2(1.5f, 1.5f);

		private static float _fadeSpeed = .1f;

		/// <summary>
		/// Moves each component toward its default by speed and never past it. Example: X 3,
		/// default 0, speed 1.5 gives 1.5, then 0.
		/// </summary>
		private static void AdjustValue(ref Vector2 current, ref Vector2 @default, float speed)
		{
			if (current.X > @default.X)
			{
				current.X -= speed;

				if (current.X < @default.X)
					current.X = @default.X;
			}

			if (current.X < @default.X)
			{
				current.X += speed;

				if (current.X > @default.X)
					current.X = @default.X;
			}

			if (current.Y > @default.Y)
			{
				current.Y -= speed;

				if (current.Y < @default.Y)
					current.Y = @default.Y;
			}

			if (current.Y < @default.Y)
			{
				current.Y += speed;

				if (current.Y > @default.Y)
					current.Y = @default.Y;
			}
		}

		/// <summary>
		/// Damages the player
		/// </summary>
		/// <param name="source">Who did the damage</param>
		/// <param name="damageType">Kind of damage</param>
		/// <param name="p">Amount of damage</param>
		internal void Damage(Soldier source, DamageType damageType, float p)
		{
			// Remembered so the camera can follow this source when the soldier dies.
			LastDamagedBy = source;

			// Any hit cancels sniper zoom.
			if (IsSniping)
			{
				IsSniping = false;
			}

			if (IsLocal)
			{
				BloodEffectAlpha = 0.9f;
				// A local hit shakes the camera by the class's ShakeWhenHitAmount in each
				// direction, with speed 80 fading at 1.5 per call.
				ShakeCamera(
				new Vector2(-_classDataCurrent.Attributes.ShakeWhenHitAmount,
					-_classDataCurrent.Attributes.ShakeWhenHitAmount),
				new Vector2(_classDataCurrent.Attributes.ShakeWhenHitAmount,
					_classDataCurrent.Attributes.ShakeWhenHitAmount),
				new Vector2(80, 80), 1.5f);
				// Update HUD
				GlobalShare.HUD.UpdateLife();
				GlobalShare.HUD.Show();

				GlobalShare.Rumbler.AddRumble(GlobalShare.ControllingPlayer, 1.0f, 1.0f, .2f,
					Rumble.Shape.LinearInvert);
			}

			// Fall damage plays its own sound, plus a death cue when it brings Life to zero or
			// below.
			if (damageType == DamageType.Fall)
			{
				Life -= (int)p;

				GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Fall_Damage, this);

				if (Life <= 0)
					GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Fall_Death, this);
			}
			else
			{
				Life -= (int)p;

				GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Hit, this);
			}

			// Life is floored at 0 here. Damage does not call Die.
			Life = Life < 0 ? 0 : Life;

			// Every hit restarts the regeneration lockout.
			LifeRegenLockout = LifeRegenLockoutWait;

            // Slow down for a second
		    elapsedSlowTime = 0;

            // Hits during a slowdown make it stronger in 0.1 steps, applied while the modifier is
            // below 2, and restart its one-second timer.
            if (slowdown)
		    {
                if (speedReductionModifier < 2)
                    speedReductionModifier += 0.1f;

		    }
            else
            {
                slowdown = true;
                speedReductionModifier = 1.1f;
            }
		}

		/// <summary>
		/// Kills the soldier
		/// </summary>
		/// <param name="killer">Who killed the soldier</param>
		/// <param name="cleanupOnly">Only clean up, without scoring</param>
		public void Die( Soldier killer, bool cleanupOnly)
		{
			// Does nothing without a world, and nothing unless Active, so a second call for the
			// same death has no effect.
			if (GlobalShare.world == null) return;

			if (Active)
			{
				if (!cleanupOnly)
				{
					Deaths++;

					if (killer != null)
					{

						// Suicide, or death with no killer, costs the victim a point. In Team
						// Deathmatch it also costs his team one.
						if (killer == this)
						{
							killer.Score--;

							if (GlobalShare.world.GameType == GameType.TeamDeathmatch)
								RulesEngine.RemoveTeamPoint(PlayerData.Team);
						}
						else
						{
							killer.Score++;

							if (GlobalShare.world.GameType == GameType.TeamDeathmatch)
								RulesEngine.AddTeamPoint(killer.PlayerData.Team);
						}
					}
					else
					{
						Score--;

						if (GlobalShare.world.GameType == GameType.TeamDeathmatch)
							RulesEngine.RemoveTeamPoint(PlayerData.Team);
					}

				GlobalShare.world.ScoreScreen.ScheduleRefresh();

					
				}
				// DEAD
				StateMachine.ChangeState(StateMachine.GetState(Soldier_State.Dead));
				// The soldier enters the Dead state, his weapons are cleaned up, and all bodies
				// sleep so they stop colliding.
				WeaponManager.CleanUp();

				// disable physials
				Body.IsSleeping = true;
				_headBody.IsSleeping = true;
				_upperBody.IsSleeping = true;
				_rLowerLegBody.IsSleeping = true;
				_rUpperLegBody.IsSleeping = true;
				_lLowerLegBody.IsSleeping = true;
				_lUpperLegBody.IsSleeping = true;
				_lowerWaistBody.IsSleeping = true;

				Input.IsSniperMode = false;

				if (IsSniping)
					IsSniping = false;

				if (IsLocal)
				{
				    if (!cleanupOnly)
				    {
				        // The camera follows whoever last damaged the soldier, not the killer
				        // argument. Update ends this after 3 seconds.
				        trackKiller = true;
				        elapsedDeathTrack = 0;

				        if (LastDamagedBy != null)
				            GlobalShare.Camera.TrackingPoly = LastDamagedBy.CameraPosition;
				    }

					// The dead camera zooms out toward 0.8 and the shared shake is cleared.
					GlobalShare.Camera.TargetZoom = .8f;

					_minShake = Vector2.Zero;
					_maxShake = Vector2.Zero;
					_shakeVelocity = Vector2.Zero;
					Shakes = Vector2.Zero;


                    GlobalShare.Rumbler.AddRumble(GlobalShare.ControllingPlayer, 1.0f, 1.0f, .5f,
						Rumble.Shape.LinearInvert);
				}

		        if (!cleanupOnly)
		        {
		            // Disable pack
		            Pack.Initialize();

		            // Kills by the local player count toward his stats and XP. If he killed
		            // himself, it counts as a suicide.
		            if (killer == GlobalShare.LocalPlayer.Soldier)
		            {
		                // Local player killed this guy

		                if (this != killer)
		                {
		                    GlobalShare.LocalPlayer.MatchStats.Kills++;

		                    GlobalShare.world.XpTracker.AddXP(XPType.Kill, 50, Position);

		                    if (GlobalShare.world.GameType == GameType.CaptureTheFlag)
		                    {
		                        // For a Red victim this picks the green flag and the blue base.
		                        // Otherwise it picks the red flag and red base.
		                        var flag = PlayerData.Team == Team.Red
		                            ? GlobalShare.world.FlagGreen
		                            : GlobalShare.world.FlagRed;

		                        var flagBase = PlayerData.Team == Team.Red
		                            ? GlobalShare.world.FlagBaseBlue
		                            : GlobalShare.world.FlagBaseRed;

		                        const float defDist = 700;

		                        var myDistFromBase = Vector2.Distance(Position, flagBase.Position);
		                        var flagDistFromBase = Vector2.Distance(flag.Position, flagBase.Position);

		                        // A base defence needs both the victim and that flag within 700 of
		                        // the base. Example: victim 650 away and flag at the base gives
		                        // 150 more XP.
		                        if (flagDistFromBase <= defDist && myDistFromBase <= defDist)
		                        {
		                            GlobalShare.LocalPlayer.MatchStats.BasesDefended++;


		                            GlobalShare.world.XpTracker.AddXP(XPType.BaseDefense, 150,
		                                GlobalShare.LocalPlayer.Soldier.Position);
		                        }
		                    }

		                    GlobalShare.HUD.AlertSystem.AddPlayerKillAlert(PlayerData);
		                }
		                else
		                {
		                    GlobalShare.LocalPlayer.MatchStats.Suicides++;
		                }
		            }
		            else
		            {
						// A kill with no killer is shown with the victim in both slots of the
						// alert.
						if (killer == null)
							GlobalShare.HUD.AlertSystem.AddKillAlert(PlayerData, PlayerData);
						else
						{
							if (IsLocal)
							{
								GlobalShare.LocalPlayer.MatchStats.Deaths++;
								GlobalShare.HUD.AddPlayerDeathAlert(killer.PlayerData);
							}
							
							GlobalShare.HUD.AlertSystem.AddKillAlert(PlayerData, killer.PlayerData);
						}
		            }

					// Play death sounds too bad!
					GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Die, this);
				}

				// stop idle amination
				if(_idleAnimation.Active)
					_idleAnimation.Stop();

				// Cleared last, so the branches above still see the soldier as active.
				Active = false;
			}
		}

		/// <summary>
		/// By operator precedence, the condition is (visible and spawned) or (remote and sniping).
		/// Remote snipers' additive weapon effects therefore show even when not visible.
		/// </summary>
		public void DrawAddative(SpriteBatch sb)
		{
			if (Visible && HasSpawnedIntial || !IsLocal && IsSniping)
			{
				WeaponManager.DrawAddative(sb);
			}
		}

		public void DrawBack(SpriteBatch sb)
		{
		}

        /// <summary>
        /// Weapons draw before the skeleton.
        /// </summary>
        public void Draw(SpriteBatch sb, float elapsed, ref float layer)
        {
            if (Visible && Initialized && HasSpawnedIntial)
            {
                WeaponManager.Draw(sb);
                // While invincible, the skeleton only draws on even sync ticks, which makes it
                // blink.
                if (!IsInvincible || GlobalShare.world.SyncTick % 2 == 0)
                   Skeleton.DrawSorted(sb);
            }
        }

		/// <summary>
		/// Builds the collision bodies and loads the soldier classes
		/// </summary>
		public void LoadCollisions()
		{

			// Builds the main movement polygon and seven hitbox bodies, then loads all three class
			// skeletons. Every body is left asleep until Initialize.
			Pack.LoadCollisions();

			Body = new Body();

			// Hexagon around Position, from 20 above to 47 below and 30 to each side. Only this
			// shape meets walls and ladders.
			var v = new List<Vector2>()
                            {
                                new Vector2(0, -20),
                                new Vector2(30, 0),
                                new Vector2(30, 13),
                                new Vector2(-1, 47),
                                new Vector2(-30, 13),
                                new Vector2(-30, 0)
                            };

			SoldierPolygon = Body.SetPolygon(v);
			SoldierPolygon.Type = CollisionCatagory.Player;
			SoldierPolygon.CollidesWith = CollisionCatagory.Wall | CollisionCatagory.Ladder;
			Body.Tag = this;

			_headBody = new Body();
			var h = new List<Vector2>()
                            {
                                new Vector2(-8, -8),
                                new Vector2(8, -8),
                                new Vector2(8, 8),
                                new Vector2(-8, 8)
                            };

			// Hitboxes are typed Invulnerable and collide only with projectiles, so they never
			// push the soldier around.
			_headHitbox = _headBody.SetPolygon(h);
			_headHitbox.Type = CollisionCatagory.Invulnerable;
			_headHitbox.CollidesWith = CollisionCatagory.Projectile;
			_headBody.Tag = this;


			_upperBody = new Body();

		    var upbodyPoints = new List<Vector2>()
		    {
		        new Vector2(-20, -15),
		        new Vector2(20, -15),
		        new Vector2(20, 15),
		        new Vector2(-20, 15)
		    };

			UpperBodyHitbox = _upperBody.SetPolygon(upbodyPoints);
			UpperBodyHitbox.Type = CollisionCatagory.Invulnerable;
			UpperBodyHitbox.CollidesWith = CollisionCatagory.Projectile;
			_upperBody.Tag = this;


            // Upper legs share one 40 by 20 box shape, lower legs a 30 by 20 box, and the waist a
            // 28 by 28 box.
            upbodyPoints = new List<Vector2>()
		    {
		        new Vector2(-20, -10),
		        new Vector2(20, -10),
		        new Vector2(20, 10),
		        new Vector2(-20, 10)
		    };

			_rUpperLegBody = new Body();
			_rUpperLegHitbox = _rUpperLegBody.SetPolygon(upbodyPoints);
			_rUpperLegHitbox.Type = CollisionCatagory.Invulnerable;
			_rUpperLegHitbox.CollidesWith = CollisionCatagory.Projectile;
			_rUpperLegBody.Tag = this;

			_lUpperLegBody = new Body();
			_lUpperLegHitbox = _lUpperLegBody.SetPolygon(upbodyPoints);
			_lUpperLegHitbox.Type = CollisionCatagory.Invulnerable;
			_lUpperLegHitbox.CollidesWith = CollisionCatagory.Projectile;
			_lUpperLegBody.Tag = this;
           

            upbodyPoints = new List<Vector2>()
		    {
		        new Vector2(-15, -10),
		        new Vector2(15, -10),
		        new Vector2(15, 10),
		        new Vector2(-15, 10)
		    };

			_rLowerLegBody = new Body();
			_rLowerLegHitbox = _rLowerLegBody.SetPolygon(upbodyPoints);
			_rLowerLegHitbox.Type = CollisionCatagory.Invulnerable;
			_rLowerLegHitbox.CollidesWith = CollisionCatagory.Projectile;
			_rLowerLegBody.Tag = this;

			_lLowerLegBody = new Body();
			_lLowerLegHitbox = _lLowerLegBody.SetPolygon(upbodyPoints);
			_lLowerLegHitbox.Type = CollisionCatagory.Invulnerable;
			_lLowerLegHitbox.CollidesWith = CollisionCatagory.Projectile;
            _lLowerLegBody.Tag = this;

			

			upbodyPoints.Clear();
			upbodyPoints.Add(new Vector2(-14, -14));
			upbodyPoints.Add(new Vector2(14, -14));
			upbodyPoints.Add(new Vector2(14, 14));
			upbodyPoints.Add(new Vector2(-14, 14));

			_lowerWaistBody = new Body();
			_lowerWaistHitBox = _lowerWaistBody.SetPolygon(upbodyPoints);
			_lowerWaistHitBox.Type = CollisionCatagory.Invulnerable;
			_lowerWaistHitBox.CollidesWith = CollisionCatagory.Projectile;
			_lowerWaistBody.Tag = this;
			Initialized = false;

			// Each class loads its own skeleton file. The class data sets are kept so switching
			// classes later needs no reload.
			_classDataStriker = new SoldierClassData(SoldierType.Striker, this,
					OpenSkeleton(GlobalShare.SharedContent, Utility.GetXMLPath("Content/Skeletons/skeleton_striker.sk")));

			_classDataGrunt = new SoldierClassData(SoldierType.Grunt, this,
					OpenSkeleton(GlobalShare.SharedContent, Utility.GetXMLPath("Content/Skeletons/skeleton_grunt.sk")));
			
			_classDataDestoryer = new SoldierClassData(SoldierType.Destroyer, this,
					OpenSkeleton(GlobalShare.SharedContent, Utility.GetXMLPath("Content/Skeletons/skeleton_destroyer.sk")));

			// Type starts Undecided, so this always runs the full Grunt switch and fills the bone
			// fields.
			SetClass(SoldierType.Grunt);

			// The bodies stay asleep until Initialize spawns the soldier.
			Body.IsSleeping = true;
			_headBody.IsSleeping = true;
			_upperBody.IsSleeping = true;
			_rLowerLegBody.IsSleeping = true;
			_rUpperLegBody.IsSleeping = true;
			_lLowerLegBody.IsSleeping = true;
			_lUpperLegBody.IsSleeping = true;
			_lowerWaistBody.IsSleeping = true;
		}

		/// <summary>
		/// Way soldier is facing
		/// </summary>
		public Facing FacingDirection
		{
			get { return _facingDirection; }
			set
			{
				_facingDirection = value;

				// The foley cue only plays when the skeleton actually flips, so setting the same
				// facing again is silent.
				if (value == Facing.Left)
				{
					if (!Skeleton.Flip)
						GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Move_Foley_Left, this);

					Skeleton.Flip = true;
				}
				else
				{
					if (Skeleton.Flip)
						GlobalShare.AudioEngine.PlayCue(SoundEffects.Soldier_Move_Foley_Right, this);

					Skeleton.Flip = false;
				}
			}
		}

		/// <summary>
		/// Determines if player can jump, i.e. the jump button was just pressed
		/// </summary>
		public bool CanJump
		{
			get
			{
				// True only on the frame the jump input goes from released to pressed.
				if (!LastInput.IsJumping && Input.IsJumping)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Center of the main body. Feet are HalfHeight below it.
		/// </summary>
		public Vector2 Position { get; set; }

		public Vector2 RayNormal
		{
			get { return _rayNormal; }
		}

		public bool IsSniping
		{
			get { return _isSniping; }

			set
			{
				if (_isSniping != value)
				{
					_isSniping = value;

					// Only the local player changes zoom and recentres the camera when sniping
					// toggles.
					if (IsLocal)
					{
						if (!value)
						{
							// Leaving sniping returns to the weapon's zoom and turns off camera
							// clamping.
							GlobalShare.Camera.TargetZoom = WeaponManager.SelectedWeapon.ZoomValue;
							CameraPosition.Clamp = false;
						}
						else
						{
							GlobalShare.Camera.TargetZoom = Settings.SniperZoom;
						}


						// Recentres the camera ahead of the soldier along the aim, scaled by
						// InvZoom, so the view jumps to it instead of sliding.
						CameraPosition.Position = Position + new Vector2(AimVector.X * (450 * GlobalShare.Camera.InvZoom), AimVector.Y * (250 * GlobalShare.Camera.InvZoom));
						GlobalShare.Camera.SetPosition(CameraPosition.Position);
					}
				}
			}
		}
	}
}

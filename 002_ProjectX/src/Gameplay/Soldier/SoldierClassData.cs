/*
 * Sets up a soldier for one of three types and draws the marker above its head. The
 * SoldierClassData constructor loads animations onto the given skeleton, then builds a
 * WeaponManager and a SoldierStateMachine that both hold a reference back to it, then picks
 * attributes and a per-weapon table by type. SoldierInfoDisplay shares font and icon content
 * across all instances, loaded by whichever instance is built first. For the local player it shows
 * a star or reload icon that StatusChange swaps in with a bounce tween; for other players it shows
 * the gamer tag in team colour. SetPlayerData must be called before DrawAdditive, which reads the
 * player it stores.
 */
using Discord;
using Discord.Graphics;
using Discord.SkeletalAnimation;
using Discord.Tween;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ProjectX.Weapons;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ProjectX.Gameplay.Soldier
{
    /// <summary>
    /// Per-type movement speeds, armor and hit-shake amount, filled from Settings by the
    /// SoldierClassData constructor.
    /// </summary>
    public struct SoldierAttributes
    {
        public float Speed_Walk;
        public float Speed_Run;
        public float Speed_Climb;
        public float Armor;
        public int ShakeWhenHitAmount;
        public SoldierAttributes(float speed_walk,float speed_run,float speed_climb,float armor,int shake)
        {
            Speed_Walk = speed_walk;
            Speed_Run = speed_run;
            Speed_Climb = speed_climb;
            Armor = armor;
            ShakeWhenHitAmount = shake;
        }
    }
    /// <summary>
    /// Holds one soldier's animations, all opened against that soldier's skeleton, together with
    /// its weapon manager, state machine and type-specific numbers.
    /// </summary>
    public class SoldierClassData
    {
        public WeaponManager WeaponManager;
        public Skeleton Skeleton;
        public Animation IdleAnimation;
        public SoldierStateMachine SoldierStateMachine;
        public Soldier Soldier;
        public SoldierType SoldierType;
        public SoldierAttributes Attributes;
        internal Animation 
            AnimationClimb_GetOn,
            AnimationClimb_Move,
            AnimationClimb_Slide,
            AnimationCrouch,
            AnimationCrouch_Walk,
            AnimationDeath_forward,
            AnimationDeath_back,
            AnimationDeath_fall,
            AnimationJump,
            AnimationJumpForward,
            AnimationJumpBack,
            AnimationRoll,
            AnimationRun,
            AnimationSlideStop,
            AnimationWalk,
            AnimationWalk_Move,
            AnimationFall_Recover,
            AnimationWin;
        public int ShakeWhenHitAmount;
        /// <summary>
        /// Integer per WeaponType for this soldier type. For every listed weapon the value rises
        /// from Striker to Grunt to Destroyer; for example, M4 is 12, 15 and 18.
        /// </summary>
        public Dictionary<WeaponType, int> WeaponDamageDictionary;
        public SoldierClassData(SoldierType type,Soldier soldier, Skeleton skeleton)
        {
            // Skeleton and SoldierType must be set before LoadAnimation. It opens every file
            // against Skeleton and branches on the SoldierType field, not on its own parameter.
            Skeleton = skeleton;
            Soldier = soldier;
            SoldierType = type;
            LoadAnimation(type);
            // The weapon manager is created first because the state machine's constructor takes
            // it.
            WeaponManager = new WeaponManager(this);
            SoldierStateMachine = new SoldierStateMachine(this,WeaponManager);
            // The same 0.8 scale is used for every type.
            skeleton.SkeletonScale = 0.8f;
            // Attributes and the table are assigned only after the state machine exists. A type
            // other than these three leaves Attributes all zero and WeaponDamageDictionary null.
            switch (type)
            {
                case SoldierType.Striker:
                    Attributes = new SoldierAttributes(Settings.WalkSpeed_Striker, Settings.RunSpeed_Striker,Settings.ClimbSpeed_Striker,Settings.Armor_Striker,Settings.Shake_hit_Striker);
                    WeaponDamageDictionary = new Dictionary<WeaponType, int>() { { WeaponType.Sniper, 1 },
                                                                                         { WeaponType.SAW, 10 }, { WeaponType.Autoglock, 6 },
                                                                                         { WeaponType.RagingBull, 4 }, { WeaponType.M4, 12 },
                                                                                         { WeaponType.Hk45, 3 } };
                    break;
                case SoldierType.Grunt:
                    Attributes = new SoldierAttributes(Settings.WalkSpeed_Grunt, Settings.RunSpeed_Grunt, Settings.ClimbSpeed_Grunt, Settings.Armor_Grunt, Settings.Shake_hit_Grunt);
                    WeaponDamageDictionary = new Dictionary<WeaponType, int>() { { WeaponType.Sniper, 2 },{ WeaponType.SAW, 12 },
                                                                                         { WeaponType.Autoglock, 10 },{ WeaponType.RagingBull, 6 },
                                                                                         { WeaponType.M4, 15 },{ WeaponType.Hk45, 4 } };
                    break;
                case SoldierType.Destroyer:
                    Attributes = new SoldierAttributes(Settings.WalkSpeed_Destroyer, Settings.RunSpeed_Destroyer, Settings.ClimbSpeed_Destroyer, Settings.Armor_Destroyer, Settings.Shake_hit_Destroyer);
                    WeaponDamageDictionary = new Dictionary<WeaponType, int>() { { WeaponType.Sniper, 3 }, { WeaponType.SAW, 14 },
                                                                                         { WeaponType.Autoglock, 15 },{ WeaponType.RagingBull, 8 },
                                                                                         { WeaponType.M4, 18 },{ WeaponType.Hk45, 5 } };
                    break;
            }
        }
        /// <summary>
        /// Most clips come from the same light2 files for every type; only the run and win clips
        /// depend on type. Each clip gets a Blend flag once it is loaded.
        /// </summary>
        private void LoadAnimation(SoldierType type)
        {
            IdleAnimation = Discord.SkeletalAnimation.xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_idle.an"));
            AnimationClimb_GetOn = Discord.SkeletalAnimation.xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_climb_geton.an"));
            AnimationClimb_Move = Discord.SkeletalAnimation.xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_climb.an"));
            AnimationClimb_Slide = Discord.SkeletalAnimation.xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_climb_slide.an"));
            // Climb, crouch, jump, walk, run, slide-stop and fall-recover clips get Blend true.
            // The roll is the only clip set to false, and death, idle and walk-move keep their
            // loaded value.
            AnimationClimb_Slide.Blend = true;
            AnimationClimb_GetOn.Blend = true;
            AnimationClimb_Move.Blend = true;
            AnimationCrouch = Discord.SkeletalAnimation.xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_crouch.an"));
            AnimationCrouch_Walk = Discord.SkeletalAnimation.xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_crouch_walk.an"));
            AnimationCrouch.Blend = true;
            AnimationCrouch_Walk.Blend = true;
            AnimationDeath_forward = Discord.SkeletalAnimation.xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_death.an"));
            AnimationDeath_back = Discord.SkeletalAnimation.xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_death_back.an"));
            AnimationDeath_fall = Discord.SkeletalAnimation.xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_fall_death.an"));
            AnimationJump = Discord.SkeletalAnimation.xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_jump.an"));
            AnimationJumpForward = Discord.SkeletalAnimation.xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_jump_forward.an"));
            AnimationJumpBack = Discord.SkeletalAnimation.xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_jump_back.an"));
            AnimationWalk = Discord.SkeletalAnimation.xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_walk.an"));
            AnimationFall_Recover = Discord.SkeletalAnimation.xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_fall_recover.an"));
            AnimationJump.Blend = true;
            AnimationJumpBack.Blend = true;
            AnimationJumpForward.Blend = true;
            AnimationRoll = Discord.SkeletalAnimation.xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_rolldive.an"));
            AnimationRoll.Blend = false;
            AnimationFall_Recover.Blend = true;
            // AnimationRun and AnimationWin are set only in these cases. The AnimationRun.Blend
            // line below reads AnimationRun, so a type outside these three fails there.
            switch (SoldierType)
            {
                case SoldierType.Destroyer:
                    // Destroyer is the only type with its own run file. Striker and Grunt share
                    // light2_run and differ only in their win clip.
                    AnimationRun = xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/destroyer_run.an"));
                    AnimationWin = xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/destroyer_win.an"));
                    break;
                case SoldierType.Striker:
                    AnimationRun = xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_run.an"));
                    AnimationWin = xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/striker_win.an"));
                    break;
                case SoldierType.Grunt:
                    AnimationRun = xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_run.an"));
                    AnimationWin = xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/grunt_win.an"));
                    break;
            }
            AnimationSlideStop = Discord.SkeletalAnimation.xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_slidestop.an"));
            AnimationWalk_Move = xml.OpenAnimation(Skeleton, Utility.GetXMLPath("Content/Animations/light2_run_move.an"));
            AnimationWalk.Blend = true;
            AnimationRun.Blend = true;
            AnimationSlideStop.Blend = true;
        }

    }
    /// <summary>
    /// Draws the overhead marker for one soldier. It holds a small state machine for cross-fading
    /// the local player's status icon.
    /// </summary>
    public class SoldierInfoDisplay
    {
        private const float star_size = 0.5f;
        private const float reload_size = 0.7f;
        private const float Tween_Speed = 2f;
        private PlayerData player;
        private Soldier soldier;
        /// <summary>
        /// Static because they are shared by every instance and loaded only once.
        /// </summary>
        private static SpriteFont spriteFont;
        private static Texture2D starTexture;
        private static Vector2 starOrigin;
        private static Rectangle SourceRect;
        private static Discord.Graphics.Sprite Round;
        /// <summary>
        /// CurrentStatus is the icon shown at rest, and ChangeTo is the one fading in. After each
        /// swap they trade places, so ChangeTo then holds the previous icon.
        /// </summary>
        private PlayerIconStatus CurrentStatus = PlayerIconStatus.Star;
        private PlayerIconStatus ChangeTo = PlayerIconStatus.Star;
        /// <summary>
        /// ChangeStatus is true while a transition cycle is running. ChangeSuccess is true during
        /// the hold phase after a swap and false during a fade.
        /// </summary>
        private bool ChangeStatus = false;
        private bool ChangeSuccess = false;
        private float CurrentSize = star_size;
        private float CurrentAlpha = 1;
        private float ChangeSize = 0;
        private float ChangeAlpha = 0;
        private float ElapsedChange = 0;

        public SoldierInfoDisplay(Soldier s)
        {
            soldier = s;
            // Round is loaded last, so a null Round means the shared content has not been loaded
            // yet. Later instances skip the loading.
            if(Round == null)
            {
                spriteFont = GlobalShare.SharedContent.Load<SpriteFont>("Fonts//bank27");
                // Negative spacing tightens the glyphs of this font for every user, because the
                // font object is shared.
                spriteFont.Spacing = -10f;
                Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "star2", out SourceRect, out starTexture);
                starOrigin = new Vector2(SourceRect.Width / 2f, SourceRect.Height / 2f);
                Round = Loader.LoadTextureFromDecalPrefab(GlobalShare.SharedContent, "round");
            }
        }
        /// <summary>
        /// The tag's centre is measured once here and reused as the origin for the normal name
        /// draw. DrawAdditive dereferences player, so this must run before it.
        /// </summary>
        public void SetPlayerData(PlayerData Playerdata)
        {
            player = Playerdata;
            player.GamerTagOrigin = spriteFont.MeasureString(player.GamerTag) / 2;
        }

        private Microsoft.Xna.Framework.Color GetTeamColor(Team t)
        {
            // In Deathmatch every name uses one colour regardless of team. Teams other than Red
            // and Green fall back to WhiteSmoke.
            if (GlobalShare.world.GameType == GameType.Deathmatch) return Microsoft.Xna.Framework.Color.PeachPuff;
            switch (t)
            {
                case Team.Red:
                    return ColorScheme.RedTeamColor;
                case Team.Green:
                    return ColorScheme.GreenTeamColor;
            }
            return Microsoft.Xna.Framework.Color.WhiteSmoke;
        }

        /// <summary>
        /// A request made while a cycle is running is dropped, not queued. A new fade starts from
        /// zero size and alpha.
        /// </summary>
        public void StatusChange(PlayerIconStatus status)
        {
            if(ChangeStatus == false)
            {
                ChangeSize = 0;
                ChangeAlpha = 0;
                ChangeStatus = true;
                ChangeTo = status;
                ChangeSuccess = false;
                ElapsedChange = 0f;
            }
        }
        private void DrawStatus(SpriteBatch sb,PlayerIconStatus status,Vector2 position,float scale, Microsoft.Xna.Framework.Color color)
        {
            switch (status)
            {
                case PlayerIconStatus.Star:
                    sb.Draw(starTexture, position, SourceRect, color, 0, starOrigin, scale, SpriteEffects.None, 0);
                    break;
                case PlayerIconStatus.Reload:
                    Round.Draw(sb, position, color, 0, scale);
                    break;
            }
        }
        /// <summary>
        /// Statuses without their own size fall back to the star size.
        /// </summary>
        private float GetStatusSize(PlayerIconStatus status)
        {
            switch (status)
            {
                case PlayerIconStatus.Star:
                    return star_size;
                case PlayerIconStatus.Reload:
                    return reload_size;
            }
            return star_size;
        }
        /// <summary>
        /// elapsedTime advances the icon tween; gametime drives the talking pulse.
        /// </summary>
        public void DrawAdditive(SpriteBatch sb, Soldier Viewer,float elapsedTime, Microsoft.Xna.Framework.GameTime gametime)
        {
            // Nothing is drawn for a hidden or not yet spawned soldier, or while the viewing
            // soldier is dead.
            if (soldier.Visible == false || soldier.HasSpawnedIntial == false) return;
            if (Viewer.StateMachine.CurrentState.State == Soldier_State.Dead) return;
            // The marker sits 45 units above the head's world position.
            var Position = soldier.Head.WorldPosition; Position.Y -= 45;
            if (player == GlobalShare.LocalPlayer)
            {
                if (ChangeStatus== true)
                {
                    if(ChangeSuccess == false)
                    {    
                        // Fade phase: the current icon's alpha goes from 1 with change -1 and its
                        // size from its own size to zero. The incoming icon's alpha rises from 0
                        // and its size from zero to its own size, over Tween_Speed.
                        float CurrentStarSize = GetStatusSize(CurrentStatus);float ChangeToStarSize = GetStatusSize(ChangeTo);
                        CurrentAlpha = Bounce.EaseOut(ElapsedChange, 1, -1, Tween_Speed); CurrentSize = Bounce.EaseOut(ElapsedChange, CurrentStarSize, -CurrentStarSize, Tween_Speed);
                        ChangeAlpha = Bounce.EaseOut(ElapsedChange, 0, 1, Tween_Speed); ChangeSize = Bounce.EaseOut(ElapsedChange, 0, ChangeToStarSize, Tween_Speed);

                        // Once the fade runs past Tween_Speed, the icons swap and the values snap
                        // to their end points.
                        if (ElapsedChange > Tween_Speed)
                        {
                            ChangeSuccess = true;
                            var temp = CurrentStatus;
                            CurrentStatus = ChangeTo;
                            ChangeTo = temp;
                            ElapsedChange = 0f;
                            CurrentAlpha = 1; CurrentSize = ChangeToStarSize;
                            ChangeAlpha = 0; ChangeSize = 0;
                        }
                        else
                            ElapsedChange += elapsedTime;
                    }
                    else
                    {
                        // Hold phase. The cycle ends only when the star is current again.
                        // Otherwise, after another Tween_Speed of time, ChangeSuccess is cleared
                        // and a second fade runs back towards ChangeTo. Example: from Star,
                        // StatusChange(Reload) fades Star out and Round in, then swaps so Round is
                        // current and ChangeTo is Star. It holds for 2, fades back to Star and
                        // swaps again, and the next frame sees Star and stops.
                        if (CurrentStatus == PlayerIconStatus.Star)
                        {
                            ChangeStatus = false; //stopped
                        }
                        ElapsedChange += elapsedTime;
                        if (ElapsedChange > Tween_Speed)
                        {
                            ChangeSuccess = false;
                            ElapsedChange = 0;
                        }
                    }

                    // The incoming icon is drawn first, so the current icon is drawn over it.
                    DrawStatus(sb,ChangeTo,Position,ChangeSize,new Microsoft.Xna.Framework.Color(1f, 1f, 1f, ChangeAlpha));
                }
                DrawStatus(sb, CurrentStatus,Position, CurrentSize, new Microsoft.Xna.Framework.Color(1f, 1f, 1f, CurrentAlpha));
            }
            else
            {
                // Other players show a name instead of the icon. Bracketed, pulsing text appears
                // only for a non-bot player whose Gamer reports talking.
                if (!soldier.IsBot && player.Gamer != null && player.Gamer.IsTalking)
                {
                    // The shared StringBuilder is cleared and refilled each call to build "[tag]".
                    // Its origin is measured again because the brackets change the width.
                    GraphicUtil.Buttonbuilder.Remove(0, GraphicUtil.Buttonbuilder.Length);
                    GraphicUtil.Buttonbuilder.Append('[');
                    GraphicUtil.Buttonbuilder.Append(player.GamerTag);
                    GraphicUtil.Buttonbuilder.Append(']');
                    Vector2 origin = spriteFont.MeasureString(GraphicUtil.Buttonbuilder) / 2f;
                    // (sin(4t) + 1) / π ranges from 0 to about 0.64, so the text never reaches
                    // full team colour. At a sine peak of 1 it is 2/π, about 64% of the way from
                    // white, with a period of about 1.57 seconds.
                    var sinValue = ((float)Math.Sin(gametime.TotalGameTime.TotalSeconds * 4) + 1f) / (float)Math.PI;
                    var temp = Microsoft.Xna.Framework.Color.Lerp(Microsoft.Xna.Framework.Color.White * 1, GetTeamColor(player.Team), sinValue);
                    sb.DrawString(spriteFont, GraphicUtil.Buttonbuilder, Position, temp, 0, origin, 0.89f, SpriteEffects.None, 0);
                }
                else
                {
                    // The plain tag uses the origin cached in SetPlayerData and a slightly smaller
                    // scale than the talking label.
                    sb.DrawString(spriteFont, player.GamerTag, Position, GetTeamColor(player.Team), 0, player.GamerTagOrigin, 0.85f, SpriteEffects.None, 0);
                }
            }
        }
    }
}

/*
 * Central game values: version, screen toggles, menu default indices, display and audio defaults,
 * soldier movement and per-class kinematic values, camera smoothing, grenade timing and count,
 * developer toggles and AI range modifiers. Most fields are static readonly and fixed when the
 * type is initialized. Brightness, contrast, overscan, HUD, music, maxFallVelocity, the developer
 * toggles and the AI modifiers are plain statics, so other code can change them at run time.
 * GrenadeTime is read by ProjectileManager for the grenade fuse tint.
 */
using System;
using System.Xml.Serialization;

namespace ProjectX
{
    public class Settings
    {
        public static readonly int version = 1011;

        /// <summary>
        /// Both screen toggles are readonly, so changing either requires editing this value.
        /// </summary>
        public static readonly Boolean ShowAlphaScreen = false;
        public static readonly Boolean ShowIGScreen = true;

        public static readonly int DefaultGameIndex = 2;
        public static readonly int DefaultMapIndex = 0;
        public static readonly int DefaultDeathmatchScoreIndex = 2;
        public static readonly int DefaultTeamDeathmatchScoreIndex = 2;
        public static readonly int DefaultCtfScoreIndex = 1;
        public static readonly int DefaultTimeLimitIndex = 1;
        public static readonly int DefaultBots = 7;

        /// <summary>
        /// Display and audio defaults are writable statics, unlike the readonly match defaults
        /// above them.
        /// </summary>
        public static int DefaultBrightness = 50;
        public static int DefaultContrast = 50;

        public static int DefaultOverscanX = 0;
        public static int DefaultOverscanY = 0;

        public static bool DefaultAutoHideHUD = true;
        public static bool DefaultMusic = true;

        //soldier movement settings
        public static readonly float Gravity = 9.00F;
        public static readonly float Soldier_RollSpeed = 8.5F;
        public static readonly float Soldier_JumpHorzVelocity = 6.0F;
        public static readonly float Soldier_FallHorzVelocity = 5.0F;
        public static readonly float Soldier_CrouchWalkSpeed = 2.0F;
        public static readonly float SniperZoom = 0.6F;

        //grenade settings
        public static readonly float GrenadeTime = 3;

        public static readonly float CameraSmoothingSpeed = 0.13f;

        //Kinematic data
        public static readonly float RunSpeed_Striker = 7.4F;
        public static readonly float RunSpeed_Grunt = 6.5F;
        public static readonly float RunSpeed_Destroyer = 5.5F;
        public static readonly float WalkSpeed_Striker = 5.2F;
        public static readonly float WalkSpeed_Grunt = 4.7F;
        public static readonly float WalkSpeed_Destroyer = 4.2F;
        public static readonly float ClimbSpeed_Striker = 1.25F;
        public static readonly float ClimbSpeed_Grunt = 1.00F;
        public static readonly float ClimbSpeed_Destroyer = 0.9F;
        /// <summary>
        /// Armor values are per soldier class: Striker 1.25, Grunt 1.00, Destroyer 0.75.
        /// </summary>
        public static readonly float Armor_Striker = 1.25F;
        public static readonly float Armor_Grunt = 1.00F;
        public static readonly float Armor_Destroyer = 0.75F;

        /// <summary>
        /// Unlike the surrounding movement values, this one is writable at run time.
        /// </summary>
        public static float maxFallVelocity = 3.0f;


        /// <summary>
        /// Hit shake amounts are integers per class and fall from Striker to Destroyer.
        /// </summary>
        public static readonly int Shake_hit_Striker = 170;
        public static readonly int Shake_hit_Grunt = 100;
        public static readonly int Shake_hit_Destroyer = 40;

        //Grenade Count
        public static readonly int GrenadeCount = 3;

        

        //Developer Commands
        public static bool GodMod = false;
        public static bool HandiCamMode = false;

        //AI Time
        public static float AI_RangeModifier = 0.20F;
        /// <summary>
        /// The crouched modifier is the negative of the standing one.
        /// </summary>
        public static float AI_RangeModifier_Crouched = -0.20F;

        /// <summary>
        /// The path is resolved once, when the class is first initialized, through
        /// Utility.GetXMLPath.
        /// </summary>
        static readonly string SavePath = Discord.Utility.GetXMLPath("Content/settings.xml");

        public static void Save()
        {
            
        }

        public static void Load()
        {
            
        }
    }
}

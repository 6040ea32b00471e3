/*
 * Named string keys for sound effects and music, grouped by prefix into bullet impacts, grenade,
 * HUD events, menu, shell, soldier actions and footsteps, and music tracks. Each value equals its
 * field name. The fields are public static but not readonly, so any code can reassign a key at run
 * time, which changes what every later lookup through that field uses.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ProjectX{
    public static class SoundEffects{
        /// <summary>
        /// Impact keys vary by surface: concrete, earth, metal, wood and glass.
        /// </summary>
        public static string BulletHit_Concrete = "Impact_Concrete";
        public static string BulletHit_Earth = "Impact_Earth";
        public static string BulletHit_Metal = "Impact_Metal";
        public static string BulletHit_Wood = "Impact_Wood";
        public static string BulletHit_Glass = "Impact_Glass";
        /// <summary>
        /// Grenade keys cover the explosion and pulling the pin.
        /// </summary>
        public static string Grenade_Explode = "Grenade_Explode";
        public static string Grenade_PullPin = "Grenade_PullPin";
        /// <summary>
        /// HUD keys cover bonus pickups, flag events for both sides, kill messages, level-up, and
        /// match end and scoring.
        /// </summary>
        public static string HUD_Bonus_Ammo = "HUD_Bonus_Ammo";
        public static string HUD_Bonus_Health = "HUD_Bonus_Health";
        public static string HUD_Bonus_Pack = "HUD_Bonus_Pack";
        public static string HUD_Flag_Capture = "HUD_Flag_Capture";
        public static string HUD_Flag_Capture_Opponent = "HUD_Flag_Capture_Opponent";
        public static string HUD_Flag_Drop = "HUD_Flag_Drop";
        public static string HUD_Flag_Pickup = "HUD_Flag_Pickup";
        public static string HUD_Flag_Stolen = "HUD_Flag_Stolen";
        public static string HUD_Kill_Msg = "HUD_Kill_Msg";
        public static string HUD_LevelUp = "HUD_LevelUp";
        public static string HUD_Match_Over = "HUD_Match_Over";
        public static string HUD_Match_Scoring = "HUD_Match_Scoring";
        /// <summary>
        /// Menu keys; Select and Select2 each have an Alt variant alongside them.
        /// </summary>
        public static string Menu_Cancel = "Menu_Cancel";
        public static string Menu_Move = "Menu_Move";
        public static string Menu_Select = "Menu_Select";
        public static string Menu_Select2 = "Menu_Select2";
        public static string Menu_SelectAlt = "Menu_SelectAlt";
        public static string Menu_Select2Alt = "Menu_Select2Alt";
        public static string Shell_Fall = "Shell_Fall";
        /// <summary>
        /// Soldier action keys cover crouching, dying, ladders, fall damage and fall death.
        /// </summary>
        public static string Soldier_Crouch = "Soldier_Crouch";
        public static string Soldier_Die = "Soldier_Die";
        public static string Soldier_Dismount_Ladder = "Soldier_Dismount_Ladder";
        public static string Soldier_Fall_Damage = "Soldier_Fall_Damage";
        public static string Soldier_Fall_Death = "Soldier_Fall_Death";
        /// <summary>
        /// Footstep keys come in Left/Right pairs for each of concrete, earth, ladder, metal and
        /// wood, so a caller can choose by surface and by foot.
        /// </summary>
        public static string Soldier_Footstep_Concrete_Left = "Soldier_Footstep_Concrete_Left";
        public static string Soldier_Footstep_Concrete_Right = "Soldier_Footstep_Concrete_Right";
        public static string Soldier_Footstep_Earth_Left = "Soldier_Footstep_Earth_Left";
        public static string Soldier_Footstep_Earth_Right = "Soldier_Footstep_Earth_Right";
        public static string Soldier_Footstep_Ladder_Left = "Soldier_Footstep_Ladder_Left";
        public static string Soldier_Footstep_Ladder_Right = "Soldier_Footstep_Ladder_Right";
        public static string Soldier_Footstep_Metal_Left = "Soldier_Footstep_Metal_Left";
        public static string Soldier_Footstep_Metal_Right = "Soldier_Footstep_Metal_Right";
        public static string Soldier_Footstep_Wood_Left = "Soldier_Footstep_Wood_Left";
        public static string Soldier_Footstep_Wood_Right = "Soldier_Footstep_Wood_Right";
        /// <summary>
        /// Further soldier keys cover being hit, jumping, landing, melee and mounting a ladder.
        /// </summary>
        public static string Soldier_Hit = "Soldier_Hit";
        public static string Soldier_Jump = "Soldier_Jump";
        public static string Soldier_Land = "Soldier_Land";
        public static string Soldier_Melee_Hit = "Soldier_Melee_Hit";
        public static string Soldier_Melee_Swing = "Soldier_Melee_Swing";
        public static string Soldier_Mount_Ladder = "Soldier_Mount_Ladder";
        /// <summary>
        /// Movement foley keys also come as a Left/Right pair.
        /// </summary>
        public static string Soldier_Move_Foley_Left = "Soldier_Move_Foley_Left";
        public static string Soldier_Move_Foley_Right = "Soldier_Move_Foley_Right";
        /// <summary>
        /// Slide stops come in Short and Long variants.
        /// </summary>
        public static string Soldier_SlideStop_Short = "Soldier_SlideStop_Short";
        public static string Soldier_SlideStop_Long = "Soldier_SlideStop_Long";
        /// <summary>
        /// Music keys live in the same class and use the same string convention as the effect keys.
        /// </summary>
        public static string Music_Bridge = "Music_Bridge";
        public static string Music_Complex = "Music_Complex";
        public static string Music_Trainyard = "Music_Trainyard";
    }

}

/*
 * Fade settings for one sound instance: target, speed, and whether to stop or pause there.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace ProjectX.Audio
{
	public struct FadeInOut
	{
        public SoundEffectInstance instance;
        public bool StopOnTarget;
        public bool PauseOnTarget;
        public float Target;
        public float Speed;
	}
}

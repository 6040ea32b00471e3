/*
 * Plays one SoundEffectInstance for a Cue, drawing volume and pitch from configured ranges each
 * time it starts.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace ProjectX.Audio
{
    public class Clip 
    {
        public float MinVolume = 1f;
        public float MaxVolume = 1f;

        public float MinPitch = 0f;
        public float MaxPitch = 0f;

        public Cue Parent;
        public SoundEffectInstance SoundInstance;

        public float InstanceVolume;

        public void Play(float volume, float pan, bool doFadeIn)
        {
            // Equal bounds skip the random draw; with the default 1 and 1, InstanceVolume is just
            // the caller's volume.
            InstanceVolume = MinVolume == MaxVolume ? MinVolume : 
                Discord.Utility.RandomBetween(MinVolume, MaxVolume);

            InstanceVolume *= volume;

            // For a fade-in, start silent; Cue.Update then sets the volume to InstanceVolume times
            // the fade level.
            SoundInstance.Volume = doFadeIn ? 0f : InstanceVolume;
            SoundInstance.Pan = pan;
            SoundInstance.Pitch = MinPitch == MaxPitch ? MinPitch : 
                Discord.Utility.RandomBetween(MinPitch, MaxPitch);

            SoundInstance.Play();
        }

        public SoundState State
        {
            get { return SoundInstance.State; }
        }

        internal void Stop()
        {
            if (SoundInstance.State != SoundState.Stopped)
                SoundInstance.Stop();
        }
    }
}

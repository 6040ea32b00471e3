/*
 * Plays a group of clips as one sound, scaling volume by the listener's distance from the emitter
 * and panning by their horizontal offset. Update must be called each frame to advance fades and to
 * report when every clip has stopped. Fade-in from Play and FadeOut share the same fade fields, so
 * whichever runs last sets the fade.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.Collections.Generic;

namespace ProjectX.Audio
{
    public class Cue
    {
        public string Name;
        public CategorySettings CategorySettings;
        public Category Category { get { return CategorySettings.Category; } }
        public int MaxInstances;
        public bool IsLoop;
        public List<Clip> Clips;
        public IAudioEmitter Source;

        public bool DoFade = false;
        public float FadeVolume = 0f;
        public float FadeTargetVolume = 0f;
        public float FadeSpeed = 0f;

        public Cue()
        {
            this.Clips = new List<Clip>();
        }

        /// <summary>
        /// Steps FadeVolume by FadeSpeed per call toward FadeTargetVolume and reapplies it to every
        /// clip; speed 0.25 fades in over four calls (0.25, 0.5, 0.75, 1) and then clears DoFade.
        /// Returns true once no clip is playing.
        /// </summary>
        internal bool Update()
        {
                if (DoFade)
                {
                    if (FadeVolume < FadeTargetVolume)
                    {
                        FadeVolume += FadeSpeed;
                        if (FadeVolume >= FadeTargetVolume)
                        {
                            FadeVolume = FadeTargetVolume;
                            DoFade = false;
                        }
                    }
                    else if (FadeVolume > FadeTargetVolume)
                    {
                        FadeVolume -= FadeSpeed;
                        if (FadeVolume <= FadeTargetVolume)
                        {
                            FadeVolume = 0f;
                            DoFade = false;
                        }
                    }

                    for (int i = 0; i < Clips.Count; i++)
                        Clips[i].SoundInstance.Volume = Clips[i].InstanceVolume * FadeVolume;
                }
            return State == SoundState.Stopped;
        }

        public void Play(IAudioEmitter source, bool doFadeIn, float fadeInSpeed)
        {
            Source = source;

            // Cleared first so a fade left by an earlier FadeOut stops when no fade-in is asked
            // for.
            DoFade = false;
                
            if (doFadeIn)
            {
                DoFade = true;
                FadeVolume = 0f;
                FadeTargetVolume = 1f;
                FadeSpeed = fadeInSpeed;
            }

            Vector2 PersonWhoShouldHear = Vector2.Zero;

                // The listener is the camera when it tracks nothing, else the local soldier while
                // sniping, else the tracked object.
                if(GlobalShare.Camera.TrackingPoly == null) 
                {
                    PersonWhoShouldHear = GlobalShare.Camera.Position;
                }
                else
                {
                    if (GlobalShare.LocalPlayer.Soldier != null && GlobalShare.LocalPlayer.Soldier.IsSniping)
                    {
                        PersonWhoShouldHear = GlobalShare.LocalPlayer.Soldier.Position;
                    }
                    else
                    {
                        PersonWhoShouldHear = GlobalShare.Camera.TrackingPoly.Position;
                    }
                }


                float dist = Vector2.Distance(PersonWhoShouldHear, source.Position);
                // Past MaxDistance no clip starts, though Source and the fade fields are already
                // set.
                if (dist > CategorySettings.MaxDistance)
                    return;

                // Distance maps to 0..1 for the category curve, so 250 of a 500 MaxDistance
                // evaluates it at 0.5; zero distance skips the curve and plays at full volume.
                float closness = dist == 0 ? 1f : CategorySettings.Curve.Evaluate(dist / CategorySettings.MaxDistance);
                float AuditoryX = source.Position.X - PersonWhoShouldHear.X;
                // Signed offset: an emitter 100 left of the listener with MaxDistance 500 reads
                // the pan curve at -0.2.
                float pan = GlobalShare.AudioEngine.NewPanCurve.Evaluate(AuditoryX / CategorySettings.MaxDistance);

                for (int i = 0; i < Clips.Count; i++)
                    Clips[i].Play(closness, pan, doFadeIn);
           
        }

        /// <summary>
        /// Starts every clip at full volume, centred, with no fade or distance check.
        /// </summary>
        internal void Play()
        {
            for (int i = 0; i < Clips.Count; i++)
                Clips[i].Play(1f, 0f, false);
        }

        public void Stop()
        {
            for (int i = 0; i < Clips.Count; i++)
                Clips[i].Stop();
        }

        public void FadeOut(float speed)
        {
            DoFade = true;
            FadeTargetVolume = 0f;
            FadeVolume = 1f;
            FadeSpeed = speed;
        }

        public SoundState State
        {
            get
            {
                // Any clip playing makes the cue Playing; paused clips count as Stopped.
                for (int i = 0; i < Clips.Count; i++)
                    if (Clips[i].State == SoundState.Playing)
                        return SoundState.Playing;

                return SoundState.Stopped;
            }
        }
    }
}

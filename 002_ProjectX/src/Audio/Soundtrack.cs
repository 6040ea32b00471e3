/*
 * Plays a single looping music track through MediaPlayer, with optional fades in and out stepped
 * by Update. The target volume is 0.7 times GlobalShare.ComputedVolume. A fade computes a fixed
 * per-call step from its length, assuming 60 calls per second, and Update applies that step until
 * the target is reached. A finished fade-out pauses rather than stops, so a later Play resumes the
 * track.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace ProjectX.Audio
{
    public class Soundtrack
    {
        private Song song;
        
        enum FadeStyle
        {
            None,
            In,
            Out
        }
        FadeStyle fadeStyle;
        float fadeAmt;
        readonly float maxVolume = .7f;
        readonly float minVolume = 0f;

        public Soundtrack( ContentManager content)
        {
            song = content.Load<Song>("Music/theme");
            fadeStyle = FadeStyle.None;
        }

        public void ResetVolume()
        {
            MediaPlayer.Volume = maxVolume * GlobalShare.ComputedVolume;
        }

        public void Update(float elapsed)
        {
            // Each call moves the volume by the same fadeAmt, so a fade of N seconds takes N * 60
            // calls.
            if (fadeStyle == FadeStyle.None) return;

            if (fadeStyle == FadeStyle.In)
            {
                MediaPlayer.Volume += fadeAmt;
                // Clamps to the target so the last step cannot overshoot, then ends the fade.
                if (MediaPlayer.Volume >= maxVolume * GlobalShare.ComputedVolume)
                {
                    MediaPlayer.Volume = maxVolume * GlobalShare.ComputedVolume;
                    fadeStyle = FadeStyle.None;
                }
            }
            else if (fadeStyle == FadeStyle.Out)
            {
                MediaPlayer.Volume -= fadeAmt;
                if (MediaPlayer.Volume <= minVolume)
                {
                    MediaPlayer.Volume = minVolume;
                    // Pauses instead of stopping so Play can resume from the same point.
                    MediaPlayer.Pause();
                    fadeStyle = FadeStyle.None;
                }
            }
        }

        public void Play(float fadeInSeconds)
        {
            // With user music off nothing starts, and music that is already playing returns before
            // any fade is set up.
            if (GlobalShare.UserMusic == false) return;

            if (MediaPlayer.State == MediaState.Playing)
                return;
            else if (MediaPlayer.State == MediaState.Stopped)
                MediaPlayer.Play(song);
            else if (MediaPlayer.State == MediaState.Paused)
                MediaPlayer.Resume();

            if (fadeInSeconds == 0)
            {
                fadeStyle = FadeStyle.None;
                MediaPlayer.Volume = maxVolume * GlobalShare.ComputedVolume;
            }
            else
            {
                fadeStyle = FadeStyle.In;
                MediaPlayer.Volume = minVolume;
                // Example: ComputedVolume 1 and fadeInSeconds 2 give 0.7 / 120, about 0.0058 per
                // call.
                fadeAmt = ((maxVolume * GlobalShare.ComputedVolume) - minVolume) / (fadeInSeconds * 60);
            }

            MediaPlayer.IsRepeating = true;
        }

        public void Kill()
        {
            MediaPlayer.Stop();

            if (song != null && !song.IsDisposed)
            {
                song.Dispose();
            }
        }

        public void Fadeout(float fadeOutSeconds)
        {
            // A zero or negative length stops at once instead of fading; the fade-out step is
            // sized from the full target volume, whatever the current volume is.
            if (fadeOutSeconds <= 0)
                MediaPlayer.Stop();
            else
            {
                fadeAmt = ((maxVolume * GlobalShare.ComputedVolume) - minVolume) / (fadeOutSeconds * 60);
                fadeStyle = FadeStyle.Out;
            }
        }
    }
}

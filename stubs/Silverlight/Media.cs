// Stand-in for the Silverlight 1.1 plug-in's System.Windows.Media types: colours and brushes, and
// storyboards that play no motion but complete on the host's clock.
using System;
using System.Windows.Threading;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A;
        public byte R;
        public byte G;
        public byte B;

        public static Color FromArgb(byte aA, byte aR, byte aG, byte aB)
        {
            Color aColor;
            aColor.A = aA;
            aColor.R = aR;
            aColor.G = aG;
            aColor.B = aB;
            return aColor;
        }
    }

    /// <summary>
    /// The named colours that the game and its views use.
    /// </summary>
    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Brown { get { return Color.FromArgb(255, 165, 42, 42); } }
        public static Color Cyan { get { return Color.FromArgb(255, 0, 255, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Magenta { get { return Color.FromArgb(255, 255, 0, 255); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
    }

    public abstract class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color aColor)
        {
            Color = aColor;
        }

        public Color Color { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    /// <summary>
    /// Completed comes Duration after Begin, twice that with AutoReverse; Stop cancels it.
    /// </summary>
    public class Storyboard
    {
        private object mPending;

        public TimeSpan Duration { get; set; }
        public bool AutoReverse { get; set; }

        public event EventHandler Completed;

        public void Begin()
        {
            Play(TimeSpan.Zero);
        }

        public void Stop()
        {
            Clock.Cancel(mPending);
            mPending = null;
        }

        /// <summary>
        /// Moves a playing storyboard to the offset, so it completes the rest of its time from now.
        /// </summary>
        public void Seek(TimeSpan aOffset)
        {
            if (mPending != null)
            {
                Play(aOffset);
            }
        }

        /// <summary>
        /// Nothing here pauses a storyboard, so there is nothing to resume.
        /// </summary>
        public void Resume()
        {
        }

        private void Play(TimeSpan aOffset)
        {
            Stop();
            TimeSpan aLength = AutoReverse ? Duration + Duration : Duration;
            mPending = Clock.Schedule(aLength - aOffset, delegate
            {
                mPending = null;
                Completed?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}

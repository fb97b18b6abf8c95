// Replacement of WPFSpark (stand-in; no registry serves it here): a spinning busy indicator,
// twelve spokes that turn while the control is visible.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace WPFSpark
{
    public class SprocketControl : Control
    {
        const int SPOKES = 12;
        readonly DispatcherTimer mTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(80) };
        int mStep;

        public SprocketControl()
        {
            Foreground = Brushes.Gray;
            mTimer.Tick += (s, e) => { mStep = (mStep + 1) % SPOKES; InvalidateVisual(); };
            IsVisibleChanged += (s, e) => { if (IsVisible) { mTimer.Start(); } else { mTimer.Stop(); } };
        }

        protected override void OnRender(DrawingContext theContext)
        {
            double aRadius = Math.Min(ActualWidth, ActualHeight) / 2;
            if (aRadius <= 0) { return; }
            Point aCentre = new Point(ActualWidth / 2, ActualHeight / 2);
            for (int i = 0; i < SPOKES; i++)
            {
                double anAngle = 2 * Math.PI * i / SPOKES;
                Vector aDirection = new Vector(Math.Sin(anAngle), -Math.Cos(anAngle));
                Pen aPen = new Pen(Foreground, Math.Max(1, aRadius / 6)) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                theContext.PushOpacity((double)((i - mStep + SPOKES) % SPOKES + 1) / SPOKES);
                theContext.DrawLine(aPen, aCentre + aDirection * aRadius * 0.45, aCentre + aDirection * aRadius * 0.9);
                theContext.Pop();
            }
        }
    }
}

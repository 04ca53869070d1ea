using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Surface.Presentation.Input;

namespace ScrumTable.UI.View.Util
{
    /// <summary>
    /// Recognizes a multiple click or tap: the given number of presses, each close in time and
    /// place to the one before.
    /// </summary>
    public class ClickUtil
    {
        private static readonly TimeSpan MaxInterval = TimeSpan.FromMilliseconds(500);
        private const double MaxDistance = 20;

        private readonly int _clicks;
        private int _count;
        private DateTime _lastTime;
        private Point _lastPoint;

        public ClickUtil() : this(2)
        {
        }

        public ClickUtil(int clicks)
        {
            _clicks = clicks;
        }

        /// <summary>
        /// Counts a press of the given input, at its position on the main window.
        /// </summary>
        public bool IsClickInTimeAndPlace(InputEventArgs args)
        {
            return IsClickInTimeAndPlace(args.Device.GetPosition(Application.Current.MainWindow));
        }

        /// <summary>
        /// Counts a press at the given point; true when it completes the multiple click.
        /// </summary>
        public bool IsClickInTimeAndPlace(Point point)
        {
            DateTime now = DateTime.Now;
            bool continues = _count > 0 && now - _lastTime <= MaxInterval && (point - _lastPoint).Length <= MaxDistance;
            _count = continues ? _count + 1 : 1;
            _lastTime = now;
            _lastPoint = point;
            if (_count < _clicks)
            {
                return false;
            }
            _count = 0;
            return true;
        }
    }
}

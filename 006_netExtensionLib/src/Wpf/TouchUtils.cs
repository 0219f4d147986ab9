using System;
using System.Windows;
using System.Windows.Input;

namespace netExtensionLib.Wpf
{
    /// <summary>
    /// Recognises a double tap: two touches on the same element, close in time and place.
    /// </summary>
    public class TouchUtils
    {
        private const int DoubleTapMilliseconds = 500;
        private const double DoubleTapDistance = 20;

        private IInputElement _lastElement;
        private int _lastTimestamp;
        private Point _lastPoint;

        public bool IsDoubleTap(IInputElement element, TouchEventArgs e)
        {
            Point point = e.GetTouchPoint(element).Position;
            bool result = element == _lastElement
                && e.Timestamp - _lastTimestamp <= DoubleTapMilliseconds
                && (point - _lastPoint).Length <= DoubleTapDistance;
            // A recognised double tap starts a new sequence, so a third tap is a first tap again.
            _lastElement = result ? null : element;
            _lastTimestamp = e.Timestamp;
            _lastPoint = point;
            return result;
        }
    }
}

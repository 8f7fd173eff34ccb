/*
 * Two one-way converters that report whether a Gantt element should be drawn highlighted. Each is
 * built around one renderer and ignores the bound value, reading the renderer's state instead. A
 * task bar is highlighted while hovered, while its resize or connector cue is visible, or while a
 * related item is highlighted. A dependency line is highlighted only on hover or related-item
 * highlight.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    class HighlightChangedToBoolConverter : IValueConverter
    {
        private GanttTaskItemBar _renderer;

        public HighlightChangedToBoolConverter(GanttTaskItemBar renderer) 
        {
            _renderer = renderer;
        }
        
        #region IValueConverter Members

        /// <summary>
        /// The incoming value serves only to trigger re-evaluation; the result comes from the
        /// renderer's state at the moment of the call.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (_renderer._mouseHover || _renderer.ResizeCueVisibility == Visibility.Visible || 
                _renderer.ConnectorCueVisibility == Visibility.Visible || _renderer.IsRelatedItemHighlighted)
                return true;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    class DepLineHighlightChangedToBoolConverter : IValueConverter
    {
        private GanttDependencyLine _renderer;

        public DepLineHighlightChangedToBoolConverter(GanttDependencyLine renderer)
        {
            _renderer = renderer;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (_renderer._mouseHover ||
                _renderer.IsRelatedItemHighlighted)
                return true;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

}

/*
 * Holds the fixed pixel width, left canvas offset and range info of one custom range segment, all
 * set once in the constructor, while ContentTemplate passes through the template carried by that
 * range info.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt.View
{
    [System.Diagnostics.DebuggerDisplay("CustomRangeTimeUnit {Width}")]
    public class CustomRangeTimeUnit : DependencyObject
    {
        public double Width
        {
            get;
            private set;
        }

        public double CanvasLeft
        {
            get;
            private set;
        }

        public DataTemplate ContentTemplate
        {
            get
            {
                // Not stored here, so each read returns whatever template the range info holds at
                // that moment.
                return CustomRangeInfo.DataTemplate;
            }
        }

        public CustomRangeInfo CustomRangeInfo
        {
            get;
            private set;
        }

        public CustomRangeTimeUnit(double width, double canvasLeft, CustomRangeInfo customRangeInfo)
        {
            this.Width = width;
            this.CanvasLeft = canvasLeft;
            this.CustomRangeInfo = customRangeInfo;
        }
    }
}

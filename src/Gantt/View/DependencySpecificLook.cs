using System.Windows;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Provides visual properties that can be associated with a group of Gantt dependencies or with each dependency line individually.
    /// </summary>
    public class DependencySpecificLook
    {
        /// <summary>
        /// Gets or sets the path style (color, shape) that will be applied on the dependency line.
        /// </summary>
        public Style DependencyLinePathStyle { get; set; }

        /// <summary>
        /// Gets or sets the brush used for drawing the dependency line.
        /// </summary>
        public Brush LineBrush { get; set; }
    }
}

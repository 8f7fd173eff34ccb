/*
 * Code-behind for a user control whose only code loads the content defined in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public partial class GanttTimeScaleHeaderSettingsUI : UserControl
    {
        public GanttTimeScaleHeaderSettingsUI()
        {
            InitializeComponent();
        }
    }
}

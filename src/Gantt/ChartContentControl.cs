/*
 * A content control that adds one boolean dependency property,
 * ToggleVisibilityForVirtualizationSetting, which defaults to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt
{
	public class ChartContentControl : ContentControl
	{
		/// <summary>
		/// The metadata default of true holds until a style, binding or setter assigns another
		/// value.
		/// </summary>
		public static readonly DependencyProperty ToggleVisibilityForVirtualizationSettingProperty =
			DependencyProperty.Register("ToggleVisibilityForVirtualizationSetting", typeof(bool), typeof(ChartContentControl), 
			new PropertyMetadata(true));

		public bool ToggleVisibilityForVirtualizationSetting
		{
			get { return (bool) GetValue(ToggleVisibilityForVirtualizationSettingProperty); }
			set { SetValue(ToggleVisibilityForVirtualizationSettingProperty, value); }
		}
	}
}

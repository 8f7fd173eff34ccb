/*
 * Code-behind for a license notice grid that is placed over a Gantt control's top container.
 * Continuing the trial removes it again, and the purchase button opens an order page in a new
 * browser window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Resources;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public partial class LicenseWarning : Grid
    {
        public LicenseWarning()
        {
            InitializeComponent();
        }

        public void Invoke(GanttBase gc, bool modal)
        {
            ShowOverGantt(gc, modal);
        }

		void ShowOverGantt(GanttBase gc, bool modal)
        {
            // Detaching from any current parent first lets the same instance be added again,
            // because an element can have only one parent.
            if (this.Parent != null)
            {
                Hide();
            }
            if (modal)
            {
                // In modal mode the continue button is disabled, so the notice cannot be dismissed
                // through it.
                this.continueTrial.IsEnabled = false;
            }
            // The notice spans two columns so it covers the container's full width.
            Grid.SetColumnSpan(this, 2);
            gc.TopGridContainer.Children.Add(this);
        }

        void Hide()
        {
            if (this.Parent == null)
                return;

            Grid parent = this.Parent as Grid;
            Canvas.SetZIndex(this, 100);
            parent.Children.Remove(this);
        }

		void continueTrial_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

		void PurchaseLiceance_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Browser.HtmlPage.Window.Navigate(new Uri("http://www.vendor.example/order_details.php"), "_newwindow");
        }
    }
}

using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Browser;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using Xunit;

namespace MelleRa.GanttControls.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void AKeyMustBeNumericAndMatchTheHost()
        {
            string message;
            Assert.False(GanttUtils.A("12x", out message));
            Assert.Contains("not well formed", message);
            Assert.False(GanttUtils.A("2303111490", out message));
            Assert.Equal("The license key specified 2303111490 does not match the host www.example.com", message);
        }

        [Fact]
        public void AFailedCheckShowsTheTrialWarningOverTheGantt()
        {
            GanttControl gantt = new GanttControl { LicenseKey = "12345", ItemsSource = new SimpleGanttModel() };
            Application.Current.RootVisual = gantt;
            gantt.Dispatcher.RunPending();

            LicenseWarning warning = gantt.TopGridContainer.Children.OfType<LicenseWarning>().Single();
            Assert.Equal(2, Grid.GetColumnSpan(warning));
            ((IInvokeProvider)new ButtonAutomationPeer((Button)warning.FindName("PurchaseLiceance"))).Invoke();
            Assert.Contains("order_details", HtmlPage.Window.Navigated.Last().Key.AbsoluteUri);
            ((IInvokeProvider)new ButtonAutomationPeer((Button)warning.FindName("continueTrial"))).Invoke();
            Assert.Empty(gantt.TopGridContainer.Children.OfType<LicenseWarning>());
        }
    }
}

using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Printing;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;
using Xunit;

namespace MelleRa.GanttControls.Tests
{
    public class PrintExportTests : IDisposable
    {
        // Each print here goes to pages of 1000 x 1000; the host's area is put back after the test.
        readonly Size printableArea = PrintDocument.HostPrintableArea;

        public PrintExportTests()
        {
            PrintDocument.HostPrintableArea = new Size(1000, 1000);
        }

        public void Dispose()
        {
            PrintDocument.HostPrintableArea = printableArea;
        }

        // A live gantt whose chart rows measure rowsHeight pixels (the host's layout) in a view
        // chartWidth wide.
        static GanttControl Show(double chartWidth, double rowsHeight)
        {
            SimpleGanttModel model = new SimpleGanttModel(WorkTimeSchedule.Schedule8X5);
            model.CreateNewActivity(null);
            GanttControl gantt = new GanttControl { ItemsSource = model, RowHeight = 20 };
            Application.Current.RootVisual = gantt;
            gantt.Dispatcher.RunPending();
            gantt.GanttChart.ViewWidth = chartWidth;
            gantt.GanttChart.GetChild<ChartContentControl>().GetChild<Grid>().SetValue(FrameworkElement.ActualHeightProperty, rowsHeight);
            return gantt;
        }

        [Fact]
        public void AChartExportsAsABmpOfItsOwnStatedSize()
        {
            GanttControl gantt = Show(300, 100);
            MemoryStream stream = new MemoryStream();

            gantt.ExportAsBmpImageToStream(stream, PrintOptions.Chart);

            byte[] bmp = stream.ToArray();
            Assert.Equal(120054, bmp.Length);
            Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(bmp, 0, 2));
            Assert.Equal(120054, BitConverter.ToInt32(bmp, 2));
            Assert.Equal(300, BitConverter.ToInt32(bmp, 18));
            Assert.Equal(100, BitConverter.ToInt32(bmp, 22));
        }

        [Fact]
        public void PrintingFullFitInOnePageScalesTableAndChartDown()
        {
            GanttControl gantt = Show(1000, 2000);
            gantt.GanttTable.SetValue(FrameworkElement.ActualWidthProperty, 495.0);
            gantt.GanttTable.SetValue(FrameworkElement.ActualHeightProperty, 2000.0);
            GanttPrintVisuals visuals = null;
            int printed = 0;
            gantt.BeforePrint += (s, e) => visuals = e.PrintVisuals;
            gantt.AfterPrint += (s, e) => printed++;

            gantt.Print(PrintOptions.Full, 1, 1);

            Assert.Equal(0.5 * 2000 / 2020, visuals.CalculatedZoomOutLevel, 9);
            Assert.Equal(1, visuals.PageCount);
            Assert.Equal(1, visuals.CurrentPrintedPage);
            System.Threading.Thread.Sleep(2200);
            gantt.Dispatcher.RunPending();
            Assert.Equal(1, printed);
        }

        [Fact]
        public void AnUnscaledPrintIsCutIntoPagesAtRowBoundaries()
        {
            GanttControl gantt = Show(1500, 1950);
            gantt.GanttChart.TimeSpanHeaders.SetValue(FrameworkElement.ActualHeightProperty, 45.0);
            gantt.Dispatcher.RunPending();
            GanttPrintVisuals visuals = null;
            gantt.BeforePrint += (s, e) => visuals = e.PrintVisuals;

            gantt.Print(PrintOptions.Chart);

            // 1995 high: bands start at 0, 985 and 1985 (the 45 header plus whole rows of 20),
            // each two pages across.
            Assert.Equal(1.0, visuals.CalculatedZoomOutLevel);
            Assert.Equal(6, visuals.PageCount);
            Assert.Equal(6, visuals.CurrentPrintedPage);
        }

        [Fact]
        public void BeforePrintCapsTheEnlargementOfASmallGantt()
        {
            GanttControl gantt = Show(300, 200);
            GanttPrintVisuals visuals = null;
            gantt.BeforePrint += (s, e) =>
            {
                visuals = e.PrintVisuals;
                Assert.Throws<Exception>(() => e.PrintVisuals.MaxZoomOutLevel = 0.5);
                e.PrintVisuals.MaxZoomOutLevel = 2;
            };

            gantt.Print(PrintOptions.Chart, 1, 1);

            Assert.Equal(2.0, visuals.CalculatedZoomOutLevel);
        }
    }
}

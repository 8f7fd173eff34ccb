/*
 * Turns a Gantt control into a series of page-sized visuals for printing. On the first GetVisual
 * call, PreparePrint raises the Gantt's before-print hook and renders the part chosen by
 * PrintOptions into bitmaps on PrintCanvas or PrintCanvas2. It then scales the result to the
 * requested page fit, and SetPageCount walks the pages to publish PageCount. Each later GetVisual
 * call exposes the next page-sized window of that content, moving across first and then down, with
 * vertical breaks snapped to row boundaries by LineBreaksEnforcer. After the last page, or on
 * Dispose, AfterPrintMethod puts back the layout recorded in OriginalState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Holds print state across GetVisual calls: the rendered canvas, its scaled size, the page
    /// offsets and the layout to restore. IsInit is set to false only in the constructor, so one
    /// instance serves one print run.
    /// </summary>
    public class GanttPrintVisuals : IDisposable
    {
        /// <summary>
        /// Size of the content being paged, in the same units as the page size given to GetVisual.
        /// The render methods set it, and ScaleSingleVisual or the Full branch rescales it.
        /// </summary>
        private Size desiredSize;
        /// <summary>
        /// Built in PreparePrint from the header and row heights at that moment; its Scale must
        /// match the print scale before any page break is computed.
        /// </summary>
        private LineBreaksEnforcer _lineBreaksEnforcer;

        /// <summary>
        /// Once set, rendering, the before-print hook and page counting are skipped, so they happen
        /// only on the first GetVisual call.
        /// </summary>
        bool IsInit { get; set; }
        /// <summary>
        /// Zero for both fit counts leaves DeterminePrintingScale at 1.0 apart from the
        /// MaxZoomOutLevel cap, so content prints at its rendered size.
        /// </summary>
        public GanttPrintVisuals(GanttBase gantt, PrintOptions printOptions, Size pageSize) :
            this(gantt, printOptions, pageSize, 0, 0)
        {
        }
        public GanttPrintVisuals(GanttBase gantt, PrintOptions printOptions, Size pageSize, uint fitGanttWidthInXPages, uint fitGanttHeightInYPages)
        {
            PageCount = 0;
            CurrentPrintedPage = 0;
            // Assigned through the property so the check against values below 1 applies; the value
            // caps how far DeterminePrintingScale may enlarge content.
            MaxZoomOutLevel = 5.0;

            this.PrintOptions = printOptions;
            this.Gantt = gantt;
            PageSize = pageSize;
            IsInit = false;
            _fitGanttWidthInXPages = fitGanttWidthInXPages;
            _fitGanttHeightInYPages = fitGanttHeightInYPages;
        }

        /// <summary>
        /// Renders the part of the Gantt chosen by PrintOptions, then sets containingCanvas and
        /// desiredSize for GetVisual and the scale used by the page-break logic.
        /// </summary>
        private void PreparePrint()
        {
            // The before-print event fires only the first time and before PrintOptions and
            // PageSize are read below, so handlers can still change both.
            if (!IsInit)
            {
                PrintEventArgs eventArgs = new PrintEventArgs(this);
                Gantt.OnBeforePrint(eventArgs);
            }
            IsInit = true;
            // A new enforcer is built on each call, which resets Scale to 1.0 until a scale is
            // chosen below.
            _lineBreaksEnforcer = new LineBreaksEnforcer(
                Gantt.ComputedGridHeaderHeight,
                this.Gantt.RowHeight);

            PrintOptions printOptions = PrintOptions;
            //addidional action before printing
            if(Gantt.UseChartVirtualization && printOptions != PrintOptions.WYSIWYG)
                Gantt.RefreshDisplayIndexOfTableChildrenDirect();

            double printableWidth = PageSize.Width;
            double printableHeight = PageSize.Height;

            switch (printOptions)
            {
                // Snapshots the whole control as it is shown, then scales that single image to the
                // page fit.
                case PrintOptions.WYSIWYG:
                    PrintWysiwyg();
                    ScaleSingleVisual(printableWidth, printableHeight);
                    break;
                case PrintOptions.Chart:
                {
                    Canvas chartPrintResult = null;
                    Size tmpDesiredSize = Size.Empty;
                    // Chart renders the full chart width and VisibleChart only the
                    // scrolled-into-view part; both pass print=true so PrintChart sets
                    // containingCanvas and desiredSize before scaling.
                    this.PrintChart(true, null, ref chartPrintResult, ref tmpDesiredSize, true/*full*/,this.Gantt.GanttChart.ActualWidth);
                    ScaleSingleVisual(printableWidth, printableHeight);
                    break;
                }
                case PrintOptions.VisibleChart:
                {
                    Canvas chartPrintResult = null;
                    Size tmpDesiredSize = Size.Empty;
                    this.PrintChart(true, null, ref chartPrintResult, ref tmpDesiredSize, false/*visible*/, this.Gantt.GanttChart.ActualWidth);
                    ScaleSingleVisual(printableWidth, printableHeight);
                    break;
                }
                case PrintOptions.Grid:
                {
                    Canvas chartPrintResult = null;
                    Size tmpDesiredSize = Size.Empty;
                    this.PrintFullTable(true, ref chartPrintResult, ref tmpDesiredSize, null);
                    ScaleSingleVisual(printableWidth, printableHeight);
                    break;
                }
                case PrintOptions.Full:
                case PrintOptions.Full2:
                {
                    // Both options render the table and the chart with print=false and combine
                    // them here. Full uses the whole chart width; Full2 renders only the visible
                    // part and replaces the chart width with the viewport width.
                    double viewportWidth = this.Gantt.GanttChart.ActualWidth;
                    // One OriginalState is shared by both renders, because PrintFullTable fills
                    // the state it is given, so AfterPrintMethod can restore the chart and the
                    // table together.
                    OriginalState tState = new OriginalState();
                    Canvas chartPrintResult = null; 
                    Size chartDS = Size.Empty;
                    this.PrintChart(false, tState, ref chartPrintResult, ref chartDS, printOptions == PrintOptions.Full, viewportWidth);
                    Size totalDesiredSize = this.Gantt.GanttChart.TopContainerGrid.DesiredSize;
                    if (printOptions == PrintOptions.Full2)
                        totalDesiredSize = new Size(viewportWidth, totalDesiredSize.Height);
                    Canvas tableCanvas = null;
                    Size tableDS = Size.Empty;
                    tState = this.PrintFullTable(false, ref tableCanvas, ref tableDS, tState);
                    Canvas[] parts = new Canvas[2] { tableCanvas, chartPrintResult };
                    Size[] sizes = new Size[2] { this.Gantt.GetGanttTable().AsControl.DesiredSize, totalDesiredSize};
                    this.endPrintTag = tState;
                    
                    // Gap in unscaled units between table and chart. For example, a 300x400 table
                    // and an 800x500 chart give a combined size of 300+800+5 by max(400,500),
                    // which is 1105x500.
                    double gap = 5;
                    Size canvasDiagramPrintSize = Size.Empty;
                    VisualsCachingCanvas canvasDiagramPrint = null;
                    //create a single Canvas with table and chart inside
                    
                    canvasDiagramPrintSize = new Size(sizes[0].Width + sizes[1].Width + gap,
                                                      sizes[0].Height > sizes[1].Height ? sizes[0].Height : sizes[1].Height);

                    // The scale is chosen for the combined size, so both bitmaps share it and the
                    // page breaks computed from it line up across table and chart.
                    double tableWithChartScale = DeterminePrintingScale(printableWidth, printableHeight, canvasDiagramPrintSize);
                    this._lineBreaksEnforcer.Scale = tableWithChartScale;
                    
                    // The gap is passed already scaled because PreparePrintingRegion compares it
                    // with bitmap pixel sizes.
                    canvasDiagramPrint = new VisualsCachingCanvas(this.Gantt, gap * tableWithChartScale)
                    {
                        Width = canvasDiagramPrintSize.Width * tableWithChartScale,
                        Height = canvasDiagramPrintSize.Height * tableWithChartScale,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    };

                    // Each bitmap is sized in scaled pixels, rounded up, and its part is rendered
                    // through the same ScaleTransform so it fills that size.
                    WriteableBitmap wbLeft = new WriteableBitmap((int)Math.Ceiling(sizes[0].Width * tableWithChartScale),
                                                            (int)Math.Ceiling(sizes[0].Height * tableWithChartScale));
                    wbLeft.Render(parts[0], new ScaleTransform { ScaleX = tableWithChartScale, ScaleY = tableWithChartScale });
                    wbLeft.Invalidate();

                    Double leftPos = .0;
                    canvasDiagramPrint.BitmapVisuals.Add(wbLeft);
                    leftPos += (sizes[0].Width + gap) * tableWithChartScale;
                    
                    var wb = new WriteableBitmap((int)Math.Ceiling(sizes[1].Width * tableWithChartScale),
                                                 (int)Math.Ceiling(sizes[1].Height * tableWithChartScale));
                    wb.Render(parts[1], new ScaleTransform { ScaleX = tableWithChartScale, ScaleY = tableWithChartScale });
                    wb.Invalidate();
                    canvasDiagramPrint.BitmapVisuals.Add(wb);

                    // Stays false until GetVisual reaches the last page.
                    IsLastPagePrinted = false;
                    desiredSize = new Size(canvasDiagramPrintSize.Width * tableWithChartScale,
                                         canvasDiagramPrintSize.Height * tableWithChartScale);
                    // Clearing first leaves the VisualsCachingCanvas as PrintCanvas's only child,
                    // which GetVisual reads as Children[0].
                    Gantt.PrintCanvas.Children.Clear();
                    Gantt.PrintCanvas.Children.Add(canvasDiagramPrint);
                    containingCanvas = Gantt.PrintCanvas;
                    break;
                }
            }//end of switch statement

        }

        /// <summary>
        /// Sets the enforcer scale in every case. At 1.0 the rendered canvas and desiredSize stay
        /// as they are; any other scale re-renders them into one bitmap on a VisualsCachingCanvas
        /// with no gap, from which GetVisual crops pages.
        /// </summary>
        private void ScaleSingleVisual(double printableWidth, double printableHeight)
        {
            double scale = DeterminePrintingScale(printableWidth, printableHeight, desiredSize);
            this._lineBreaksEnforcer.Scale = scale;
            if (scale != 1.0)
            {
                desiredSize = new Size(desiredSize.Width * scale, desiredSize.Height * scale);
                VisualsCachingCanvas scaledCanvas = new VisualsCachingCanvas(this.Gantt, 0)
                {
                    Width = desiredSize.Width,
                    Height = desiredSize.Height
                };
                WriteableBitmap wbScaled = new WriteableBitmap((int)Math.Ceiling(desiredSize.Width),
                                                               (int)Math.Ceiling(desiredSize.Height));
                // The render reads containingCanvas before PrintCanvas is cleared below, which
                // matters when both are the same canvas, as after PrintChart or PrintWysiwyg.
                wbScaled.Render(containingCanvas, new ScaleTransform { ScaleX = scale, ScaleY = scale });
                wbScaled.Invalidate();
                scaledCanvas.BitmapVisuals.Add(wbScaled);

                IsLastPagePrinted = false;
                Gantt.PrintCanvas.Children.Clear();
                Gantt.PrintCanvas.Children.Add(scaledCanvas);
                containingCanvas = Gantt.PrintCanvas;
            }
        }

        /// <summary>
        /// Returns the factor applied to totalDesiredSize. With fit counts it is chosen to fit the
        /// requested pages, then reduced to leave room per page for row-snapped breaks. It is
        /// always capped at MaxZoomOutLevel.
        /// </summary>
        private double DeterminePrintingScale(double printableWidth, 
            double printableHeight, Size totalDesiredSize)
        {
            double zoomOutLevel = 1.0;

            if (this._fitGanttWidthInXPages > 0 || _fitGanttHeightInYPages > 0)
            {
                // When both counts are 1, the smaller ratio wins so the content fits one page. For
                // example, a 800x1000 page and 1600x1000 content give min(0.5, 1.0) = 0.5. In
                // every other combination a nonzero width count takes precedence, and the height
                // count is used only when the width count is 0.
                if (this._fitGanttHeightInYPages == 1 && this._fitGanttWidthInXPages ==1)
                {
                    double ratioX = printableWidth / (totalDesiredSize.Width / (this._fitGanttWidthInXPages));
                    double ratioY = printableHeight / (totalDesiredSize.Height / (this._fitGanttHeightInYPages));

                    zoomOutLevel = (ratioX > ratioY) ?  ratioY :  ratioX;
                }
                else if (this._fitGanttWidthInXPages > 0)
                {
                    zoomOutLevel = printableWidth / (totalDesiredSize.Width / (this._fitGanttWidthInXPages));
                }
                else if (this._fitGanttHeightInYPages > 0)
                {
                    // Height-only fit: for example, 2 pages of height 1000 for content 4000 high
                    // give 2000/4000 = 0.5.
                    double destH = printableHeight * 1 * (this._fitGanttHeightInYPages);
                    zoomOutLevel = destH / (totalDesiredSize.Height);
                }

                // Estimates how many page heights the scaled content spans; in the 0.5 example
                // above, 1000/1000*0.5 rounds up to 1 page.
                double pageToPrintCount = totalDesiredSize.Height / printableHeight;
                pageToPrintCount *= zoomOutLevel;
                pageToPrintCount = Math.Ceiling(pageToPrintCount);

                double _adjustedGridHeight = totalDesiredSize.Height + pageToPrintCount * Gantt.RowHeight;

                // Shrinks the scale so content plus one row height per page fits the same space.
                // With row height 20, the example becomes 0.5*1000/1020 ≈ 0.49, which leaves about
                // one row of slack per page for breaks moved up to row boundaries.
                zoomOutLevel = zoomOutLevel * totalDesiredSize.Height / _adjustedGridHeight;
            }

            // The cap applies in every mode; since MaxZoomOutLevel is at least 1, it never pushes
            // a result below 1.
            if (zoomOutLevel > MaxZoomOutLevel)
                zoomOutLevel = MaxZoomOutLevel;

            return zoomOutLevel;
        }

        /// <summary>
        /// Snapshots the whole Gantt control into an Image on PrintCanvas; desiredSize is taken
        /// from the control's DesiredSize.
        /// </summary>
        private void PrintWysiwyg()
        {
            var toPrint = Gantt as UIElement;
            var renderTarget = new WriteableBitmap(toPrint, new TranslateTransform());
            var image = new System.Windows.Controls.Image();
            image.Source = renderTarget;
            Gantt.PrintCanvas.Children.Clear();
            Gantt.PrintCanvas.Children.Add(image);
            containingCanvas = Gantt.PrintCanvas;
            desiredSize = toPrint.DesiredSize;
        }


        /// <summary>
        /// Snapshots the chart's top container grid after PrepareChartForPrinting, passing any
        /// given state along. With print=false, only canvasOut, calculatedDesiredSize and the
        /// returned state carry the result; with print=true it also becomes the content GetVisual
        /// pages through.
        /// </summary>
        private OriginalState PrintChart(bool print, OriginalState state, ref Canvas canvasOut, ref Size calculatedDesiredSize,
            bool full, double chartWidth)
        {
            
            var toPrint = this.Gantt.GanttChart.TopContainerGrid;
            OriginalState returnState = this.Gantt.PrepareChartForPrinting(state);
            
            // The bitmap is taken after PrepareChartForPrinting so it shows the chart as prepared
            // for printing.
            var renderTarget = new WriteableBitmap(toPrint, new TranslateTransform());
            this.Gantt.PrintCanvas.Children.Clear();
            Size totalSize = toPrint.DesiredSize;

            if (full)
            {
                var image = new System.Windows.Controls.Image();
                image.Source = renderTarget;
                this.Gantt.PrintCanvas.Children.Add(image);
            }
            else
            {
                // For the visible part, the snapshot is appended at -hoffset and its image widened
                // to hoffset + chartWidth. For an offset of 300 and a width of 700, the range 0 to
                // 700 of the temporary canvas then holds the chart as scrolled, and that canvas is
                // snapshotted again.
                double hoffset = this.Gantt.GanttChart.ScrollViewerElement.HorizontalOffset;
                Canvas cnvs = new Canvas();
                this.Gantt.AppendAsImageToCanvas(cnvs, renderTarget, -hoffset);
                
                // The cast relies on the first child of the new canvas being the Image just
                // appended.
                var itemOfTempCanvas = (Image)cnvs.Children[0];
                
                itemOfTempCanvas.Stretch = System.Windows.Media.Stretch.None;
                itemOfTempCanvas.Width = hoffset + chartWidth;

                var tempSnapShot = new WriteableBitmap(cnvs, new TranslateTransform());
                var image = new System.Windows.Controls.Image();
                image.Source = tempSnapShot;
                this.Gantt.PrintCanvas.Children.Add(image);
                // Only the width is narrowed to the chart's viewport; the height stays the full
                // chart height.
                totalSize = new Size(this.Gantt.GanttChart.ActualWidth, totalSize.Height);
                
            }

            if (print)
            {
                this.endPrintTag = returnState;
                this.containingCanvas = this.Gantt.PrintCanvas;
                desiredSize = totalSize;
                IsLastPagePrinted = false;
            }
            // canvasOut and calculatedDesiredSize are set whether or not print is true.
            calculatedDesiredSize = totalSize;
            canvasOut = this.Gantt.PrintCanvas;
            return returnState;
        }
        
        /// <summary>
        /// Saves the table layout, expands the grid to its real widths and heights, sizes the host
        /// grid's first row and column to the table's full size and snapshots it. It draws on
        /// PrintCanvas2, separate from the chart's PrintCanvas, so the Full option can hold both at
        /// once.
        /// </summary>
        private OriginalState PrintFullTable(bool print, ref Canvas canvasOut, ref Size calculatedDesiredSize, OriginalState oState)
        {
            var toPrint = this.Gantt.GetGanttTable();
            OriginalState returnState = BeforePrintFullTable(toPrint, oState);
            // Marks the state so AfterPrintMethod restores the table sizes and host grid row and
            // column.
            returnState.IsPrintingTable = true;
            toPrint.SetRealWidthsAndHeightsOnGrid();

            //force recalculations
            this.Gantt.TopGridContainer.RowDefinitions[0].Height = new System.Windows.GridLength(toPrint.CalculateGridDesiredHeight());
            this.Gantt.TopGridContainer.ColumnDefinitions[0].Width = new System.Windows.GridLength(toPrint.CalculateGridDesiredWidth());
            // The layout pass makes the new row and column sizes take effect before the snapshot
            // below.
            this.Gantt.TopGridContainer.UpdateLayout();

            var renderTarget = new WriteableBitmap(toPrint.AsControl, new TranslateTransform());
            var image = new System.Windows.Controls.Image();
            image.Source = renderTarget;
            this.Gantt.PrintCanvas2.Children.Clear();
            this.Gantt.PrintCanvas2.Children.Add(image);

            if (print)
            {
                // Only with print=true is calculatedDesiredSize written; otherwise the caller's
                // value is left as it was.
                calculatedDesiredSize = toPrint.AsControl.DesiredSize;
                this.endPrintTag = returnState;
                this.containingCanvas = this.Gantt.PrintCanvas2;
                desiredSize = calculatedDesiredSize;
                IsLastPagePrinted = false;
            }
            canvasOut = this.Gantt.PrintCanvas2;
            return returnState;
        }
        
        /// <summary>
        /// Runs GetVisual's paging walk without rendering to count pages. For example, 1500x2500
        /// content on 1000x1000 pages, with breaks that snapping leaves unchanged, gives 2 across
        /// by 3 down, which is 6 pages.
        /// </summary>
        private void SetPageCount(double printableWidth, double printableHeight)
        {
            int tmpPageCount = 0;
            double totalHeight = 0;
            double totalWidth = 0;
            double endOfPageX = 0;
            double endOfPageY = 0;
            if (totalHeight == 0)
            {
                totalHeight = desiredSize.Height;
            }
            if (totalWidth == 0)
            {
                totalWidth = desiredSize.Width;
            }
            bool allPrinted = false;
            while (!allPrinted)
            {
                allPrinted = true;

                //x goes first, if it reaches the end move the y part
                endOfPageX = endOfPageX + printableWidth;
                if (endOfPageX < totalWidth) //if OK then move y of the page if necessary
                {
                    allPrinted = false;
                }
                else
                {                        
                    endOfPageY = endOfPageY + printableHeight;
                    // Snapping can move a break up to a row boundary, so pages may end short and
                    // the count can exceed the plain height-to-page ratio.
                    endOfPageY = _lineBreaksEnforcer.AdjustPageBreak(endOfPageY);
                    if (endOfPageY < totalHeight)
                    {
                        allPrinted = false;
                        endOfPageX = 0;
                    }
                    else
                    {
                        endOfPageX = endOfPageY = 0;
                        totalHeight = totalWidth = 0;
                    }
                }
                // The count is at least 1, because the loop body runs at least once even for empty
                // content.
                tmpPageCount++;
            }
            // Assigning raises PageCountKnown only when the value changes, so a repeat of the same
            // count does not fire it again.
            PageCount = tmpPageCount;
        }
        
        //printing, visual = returned object, printableSize = the size of the visual (precentage of the table to print at a time)
        public System.Windows.UIElement GetVisual(int pageNumber, double printableWidth, double printableHeight)
        {
            // On the first call, a missing PageSize is taken from the arguments, the content is
            // rendered and pages are counted. Later calls must pass the same page size, since
            // SetPageCount counted pages with it.
            if (!IsInit)
            {
                if (this.PageSize == Size.Empty) 
                    PageSize = new Size(printableWidth,printableHeight);
                PreparePrint();
                SetPageCount(printableWidth, printableHeight);
            }
            // CurrentPrintedPage counts calls; IsLastPagePrinted starts true and is cleared below
            // unless this call returns the last page.
            CurrentPrintedPage++;
            IsLastPagePrinted = true;
           
            // The totals are zeroed after the last page, so they are reloaded here from
            // desiredSize when a new pass over the pages starts.
            if (totalHeight == 0)
            {
                totalHeight = desiredSize.Height;
            }
            if (totalWidth == 0)
            {
                totalWidth = desiredSize.Width;
            }
            // The page content is the first child of containingCanvas. A VisualsCachingCanvas
            // crops its bitmaps to the page; any other element is shifted by the negative offsets
            // so the page area shows at the origin.
            var itemToPrint = ((System.Windows.Controls.Canvas)containingCanvas).Children[0];
            var cachingCanvas = itemToPrint as VisualsCachingCanvas;
            if (cachingCanvas != null)
            {
                double ch = printableHeight;
                // Except on the bottom row of pages, the page height is cut back to the last whole
                // row. For example, header 40, row 20, offsetY 0 and page height 1010 give 40 +
                // 48×20 = 1000, so ch is 1000.
                if (offsetY + printableHeight < totalHeight)
                {
                    double newY = _lineBreaksEnforcer.AdjustPageBreak(offsetY + printableHeight);
                    ch = newY - offsetY;
                }
                var visCanvas = cachingCanvas as VisualsCachingCanvas;
                // Offsets and sizes are truncated to whole pixels here.
                visCanvas.PreparePrintingRegion((int)offsetX, (int)offsetY, (int)printableWidth, (int)ch);
            }
            else
            {
                Canvas.SetTop(itemToPrint, -offsetY);
                Canvas.SetLeft(itemToPrint, -offsetX);
            }

            //handle the print
            
            //x goes first, if it reaches the end move the y part
            offsetX = offsetX + printableWidth;
            if (offsetX < totalWidth)
            {
                IsLastPagePrinted = false;

            }
            else
            {
                offsetY = offsetY + printableHeight;
                offsetY = _lineBreaksEnforcer.AdjustPageBreak(offsetY);

                if (offsetY < totalHeight)
                {
                    IsLastPagePrinted = false;
                    offsetX = 0;
                }
                else
                {
                    // After the last page the offsets and totals return to zero, ready for another
                    // pass.
                    offsetX = offsetY = 0;
                    totalHeight = totalWidth = 0;
                }
               
            }
            // The layout is restored as soon as the last page is prepared; the returned canvas
            // shows bitmap snapshots, so restoring does not change what is printed.
            if (IsLastPagePrinted)
                AfterPrintMethod();

            return containingCanvas;
        }

        public PrintOptions PrintOptions { get; set; }
        GanttBase Gantt { get; set; }
        /// <summary>
        /// State to restore after printing; it is null once restored, so AfterPrintMethod acts only
        /// once.
        /// </summary>
        OriginalState endPrintTag;
        /// <summary>
        /// Paging offsets and content totals in the scaled units of desiredSize, kept between
        /// GetVisual calls.
        /// </summary>
        double offsetY = 0, totalHeight = 0, offsetX = 0, totalWidth = 0;
        int curCanvasIndex = 0;
        /// <summary>
        /// Canvas whose first child GetVisual pages through; the render or scale step that ran last
        /// sets it.
        /// </summary>
        Canvas containingCanvas = null;

        public Size PageSize { get; set; }
        public bool IsLastPagePrinted { get; private set; }

        /// <summary>
        /// Zero means no fit was requested along that axis.
        /// </summary>
        uint _fitGanttWidthInXPages;
        uint _fitGanttHeightInYPages;
        double _maxZoomOutLevel;

        public double MaxZoomOutLevel
        {
            get
            {
                return _maxZoomOutLevel;
            }
            set
            {
                if (_maxZoomOutLevel != value)
                {
                    // Values below 1 are rejected, so the cap can limit enlargement but never
                    // force a result below 1.
                    if (value < 1)
                        throw new Exception("MaxZoomOutLevel setting cannot be < 1.0");
                    _maxZoomOutLevel = value;
                }
            }
        }
        /// <summary>
        /// Reads the enforcer's scale, so it is valid only after the first GetVisual call has
        /// created the enforcer in PreparePrint.
        /// </summary>
        public double CalculatedZoomOutLevel
        {
            get
            {
                return _lineBreaksEnforcer.Scale;
            }
        }


        #region Page Count

        /// <summary>
        /// Raised through the PageCount setter when SetPageCount finishes counting on the first
        /// GetVisual call.
        /// </summary>
        public event EventHandler PageCountKnown;
        private int _pageCount;
        public int PageCount 
        {
            get
            {
                return _pageCount;
            }
            private set
            {
                if (_pageCount != value)
                {
                    _pageCount = value;
                    this.OnPageCountKnown();
                }
            }
        }
        public int CurrentPrintedPage { get; private set; }

        void OnPageCountKnown()
        {
            if (PageCountKnown != null)
                PageCountKnown(this, EventArgs.Empty);
        }
        #endregion

        #region Private subordinates

        /// <summary>
        /// Records the host grid's first row height and column width, plus the table's row header
        /// width, row height and each column width. It writes them into the given state, or a new
        /// one when none is given, so AfterPrintMethod can put them back.
        /// </summary>
        OriginalState BeforePrintFullTable(IGanttTableBase table, OriginalState oState)
        {
            OriginalState returnState = oState == null ? new OriginalState() : oState;
            returnState.GridRowHeight = this.Gantt.TopGridContainer.RowDefinitions[0].Height;
            returnState.GridColWidth = this.Gantt.TopGridContainer.ColumnDefinitions[0].Width;
            
            returnState.RowHeaderWidth = table.RowHeaderWidth;
            returnState.RowHeight = table.GridRowHeight;
            returnState.ColumnWidths = new List<object>();

            for (int i = 0; i < table.ColCount; i++)
            {
                returnState.ColumnWidths.Add(table.GetColWidth(i));
            }

            return returnState;
        }

        /// <summary>
        /// Restores the chart and table from endPrintTag and then clears it, so the calls from
        /// GetVisual and Dispose restore only once between them.
        /// </summary>
        void AfterPrintMethod()
        {
            if (this.endPrintTag == null) return;

            var state = this.endPrintTag as OriginalState;
            if (state.IsPrintingChart)
                this.Gantt.GanttChart.AfterPrint();
            if (state.IsPrintingTable)
            {
                this.Gantt.TopGridContainer.RowDefinitions[0].Height = state.GridRowHeight;
                this.Gantt.TopGridContainer.ColumnDefinitions[0].Width = state.GridColWidth;

                var table = this.Gantt.GetGanttTable();
                table.RowHeaderWidth = state.RowHeaderWidth;

                // Widths are restored by index, so the table needs the same column count it had
                // when they were saved.
                for (int i = 0; i < table.ColCount; i++)
                    table.SetColWidth(i, state.ColumnWidths[i]);

                table.GridRowHeight = state.RowHeight;
                table.AsControl.UpdateLayout();
            }
            this.endPrintTag = null;
        }

        #endregion
                
        /// <summary>
        /// Empties both print canvases, then restores the layout if the last page was never
        /// reached.
        /// </summary>
        public void Dispose()
        {
            Gantt.PrintCanvas.Children.Clear();
            Gantt.PrintCanvas2.Children.Clear();
            GC.Collect();
            AfterPrintMethod();
        }

        /// <summary>
        /// Records what printing changed; AfterPrintMethod reads IsPrintingChart and the table
        /// fields, which BeforePrintFullTable fills.
        /// </summary>
        internal class OriginalState
        {
            public OriginalState()
            {
                this.ChartBGChanged = false;
            }

            public bool IsPrintingChart { get; set; }
            public Brush ChartBackground { get; set; }
            public bool ChartBGChanged { get; set; }

            public bool IsPrintingTable { get; set; }
            public GridLength GridRowHeight { get; set; }
            public GridLength GridColWidth { get; set; }
            public double RowHeaderWidth { get; set; }
            public double RowHeight { get; set; }
            public List<object> ColumnWidths { get; set; }

        }

        /// <summary>
        /// Moves a vertical position down to a row boundary below the header. The header and row
        /// heights are multiplied by Scale so they match the scaled content.
        /// </summary>
        class LineBreaksEnforcer
        {
            public LineBreaksEnforcer(double headerHeight, double rowHeight)
            {
                this.headerHeight = headerHeight;
                this.rowHeight = rowHeight;
                Scale = 1.0;
            }

            double headerHeight;
            double rowHeight;

            double HeaderHeight
            {
                get
                {
                    return headerHeight * Scale;
                }
            }

            double RowHeight
            {
                get
                {
                    return rowHeight * Scale;
                }
            }

            public double Scale { get; set; }

            //can overshoot if there are not enough rows in the page
            //in that case returns the end of the page
            public double AdjustPageBreak(double yPageBreak)
            {
                // For example, with Scale 0.5, a header of 60 and a row of 24, the scaled sizes
                // are 30 and 12; a break at 500 gives floor(470/12) = 39 rows, so the result is 30
                // + 468 = 498.
                int numberRowsCanFitOnPage = (int)Math.Floor(( yPageBreak - HeaderHeight) / RowHeight);
                return HeaderHeight + numberRowsCanFitOnPage * RowHeight;
            }

        }
        
        /// <summary>
        /// Holds one or two pre-scaled bitmaps laid out side by side with Gap between them, and for
        /// each page shows only the cropped region that falls on it.
        /// </summary>
        class VisualsCachingCanvas : Canvas
        {
            GanttBase Gantt { get; set; }
            double Gap { get; set; }

            public VisualsCachingCanvas(GanttBase gantt, double gap)
            {
                this.Gantt = gantt;
                this.Gap = gap;
                this.BitmapVisuals = new List<WriteableBitmap>();
            }
            
            public List<WriteableBitmap> BitmapVisuals { get; set; }
         
            /// <summary>
            /// x and y are in combined-layout pixels: the first bitmap spans 0 up to its width,
            /// then the gap, then the second bitmap. For a first width of 400, gap 5, x 0 and width
            /// 600, the first crop is 400 wide; x then moves to 405 and width becomes 195 for a
            /// crop of the second bitmap placed at 405.
            /// </summary>
            public void PreparePrintingRegion(int x, int y, int width, int height)
            {
                int originalX = x;
                //fill visuals
                this.Children.Clear();
                Size[] desiredSizes = new Size[this.BitmapVisuals.Count];
                // Requires at least one bitmap; the second is optional.
                desiredSizes[0] = new Size(this.BitmapVisuals[0].PixelWidth, this.BitmapVisuals[0].PixelHeight);
                if (this.BitmapVisuals.Count > 1)
                {
                    desiredSizes[1] = new Size(this.BitmapVisuals[1].PixelWidth, this.BitmapVisuals[1].PixelHeight); 
                }

                //beginning of table
                if (x < desiredSizes[0].Width)
                {
                    bool fitsOriginalCanvas = (x+width) <= (int)Math.Ceiling(desiredSizes[0].Width);
                    int actualWidth = (x + width) <= (int)Math.Ceiling(desiredSizes[0].Width) ?
                        width : (int)Math.Ceiling(desiredSizes[0].Width - x);

                    // Each crop's height is clipped to its own bitmap's height, since the table
                    // and chart bitmaps can differ in height.
                    int actualHeight = y + height <= (int)Math.Ceiling(desiredSizes[0].Height) ?
                    height : (int)Math.Ceiling(desiredSizes[0].Height - y); 
                    
                    //show the first WriteableBitmap in this canvas
                    InsertBitmapVisual(this.BitmapVisuals[0], x, y, actualWidth, actualHeight, 0);
                    
                    if (!fitsOriginalCanvas)
                    {
                        x = (int)Math.Ceiling(desiredSizes[0].Width + this.Gap);
                        width = width - actualWidth - (int)Math.Ceiling(this.Gap);
                    }
                }
                //check if elements from the second canvas needs to be printed
                if (x >= desiredSizes[0].Width + this.Gap 
                    && this.BitmapVisuals.Count > 1)
                {
                    int totalWidth = (int)Math.Ceiling(desiredSizes[0].Width + this.Gap + desiredSizes[1].Width);
                    int actualWidth = x + width <= totalWidth ? width : totalWidth - x;

                    int actualHeight = y + height <= (int)Math.Ceiling(desiredSizes[1].Height) ?
                    height : (int)Math.Ceiling(desiredSizes[1].Height - y); 
                    
                    // The source x is shifted back by the first width plus the gap, and canvasLeft
                    // is how far x moved within this page, so this crop sits to the right of the
                    // first one.
                    InsertBitmapVisual(this.BitmapVisuals[1],
                        x - (int)Math.Ceiling(desiredSizes[0].Width + this.Gap),
                        y, actualWidth, actualHeight,
                        x - originalX);
                }
                this.UpdateLayout();
            }
            
            void InsertBitmapVisual(WriteableBitmap wb, int x, int y, int width, int height, double canvasLeft)
            {
                // Blit copies the chosen region into a new bitmap of exactly the crop size,
                // starting at its top-left corner.
                var croppedBitmap = new WriteableBitmap(width, height);
                croppedBitmap.Blit(wb, x, y, width, height, 0, 0);
                croppedBitmap.Invalidate(); //refresh
                this.Gantt.AppendAsImageToCanvas(this, croppedBitmap, canvasLeft, 0);
            }
        }
        
    }

    /// <summary>
    /// Passed to OnBeforePrint before any rendering, so handlers get the GanttPrintVisuals while
    /// PrintOptions and PageSize can still be changed.
    /// </summary>
    public class PrintEventArgs : EventArgs
    {
        public GanttPrintVisuals PrintVisuals { get; private set; }

        public PrintEventArgs(GanttPrintVisuals visuals)
        {
            this.PrintVisuals = visuals;
        }
    }
    
}

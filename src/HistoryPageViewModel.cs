/*
 * Builds the OxyPlot models for a history screen: a blood-pressure line chart over a sliding time
 * window, five heat-map strips showing 30 days of SBP, DBP, PWV, VT and SDNN, and two color
 * legends. The constructor first creates every model and then fills them, either from the current
 * user's stored measurements or, in demo mode, from fixed sample data. The strips use per-day
 * averages that skip non-positive values. LoadXAxis reads the time window from Settings.Timeframe
 * and stores it in Axis, and HealthParamsUpdated uses that stored value to slide the window as
 * live readings arrive. The line chart's time axis must stay at index 1 of its axes, because
 * several methods address it by position.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using static CalriNia.Globals;

namespace CalriNia
{
    class HistoryPageViewModel
    {
        /// <summary>
        /// Number of averaging windows each day is split into for the tendency strips. With 1, each
        /// of the 31 days from 30 days ago through today becomes one heat-map row.
        /// </summary>
        const int SEGMENTS_PER_DAY = 1;
        /// <summary>
        /// Fixed value range of the blood-pressure y-axis. Zoom and pan are turned off, so the
        /// range never changes.
        /// </summary>
        const int BP_DISPLAY_MIN = 0;
        const int BP_DISPLAY_MAX = 250;
        /// <summary>
        /// The tendency strips center their cells at x = -30 through 0, one per day. These absolute
        /// limits add half a unit on each side so the first and last cells show whole.
        /// </summary>
        const float ABS_MAX = 0.5f;
        const float ABS_MIN = -30.5f;

        /// <summary>
        /// OxyThickness takes left, top, right and bottom, so this leaves 40 on the sides and
        /// bottom and nothing on top.
        /// </summary>
        readonly OxyThickness GeneralPlotMargins = new OxyThickness(40, 0, 40, 40);

        /// <summary>
        /// Time window chosen for the blood-pressure chart. It is None until LoadXAxis copies it
        /// from Settings.Timeframe, and UpdateXAxisLimits reads it to size the window on each live
        /// update.
        /// </summary>
        Axes Axis;

        // Blood pressure
        private DateTimeAxis XAxis;
        /// <summary>
        /// Points are added to SBP and DBP in pairs with the same timestamp, and CropDatapoints
        /// trims and pads both together, so the two series stay aligned.
        /// </summary>
        private LineSeries SBPLineSeries;
        private LineSeries DBPLineSeries;

        /// <summary>
        /// Averaged entries that have both SBP and DBP, newest first. The list is empty when
        /// nothing was loaded.
        /// </summary>
        public List<Measurement> AverageMeasurements { get; set; }

        /// <summary>
        /// Line chart with the SBP and DBP series over the chosen time window. Axis 0 is the fixed
        /// pressure axis and axis 1 is the time axis, which UpdateXAxisLimits reaches by index.
        /// </summary>
        public PlotModel BloodPressurePlotModel { get; set; }
        /// <summary>
        /// One heat-map strip per parameter over the last 30 days, each with its own color range.
        /// </summary>
        public PlotModel TendencySBPPlotModel { get; set; }
        public PlotModel TendencyDBPPlotModel { get; set; }
        public PlotModel TendencyPWVPlotModel { get; set; }
        public PlotModel TendencyVTPlotModel { get; set; }
        public PlotModel TendencySDNNPlotModel { get; set; }
        /// <summary>
        /// Two identical color legends, built by separate calls so each property holds its own
        /// model instance.
        /// </summary>
        public PlotModel TendencyLegendPlotModelBP { get; set; }
        public PlotModel TendencyLegendPlotModelHP { get; set; }

        /// <summary>
        /// Every model is built before any loading, because both load methods add points or series
        /// to models that the Init methods create.
        /// </summary>
        public HistoryPageViewModel()
        {
            Axis = Axes.None;
            // Set before any loading so the property reads as an empty list when no data is
            // loaded.
            AverageMeasurements = new List<Measurement>();

            // HistoryPage subscribes HealthParamsUpdated to the module while it is shown.

            InitBloodPressureValues();
            InitTendencySBP();
            InitTendencyDBP();
            InitTendencyPWV();
            InitTendencyVT();
            InitTendencySDNN();
            TendencyLegendPlotModelBP = InitTendencyLegend();
            TendencyLegendPlotModelHP = InitTendencyLegend();

            // Real data loads only when a user with a measurement list exists and demo mode is
            // off. GetAverageMeasurementInRange relies on this, since it reads that list without
            // its own null check.
            if (App.DataStorage.CurrentUser != null && App.DataStorage.CurrentUser.Measurements != null && !Settings.DemoData)
            {
                LoadBloodPressureData();
                LoadTendencyData();
            }
            else if (Settings.DemoData)
            {
                // In demo mode only the tendency strips get data and the blood-pressure line chart
                // stays empty. With neither a user nor demo mode, every chart stays empty.
                LoadTendencyData();
            }
        }

        /// <summary>
        /// Sets up the line chart with a fixed pressure axis at index 0 and a time axis at index 1.
        /// The call to LoadXAxis at the end then replaces that time axis with one sized to the
        /// chosen timeframe.
        /// </summary>
        private void InitBloodPressureValues()
        {
            BloodPressurePlotModel = new PlotModel()
            {
                Title = AppResources.Title_HistoryPage_BPValues,
                IsLegendVisible = true,
                LegendPlacement = LegendPlacement.Inside,
                LegendPosition = LegendPosition.TopRight,
                PlotMargins = GeneralPlotMargins,
            };

            LinearAxis lineaxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                Title = AppResources.User_Unit_BloodPressure,
                Minimum = BP_DISPLAY_MIN,
                Maximum = BP_DISPLAY_MAX,
                IsZoomEnabled = false,
                IsPanEnabled = false,
            };


            BloodPressurePlotModel.Axes.Add(lineaxis);
            // This axis holds index 1 only until LoadXAxis, called below, removes it and adds a
            // new one.
            XAxis = new DateTimeAxis
            {
                Position = AxisPosition.Bottom,
                IsPanEnabled = false,
                IsZoomEnabled = false,
            };
            BloodPressurePlotModel.Axes.Add(XAxis);

            // Setup SBP
            SBPLineSeries = new LineSeries
            {
                Title = AppResources.SBP_Short,
                Color = OxyColors.Red,
            };

            // Setup DBP
            DBPLineSeries = new LineSeries()
            {
                Title = AppResources.DBP_Short,
                Color = OxyColors.Blue,
            };

            BloodPressurePlotModel.Series.Add(SBPLineSeries);
            BloodPressurePlotModel.Series.Add(DBPLineSeries);
            // This must run after both axes and both series exist: LoadXAxis removes axis 1, and
            // CropDatapoints reads both series. At this point the series are still empty, so
            // nothing is cropped.
            LoadXAxis();
        }

        /// <summary>
        /// SBP strip. The left category axis has no labels, and the bottom linear axis holds day
        /// offsets from -30 to 0. The color axis maps SBP between SYS_MIN and SYS_MAX onto a
        /// 180-color Jet palette and draws values below SYS_MIN in white.
        /// </summary>
        private void InitTendencySBP()
        { 
            TendencySBPPlotModel = new PlotModel()
            {
                PlotMargins = GeneralPlotMargins,
                Title = AppResources.SBP_Short,
            };

            TendencySBPPlotModel.Axes.Add(new CategoryAxis
            {
                Position = AxisPosition.Left,
                IsPanEnabled = false,
                IsZoomEnabled = false,
            });

            TendencySBPPlotModel.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Bottom,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                AbsoluteMinimum = ABS_MIN,
                AbsoluteMaximum = ABS_MAX
            });

            TendencySBPPlotModel.Axes.Add(new LinearColorAxis()
            {
                Minimum = SYS_MIN,
                Maximum = SYS_MAX,
                Palette = OxyPalettes.Jet(180),
                LowColor = OxyColor.FromRgb(255, 255, 255),
                IsPanEnabled = false,
                IsZoomEnabled = false,
            });
        }

        /// <summary>
        /// Same layout as the SBP strip, with a 120-color palette over DIA_MIN to DIA_MAX and a
        /// days title on the bottom axis.
        /// </summary>
        private void InitTendencyDBP()
        {
            TendencyDBPPlotModel = new PlotModel()
            {
                PlotMargins = GeneralPlotMargins,
                Title = AppResources.DBP_Short,
            };

            TendencyDBPPlotModel.Axes.Add(new CategoryAxis
            {
                Position = AxisPosition.Left,
                IsPanEnabled = false,
                IsZoomEnabled = false,
            });

            TendencyDBPPlotModel.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Title = AppResources.History_Days,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                AbsoluteMinimum = ABS_MIN,
                AbsoluteMaximum = ABS_MAX
            });

            TendencyDBPPlotModel.Axes.Add(new LinearColorAxis()
            {
                Minimum = DIA_MIN,
                Maximum = DIA_MAX,
                Palette = OxyPalettes.Jet(120),
                LowColor = OxyColor.FromRgb(255, 255, 255),
                Title = AppResources.History_Days,
                IsPanEnabled = false,
                IsZoomEnabled = false,
            });
        }

        /// <summary>
        /// PWV strip. It uses the same layout, with a bottom margin of 35 instead of 40 and a
        /// 1000-color palette over PWV_MIN to PWV_MAX.
        /// </summary>
        private void InitTendencyPWV()
        {
            TendencyPWVPlotModel = new PlotModel()
            {
                PlotMargins = new OxyThickness(40, 0, 40, 35),
                Title = AppResources.Param_PWV_Name,
            };

            TendencyPWVPlotModel.Axes.Add(new CategoryAxis
            {
                Position = AxisPosition.Left,
                IsPanEnabled = false,
                IsZoomEnabled = false,
            });

            TendencyPWVPlotModel.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Bottom,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                AbsoluteMinimum = ABS_MIN,
                AbsoluteMaximum = ABS_MAX
            });

            TendencyPWVPlotModel.Axes.Add(new LinearColorAxis()
            {
                Minimum = PWV_MIN,
                Maximum = PWV_MAX,
                Palette = OxyPalettes.Jet(1000),
                LowColor = OxyColor.FromRgb(255, 255, 255),
                IsPanEnabled = false,
                IsZoomEnabled = false,
            });
        }

        /// <summary>
        /// VT strip, laid out like the PWV strip, with a 200-color palette over VT_MIN to VT_MAX.
        /// The -1 that LoadTendencyData writes into empty days is drawn in the white LowColor
        /// whenever VT_MIN is above -1.
        /// </summary>
        private void InitTendencyVT()
        {
            TendencyVTPlotModel = new PlotModel()
            {
                PlotMargins = new OxyThickness(40, 0, 40, 35),
                Title = AppResources.Param_VT_Name,
            };

            TendencyVTPlotModel.Axes.Add(new CategoryAxis
            {
                Position = AxisPosition.Left,
                IsPanEnabled = false,
                IsZoomEnabled = false,
            });

            TendencyVTPlotModel.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Bottom,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                AbsoluteMinimum = ABS_MIN,
                AbsoluteMaximum = ABS_MAX
            });

            TendencyVTPlotModel.Axes.Add(new LinearColorAxis()
            {
                Minimum = VT_MIN,
                Maximum = VT_MAX,
                Palette = OxyPalettes.Jet(200),
                LowColor = OxyColor.FromRgb(255, 255, 255),
                IsPanEnabled = false,
                IsZoomEnabled = false,
            });
        }
        /// <summary>
        /// SDNN strip, laid out like the VT strip, adding a days title on the bottom axis. Its
        /// color range runs from SDNN_MIN to SDNN_MAX. Empty days carry -1 here as well.
        /// </summary>
        private void InitTendencySDNN()
        {
            TendencySDNNPlotModel = new PlotModel()
            {
                PlotMargins = new OxyThickness(40, 0, 40, 35),
                Title = AppResources.Param_SDNN_Name,
            };

            TendencySDNNPlotModel.Axes.Add(new CategoryAxis
            {
                Position = AxisPosition.Left,
                IsPanEnabled = false,
                IsZoomEnabled = false,
            });

            TendencySDNNPlotModel.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Bottom,
                Title = AppResources.History_Days,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                AbsoluteMinimum = ABS_MIN,
                AbsoluteMaximum = ABS_MAX
            });

            TendencySDNNPlotModel.Axes.Add(new LinearColorAxis()
            {
                Minimum = SDNN_MIN,
                Maximum = SDNN_MAX,
                Palette = OxyPalettes.Jet(200),
                LowColor = OxyColor.FromRgb(255, 255, 255),
                IsPanEnabled = false,
                IsZoomEnabled = false,
            });
        }

        /// <summary>
        /// Builds a standalone color scale that labels the Jet palette from very low to very high.
        /// It returns a new model on each call.
        /// </summary>
        private PlotModel InitTendencyLegend()
        {
            // Margins of 40% of the screen width on each side leave a narrow plot area, about 20%
            // of the width, in the middle.
            PlotModel TendencyLegendPlotModel = new PlotModel()
            {
                PlotMargins = new OxyThickness(App.ScreenWidth*0.4, 0, App.ScreenWidth*0.4, 0),
            };

            // The five labels sit at category positions 0 through 4, and the heat map below spans
            // Y from 0 to 4, so "very low" lines up with the bottom of the color ramp and "very
            // high" with the top.
            TendencyLegendPlotModel.Axes.Add(new CategoryAxis
            {
                Position = AxisPosition.Left,
                ItemsSource = new string[] {
                    AppResources.History_VeryLow,
                    AppResources.History_Low,
                    AppResources.History_Normal,
                    AppResources.History_High,
                    AppResources.History_VeryHigh,
                },
                IsPanEnabled = false,
                IsZoomEnabled = false,
                AbsoluteMaximum = 4,
                AbsoluteMinimum = 0
            });

            TendencyLegendPlotModel.Axes.Add(new CategoryAxis
            {
                Position = AxisPosition.Bottom,
                IsPanEnabled = false,
                IsZoomEnabled = false,
            });

            TendencyLegendPlotModel.Axes.Add(new LinearColorAxis()
            {
                Minimum = 1,
                Maximum = 100,
                Palette = OxyPalettes.Jet(100),
                IsPanEnabled = false,
                IsZoomEnabled = false,
            });

            // The first index spans X from 0 to 1 as two identical columns. The second index spans
            // Y from 0 to 4 with values 0 to 99, so the color climbs steadily from bottom to top.
            var data = new double[2, 100];
            for (int i = 0; i < 100; i++)
            {
                data[0, i] = i;
                data[1, i] = i;
            }

            TendencyLegendPlotModel.Series.Add(new HeatMapSeries
            {
                X0 = 0,
                X1 = 1,
                Y0 = 0,
                Y1 = 4,
                Interpolate = true,
                RenderMethod = HeatMapRenderMethod.Bitmap,
                Data = data
            });

            return TendencyLegendPlotModel;
        }

        /// <summary>
        /// Replaces axis 1 with a new DateTimeAxis. Its minimum lies one span before now (1 minute,
        /// 10 minutes, 1 hour, 1 day, 7 days or 1 month) and its maximum is now. The method then
        /// trims points that lie before the window and redraws.
        /// </summary>
        private void LoadXAxis()
        {
            Axis = (Axes)Settings.Timeframe;

            //Determine current time
            DateTime time = DateTime.Now;

            //New min value of x-axes
            DateTime newMinimum = time.AddMinutes(-1);

            // These two lines set the format and title on the axis that is about to be removed.
            // The new axis gets its own inside the switch.
            XAxis.StringFormat = "HH:mm:ss";
            XAxis.Title = AppResources.History_Axis_Time;

            // Replace XAxis by time-axis with new format
            if (BloodPressurePlotModel.Axes.Count > 1)
            {
                // Axis 0 is the pressure axis, so index 1 is the time axis. Removing it and adding
                // the new one keeps the time axis at index 1.
                BloodPressurePlotModel.Axes.RemoveAt(1);
            }

            // Replace XAxis by time-axis with new format
            XAxis = new DateTimeAxis
            {
                Position = AxisPosition.Bottom,
                IsPanEnabled = false,
                IsZoomEnabled = false,
            };

            // Example: with Week at 14:00, the window starts 7 days earlier at 14:00 and labels
            // show day/month. For a value matching no case, such as None, the minimum stays one
            // minute back and the new axis keeps its default label format and no title.
            switch (Axis)
            {
                case Axes.Min:
                    newMinimum = time.AddMinutes(-1);
                    XAxis.StringFormat = "HH:mm:ss";
                    XAxis.Title = AppResources.History_Axis_Time;
                    break;
                case Axes.Mins_10:
                    newMinimum = time.AddMinutes(-10);
                    XAxis.StringFormat = "HH:mm";
                    XAxis.Title = AppResources.History_Axis_Time;
                    break;
                case Axes.Hr:
                    newMinimum = time.AddHours(-1);
                    XAxis.StringFormat = "HH:mm";
                    XAxis.Title = AppResources.History_Axis_Time;
                    break;
                case Axes.Day:
                    newMinimum = time.AddDays(-1);
                    XAxis.StringFormat = "HH:mm";
                    XAxis.Title = AppResources.History_Axis_Time;
                    break;
                case Axes.Week:
                    newMinimum = time.AddDays(-7);
                    XAxis.StringFormat = "dd/MM";
                    XAxis.Title = AppResources.History_Axis_Date;
                    break;
                case Axes.Mon:
                    newMinimum = time.AddMonths(-1);
                    XAxis.StringFormat = "dd/MM";
                    XAxis.Title = AppResources.History_Axis_Date;
                    break;
            }

            XAxis.Minimum = DateTimeAxis.ToDouble(newMinimum);
            BloodPressurePlotModel.Axes.Add(XAxis);
            // CropDatapoints reads XAxis.Minimum, so it must run after the minimum is set above.
            CropDatapoints();
            BloodPressurePlotModel.Axes[1].Maximum = DateTimeAxis.ToDouble(time);

            // Passing true makes OxyPlot refresh the series data before redrawing.
            BloodPressurePlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Removes points older than the time-axis minimum. If such points existed, the newest of
        /// them is added back, moved to the window start, so the line begins at the left edge
        /// rather than at the first point inside. Example: with the window from 12:00 and SBP
        /// points at 11:58 (120) and 12:03 (130), the 11:58 point is dropped and (12:00, 120) is
        /// inserted in front.
        /// </summary>
        private void CropDatapoints()
        {
            // LastOrDefault takes the last match in list order, so the result is the newest old
            // point only when the points are stored in time order. With no match it returns
            // default(DataPoint), whose Y is 0.
            DataPoint lastOldSBPPoint = new DataPoint(XAxis.Minimum, SBPLineSeries.Points.LastOrDefault(p => p.X < XAxis.Minimum).Y);
            DataPoint lastOldDBPPoint = new DataPoint(XAxis.Minimum, DBPLineSeries.Points.LastOrDefault(p => p.X < XAxis.Minimum).Y);

            SBPLineSeries.Points.RemoveAll(p => p.X < XAxis.Minimum);
            DBPLineSeries.Points.RemoveAll(p => p.X < XAxis.Minimum);

            // A Y of 0 means no point lay before the window, because zero pressures are never
            // added to either series. Both values must be non-zero, which keeps the two series
            // paired.
            if (lastOldSBPPoint.Y != 0 && lastOldDBPPoint.Y != 0)
            {
                // Inserting at index 0 keeps the list in time order, since the padding point is
                // earlier than every point left in the series.
                SBPLineSeries.Points.Insert(0, lastOldSBPPoint);
                DBPLineSeries.Points.Insert(0, lastOldDBPPoint);
            }
        }

        /// <summary>
        /// Rebuilds both line series from all of the current user's stored measurements. Entries
        /// with a zero SBP or DBP are skipped, so every SBP point has a DBP point at the same time.
        /// It does not crop, so older points stay in the series and the axis minimum only hides
        /// them.
        /// </summary>
        private void LoadBloodPressureData()
        {
            SBPLineSeries.Points.Clear();
            DBPLineSeries.Points.Clear();

            // The loop runs over a copy made by ToList, not over the stored collection itself.
            var tmpList = App.DataStorage.CurrentUser.Measurements.ToList();
            foreach (var m in tmpList)
            {
                if (m.SBP != 0 && m.DBP != 0)
                {
                    SBPLineSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(m.Datetime), m.SBP));
                    DBPLineSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(m.Datetime), m.DBP));
                }
            }

            BloodPressurePlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Turns each parameter into a heat-map series with one row per entry. The entries are 31 ×
        /// SEGMENTS_PER_DAY averages or 31 demo entries, oldest first. Row i sits at x = -30 +
        /// 30·i/(rows − 1); with 31 rows that is i − 30, so today lands at 0. Each call adds new
        /// series rather than replacing the old ones.
        /// </summary>
        private void LoadTendencyData()
        {
            Measurement[] measurements;
            if (Settings.DemoData)
            {
                measurements = GetDemoMeasurements();
            }
            else
            {
                measurements = GetAverageMeasurementOfLastMonth(SEGMENTS_PER_DAY);
            }
            // Both filters test SBP and DBP together, so an entry with only one of them zero is in
            // neither set: it keeps its VT and SDNN and stays out of AverageMeasurements.
            AverageMeasurements = measurements.Where(x => x.SBP != 0 && x.DBP != 0).ToList();
            // The source is oldest first, so reversing puts the most recent entry first.
            AverageMeasurements.Reverse();

            // These are the same objects fed into the heat maps below, so the -1 values show in
            // the VT and SDNN strips while SBP, DBP and PWV stay 0.
            foreach (var m in measurements.Where(x => x.SBP == 0 && x.DBP == 0))
            {
                m.SDNN = -1; //dummy values to avoid plot of error measurements
                m.VT = -1;
            }

            // With real data and SEGMENTS_PER_DAY = 1 this is 31.
            int numberOfRows = measurements.Count();

            // Each array has two identical columns. The second index spans Y from 0 to 1, so each
            // row becomes a uniform vertical band colored by its value.
            double[,] sbp = new double[numberOfRows, 2];
            double[,] dbp = new double[numberOfRows, 2];
            double[,] pwv = new double[numberOfRows, 2];
            double[,] vt = new double[numberOfRows, 2];
            double[,] sdnn = new double[numberOfRows, 2];

            for (int i = 0; i < numberOfRows; i++)
            {
                sbp[i, 0] = measurements[i].SBP;
                sbp[i, 1] = measurements[i].SBP;
                dbp[i, 0] = measurements[i].DBP;
                dbp[i, 1] = measurements[i].DBP;
                pwv[i, 0] = measurements[i].PWV;
                pwv[i, 1] = measurements[i].PWV;
                vt[i, 0] = measurements[i].VT;
                vt[i, 1] = measurements[i].VT;
                sdnn[i, 0] = measurements[i].SDNN;
                sdnn[i, 1] = measurements[i].SDNN;
            }

            // X0 and X1 are the centers of the first and last rows, -30 and 0, which match the
            // bottom axis limits of -30.5 to 0.5. Interpolate blends the colors of neighboring
            // days.
            HeatMapSeries SBPData = new HeatMapSeries
            {
                X0 = -30,
                X1 = 0,
                Y0 = 0,
                Y1 = 1,
                Interpolate = true,
                RenderMethod = HeatMapRenderMethod.Bitmap,
                Data = sbp
            };

            HeatMapSeries DBPData = new HeatMapSeries
            {
                X0 = -30,
                X1 = 0,
                Y0 = 0,
                Y1 = 1,
                Interpolate = true,
                RenderMethod = HeatMapRenderMethod.Bitmap,
                Data = dbp
            };

            HeatMapSeries PWVData = new HeatMapSeries
            {
                X0 = -30,
                X1 = 0,
                Y0 = 0,
                Y1 = 1,
                Interpolate = true,
                RenderMethod = HeatMapRenderMethod.Bitmap,
                Data = pwv
            };

            HeatMapSeries VTData = new HeatMapSeries
            {
                X0 = -30,
                X1 = 0,
                Y0 = 0,
                Y1 = 1,
                Interpolate = true,
                RenderMethod = HeatMapRenderMethod.Bitmap,
                Data = vt
            };

            HeatMapSeries SDNNData = new HeatMapSeries
            {
                X0 = -30,
                X1 = 0,
                Y0 = 0,
                Y1 = 1,
                Interpolate = true,
                RenderMethod = HeatMapRenderMethod.Bitmap,
                Data = sdnn
            };

            // Each strip gets exactly one series from this call. Their colors come from the
            // strip's own color axis.
            TendencySBPPlotModel.Series.Add(SBPData);
            TendencyDBPPlotModel.Series.Add(DBPData);
            TendencyPWVPlotModel.Series.Add(PWVData);
            TendencyVTPlotModel.Series.Add(VTData);
            TendencySDNNPlotModel.Series.Add(SDNNData);
        }

        /// <summary>
        /// Returns 31 fixed entries, one per day from 30 days ago to now, oldest first, matching
        /// the shape of the averaged data. Entries for 28, 23, 16, 10 and 4 days ago have every
        /// value at 0 and go through the empty-day handling in LoadTendencyData. The entry 25 days
        /// ago has SDNN 0 but non-zero pressures, so it is kept as is.
        /// </summary>
        private Measurement[] GetDemoMeasurements()
        {
            var demo_measurements = new List<Measurement>();
            Measurement m;

            m = new Measurement();
            m.SBP = 120;
            m.DBP = 80;
            m.PWV = 800;
            m.VT = 100;
            m.SDNN = 100;
            m.Datetime = DateTime.Now.AddDays(-30);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 125;
            m.DBP = 85;
            m.PWV = 900;
            m.VT = 90;
            m.SDNN = 80;
            m.Datetime = DateTime.Now.AddDays(-29);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 0;
            m.DBP = 0;
            m.PWV = 0;
            m.VT = 0;
            m.SDNN = 0;
            m.Datetime = DateTime.Now.AddDays(-28);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 117;
            m.DBP = 77;
            m.PWV = 777;
            m.VT = 50;
            m.SDNN = 40;
            m.Datetime = DateTime.Now.AddDays(-27);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 120;
            m.DBP = 80;
            m.PWV = 800;
            m.VT = 30;
            m.SDNN = 20;
            m.Datetime = DateTime.Now.AddDays(-26);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 140;
            m.DBP = 100;
            m.PWV = 1004;
            m.VT = 10;
            m.SDNN = 0;
            m.Datetime = DateTime.Now.AddDays(-25);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 140;
            m.DBP = 110;
            m.PWV = 900;
            m.VT = 20;
            m.SDNN = 30;
            m.Datetime = DateTime.Now.AddDays(-24);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 0;
            m.DBP = 0;
            m.PWV = 0;
            m.VT = 0;
            m.SDNN = 0;
            m.Datetime = DateTime.Now.AddDays(-23);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 120;
            m.DBP = 75;
            m.PWV = 850;
            m.VT = 20;
            m.SDNN = 30;
            m.Datetime = DateTime.Now.AddDays(-22);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 112;
            m.DBP = 70;
            m.PWV = 805;
            m.VT = 40;
            m.SDNN = 50;
            m.Datetime = DateTime.Now.AddDays(-21);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 150;
            m.DBP = 105;
            m.PWV = 975;
            m.VT = 60;
            m.SDNN = 70;
            m.Datetime = DateTime.Now.AddDays(-20);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 135;
            m.DBP = 95;
            m.PWV = 870;
            m.VT = 80;
            m.SDNN = 90;
            m.Datetime = DateTime.Now.AddDays(-19);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 121;
            m.DBP = 85;
            m.PWV = 850;
            m.VT = 100;
            m.SDNN = 110;
            m.Datetime = DateTime.Now.AddDays(-18);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 130;
            m.DBP = 75;
            m.PWV = 880;
            m.VT = 120;
            m.SDNN = 130;
            m.Datetime = DateTime.Now.AddDays(-17);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 0;
            m.DBP = 0;
            m.PWV = 0;
            m.VT = 0;
            m.SDNN = 0;
            m.Datetime = DateTime.Now.AddDays(-16);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 130;
            m.DBP = 80;
            m.PWV = 860;
            m.VT = 140;
            m.SDNN = 150;
            m.Datetime = DateTime.Now.AddDays(-15);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 133;
            m.DBP = 90;
            m.PWV = 870;
            m.VT = 160;
            m.SDNN = 170;
            m.Datetime = DateTime.Now.AddDays(-14);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 145;
            m.DBP = 100;
            m.PWV = 1009;
            m.VT = 180;
            m.SDNN = 190;
            m.Datetime = DateTime.Now.AddDays(-13);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 110;
            m.DBP = 70;
            m.PWV = 712;
            m.VT = 200;
            m.SDNN = 100;
            m.Datetime = DateTime.Now.AddDays(-12);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 90;
            m.DBP = 70;
            m.PWV = 750;
            m.VT = 190;
            m.SDNN = 180;
            m.Datetime = DateTime.Now.AddDays(-11);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 0;
            m.DBP = 0;
            m.PWV = 0;
            m.VT = 0;
            m.SDNN = 0;
            m.Datetime = DateTime.Now.AddDays(-10);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 160;
            m.DBP = 110;
            m.PWV = 995;
            m.VT = 170;
            m.SDNN = 160;
            m.Datetime = DateTime.Now.AddDays(-9);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 140;
            m.DBP = 95;
            m.PWV = 975;
            m.VT = 150;
            m.SDNN = 140;
            m.Datetime = DateTime.Now.AddDays(-8);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 120;
            m.DBP = 80;
            m.PWV = 800;
            m.VT = 130;
            m.SDNN = 120;
            m.Datetime = DateTime.Now.AddDays(-7);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 125;
            m.DBP = 83;
            m.PWV = 820;
            m.VT = 110;
            m.SDNN = 100;
            m.Datetime = DateTime.Now.AddDays(-6);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 135;
            m.DBP = 90;
            m.PWV = 840;
            m.VT = 70;
            m.SDNN = 130;
            m.Datetime = DateTime.Now.AddDays(-5);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 0;
            m.DBP = 0;
            m.PWV = 0;
            m.VT = 0;
            m.SDNN = 0;
            m.Datetime = DateTime.Now.AddDays(-4);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 114;
            m.DBP = 80;
            m.PWV = 750;
            m.VT = 120;
            m.SDNN = 100;
            m.Datetime = DateTime.Now.AddDays(-3);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 123;
            m.DBP = 75;
            m.PWV = 800;
            m.VT = 180;
            m.SDNN = 170;
            m.Datetime = DateTime.Now.AddDays(-2);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 121;
            m.DBP = 73;
            m.PWV = 820;
            m.VT = 130;
            m.SDNN = 140;
            m.Datetime = DateTime.Now.AddDays(-1);
            demo_measurements.Add(m);

            m = new Measurement();
            m.SBP = 170;
            m.DBP = 110;
            m.PWV = 1100;
            m.VT = 140;
            m.SDNN = 130;
            m.Datetime = DateTime.Now.AddDays(0);
            demo_measurements.Add(m);

            return demo_measurements.ToArray();
        }

        /// <summary>
        /// Walks from 30 days ago to today (31 days), splits each day into windows of 24 / segments
        /// whole hours, and averages each window. The results come back oldest first. The last
        /// window of a day always ends at 23:59:59, which also absorbs leftover hours. Example with
        /// segments = 5: windows start at 0, 4, 8 and 12 h, and the fifth runs from 16:00 to
        /// 23:59:59.
        /// </summary>
        private Measurement[] GetAverageMeasurementOfLastMonth(int segments)
        {
            List<Measurement> measurements = new List<Measurement>();
            // Integer division, so segments must be at least 1; zero divides by zero.
            int hoursPerSegment = 24 / segments;

            for (int day = 30; day >= 0; day--)
            {
                // Only the date part of referenceDate is used below, so the time of day this runs
                // does not change the windows.
                var referenceDate = DateTime.Now.AddDays(-day);
                for (int segment = 1; segment <= segments; segment++)
                {
                    var fromDate = new DateTime(referenceDate.Year, referenceDate.Month, referenceDate.Day, hoursPerSegment * (segment - 1), 0, 0);
                    DateTime upperLimit;
                    if (segment != segments)
                    {
                        // GetAverageMeasurementInRange includes both bounds, so a measurement
                        // exactly on a boundary hour counts in both adjacent windows.
                        upperLimit = new DateTime(referenceDate.Year, referenceDate.Month, referenceDate.Day, hoursPerSegment * segment, 0, 0);
                    }
                    else
                    {
                        // Hour 24 is not a valid DateTime hour, so the last window ends one second
                        // before midnight. A measurement after 23:59:59 but before midnight falls
                        // in no window.
                        upperLimit = new DateTime(referenceDate.Year, referenceDate.Month, referenceDate.Day, 23, 59, 59);
                    }
                    measurements.Add(GetAverageMeasurementInRange(fromDate, upperLimit));
                }
            }
            return measurements.ToArray();
        }

        /// <summary>
        /// Averages each parameter separately over measurements dated within both limits inclusive.
        /// Zero or negative values are ignored, and the mean is truncated to int. Example: SBP
        /// values 120, 0 and 125 give (120 + 125) / 2 = 122.5, stored as 122. A parameter with no
        /// positive value gets 0.
        /// </summary>
        private Measurement GetAverageMeasurementInRange(DateTime lowerLimit, DateTime upperLimit)
        {
            var result = new Measurement();

            // Reads CurrentUser.Measurements directly, so it needs a current user with a non-null
            // list.
            List<Measurement> ms = App.DataStorage.CurrentUser.Measurements
                .Where(x => x.Datetime >= lowerLimit)
                .Where(x => x.Datetime <= upperLimit).ToList();

            // With no measurements in range, the result keeps the values a new Measurement starts
            // with and only gets its date.
            if (ms.Any())
            {
                var ms_non_zero = ms.Where(m => m.SBP > 0);
                result.SBP = ms_non_zero.Any() ? (int)ms_non_zero.Select(m => m.SBP).Average() : 0;

                ms_non_zero = ms.Where(m => m.DBP > 0);
                result.DBP = ms_non_zero.Any() ? (int)ms_non_zero.Select(m => m.DBP).Average() : 0;

                ms_non_zero = ms.Where(m => m.PWV > 0);
                result.PWV = ms_non_zero.Any() ? (int)ms_non_zero.Select(m => m.PWV).Average() : 0;

                ms_non_zero = ms.Where(m => m.AE > 0);
                result.AE = ms_non_zero.Any() ? (int)ms_non_zero.Select(m => m.AE).Average() : 0;

                ms_non_zero = ms.Where(m => m.HR > 0);
                result.HR = ms_non_zero.Any() ? (int)ms_non_zero.Select(m => m.HR).Average() : 0;

                ms_non_zero = ms.Where(m => m.VT > 0);
                result.VT = ms_non_zero.Any() ? (int)ms_non_zero.Select(m => m.VT).Average() : 0;

                ms_non_zero = ms.Where(m => m.SDNN > 0);
                result.SDNN = ms_non_zero.Any() ? (int)ms_non_zero.Select(m => m.SDNN).Average() : 0;
            }

            // The result is dated at the window start, so rows line up by window even when a
            // window is empty.
            result.Datetime = lowerLimit;

            return result;
        }

        /// <summary>
        /// Adds a live reading to both line series, stamped with DateTime.Now. It then trims old
        /// points, slides the window to end at that time and redraws. Readings with a zero SBP or
        /// DBP are ignored, and any exception is caught and dropped without being reported.
        /// </summary>
        public void HealthParamsUpdated(object sender, HealthParamsUpdatedEventArgs args)
        {
            try
            {
                var m = args.healthParams;

                if (m.sbp != 0 && m.dbp != 0)
                {
                    DateTime measurementDate = DateTime.Now;
                    SBPLineSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(measurementDate), m.sbp));
                    DBPLineSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(measurementDate), m.dbp));

                    // Cropping runs before the limits move, so it trims against the previous
                    // window start. Points the new window leaves behind are trimmed on the next
                    // reading or LoadXAxis call.
                    CropDatapoints();
                    UpdateXAxisLimits(measurementDate);

                    BloodPressurePlotModel.InvalidatePlot(true);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Slides the time window to end at date and start one timeframe span earlier, using the
        /// same spans as LoadXAxis. An unmatched Axis value falls back to one minute. Only the
        /// limits on axis 1 change, so the format and title chosen by LoadXAxis stay. Example:
        /// Mins_10 with a reading at 09:30 gives a window from 09:20 to 09:30.
        /// </summary>
        private void UpdateXAxisLimits(DateTime date)
        {
            BloodPressurePlotModel.Axes[1].Maximum = DateTimeAxis.ToDouble(date);
            switch (Axis)
            {
                case Axes.Min:
                    BloodPressurePlotModel.Axes[1].Minimum = DateTimeAxis.ToDouble(date.AddMinutes(-1));
                    break;
                case Axes.Mins_10:
                    BloodPressurePlotModel.Axes[1].Minimum = DateTimeAxis.ToDouble(date.AddMinutes(-10));
                    break;
                case Axes.Hr:
                    BloodPressurePlotModel.Axes[1].Minimum = DateTimeAxis.ToDouble(date.AddHours(-1));
                    break;
                case Axes.Day:
                    BloodPressurePlotModel.Axes[1].Minimum = DateTimeAxis.ToDouble(date.AddDays(-1));
                    break;
                case Axes.Week:
                    BloodPressurePlotModel.Axes[1].Minimum = DateTimeAxis.ToDouble(date.AddDays(-7));
                    break;
                case Axes.Mon:
                    BloodPressurePlotModel.Axes[1].Minimum = DateTimeAxis.ToDouble(date.AddMonths(-1));
                    break;
                default:
                    BloodPressurePlotModel.Axes[1].Minimum = DateTimeAxis.ToDouble(date.AddMinutes(-1));
                    break;
            }
        }
    }
}

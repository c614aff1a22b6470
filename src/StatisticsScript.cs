/*
 * Fills the statistics page with the main rider's ride figures and the route's figures every half
 * second. StatisticsView groups the Text fields and tab canvases set in the inspector. Initialize
 * stores the controller and unit system once and starts the repeating UpdateStatistics call, which
 * OnDestroy cancels. On phone-sized screens, SetPhoneSize destroys the cadence, FTP and W/kg tabs
 * and shrinks the layout; UpdateStatistics checks those tabs for null and then skips their fields.
 */
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public struct StatisticsView
{
    public Text Distance;
    public Text DistanceUnits;

    public Text DistanceToFinish;
    public Text DistanceToFinishUnits;

    public Text ElevationGain;
    public Text ElevationGainUnits;

    public Text TSS;
    public Text IF;

    public Text AvgPower;
    public Text MaxPower;

    public Text AvgSpeed;
    public Text MaxSpeed;
    public Text SpeedUnits;

    public Text AvgSlope;
    public Text MaxSlope;

    public Text AvgWpKg;
    public Text MaxWpKg;

    public Text Energy;

    public Text AvgHeartRate;
    public Text MaxHeartRate;

    public Text AvgCadence;
    public Text MaxCadence;

    public Text AvgFTP;
    public Text MaxFTP;

    public Canvas DistanceTab;
    public Canvas DistanceToFinishTab;
    public Canvas ElevationGainTab;
    public Canvas SlopeTab;
    public Canvas PowerTab;
    public Canvas WpKgTab;
    public Canvas FtpTab;
    public Canvas TssTab;
    public Canvas SpeedTab;
    public Canvas EnergyTab;
    public Canvas HeartRateTab;
    public Canvas CadenceTab;

    public GridLayoutGroup routeStatsItems;
    public GridLayoutGroup activityStatsItems;

    public VerticalLayoutGroup stats;
    public VerticalLayoutGroup routeStats;
    public VerticalLayoutGroup activityStats;

    /// <summary>
    /// A new list is built on each read, always in this order, and it still includes tabs that have
    /// been destroyed.
    /// </summary>
    public System.Collections.Generic.List<Canvas> Tabs
    {
        get
        {
            System.Collections.Generic.List<Canvas> tabs = new System.Collections.Generic.List<Canvas>();

            tabs.Add(DistanceTab);
            tabs.Add(DistanceToFinishTab);
            tabs.Add(ElevationGainTab);
            tabs.Add(SlopeTab);
            tabs.Add(PowerTab);
            tabs.Add(WpKgTab);
            tabs.Add(FtpTab);
            tabs.Add(TssTab);
            tabs.Add(SpeedTab);
            tabs.Add(EnergyTab);
            tabs.Add(HeartRateTab);
            tabs.Add(CadenceTab);
            
            return tabs;
        }
    }
}

public class StatisticsScript : PhoneSizeScalingScript
{
    /// <summary>
    /// The const declared below is a compile-time value, so declaration order does not matter; x
    /// and y are scaled and z stays 1.
    /// </summary>
    private static readonly Vector3 PhoneSizeScale = new Vector3( PhoneSizeScaleValue, PhoneSizeScaleValue, 1f );
    private const float PhoneSizeScaleValue = 0.7f;
    public StatisticsView view;
    private RouteTrainingController trainingController;
    private UnitSystem units;
    public bool Initialized { get; private set; }

    private const float UpdateInterval = 0.5f;

    private const string NotAvailable = "N/A";

    public void Initialize(RouteTrainingController trainingController, UnitSystem unitSystem)
    {
        // A second call is ignored: the first controller and units stay, and no second repeating
        // invoke starts.
        if (Initialized)
            return;

        this.trainingController = trainingController;
        units = unitSystem;

        Initialized = true;

        // Runs at once (delay 0), then every 0.5 s; the call is by method name, so renaming
        // UpdateStatistics silently stops the updates.
        InvokeRepeating("UpdateStatistics", 0, UpdateInterval);
    }

    private void OnDestroy()
    {
        CancelInvoke("UpdateStatistics");
    }

    private void UpdateStatistics()
    {
        var mainRider = trainingController.MainRider;

        // Without a main rider, every field keeps its previous text.
        if (mainRider == null)
            return;

        // Element 0 is the number text and element 1 is the unit text.
        string[] dist = VTUnits.FormatDistanceParts(mainRider.Distance, units);
        view.Distance.text = dist[0];
        view.DistanceUnits.text = dist[1];

        // Remaining distance is route length minus distance along the route: a 40 km route at 12.5
        // km leaves 27.5 km, formatted in the chosen units.
        string[] distanceToFinish = VTUnits.FormatDistanceParts(trainingController.Route.Length - mainRider.RouteDistance, units);
        view.DistanceToFinish.text = distanceToFinish[0];
        view.DistanceToFinishUnits.text = distanceToFinish[1];

        string[] gain = VTUnits.FormatClimbParts(mainRider.Climb, units);
        view.ElevationGain.text = gain[0];
        view.ElevationGainUnits.text = gain[1];

        // A NaN average means no value is available, and the average power, W/kg and FTP fields
        // then show N/A.
        double avgPwr = mainRider.GetAverageValue (SampleType.Power);
        if (!double.IsNaN (avgPwr)) {

			view.AvgPower.text = VTUnits.FormatPowerParts (avgPwr) [0];

            // After SetPhoneSize destroys this tab, Unity's overloaded null check reports it as
            // null, so the field is skipped.
            if (view.WpKgTab != null)
            {
                // For example, 200 W at 80 kg gives "2.50".
                var avgWpKg = avgPwr / mainRider.Weight;
                view.AvgWpKg.text = avgWpKg.ToString("0.00");
            }

			if (view.FtpTab != null) 
			{
				// Percent of FTP: 200 W at an FTP of 250 gives 80, shown as "80".
				var avgFtp = avgPwr / mainRider.FTP * 100;
				view.AvgFTP.text = avgFtp.ToString("0");
			}

        } else {

            view.AvgPower.text = NotAvailable;
            if (view.WpKgTab != null)
            {
                view.AvgWpKg.text = NotAvailable;
            }
            if (view.FtpTab != null)
            {
                view.AvgFTP.text = NotAvailable;
            }
        }

        double min, max;
        // When no extremes are available, the max power, W/kg and FTP fields show N/A.
        if (mainRider.GetExtremeValues (SampleType.Power, out min, out max)) {
            view.MaxPower.text = VTUnits.FormatPowerParts (max) [0];

            if (view.WpKgTab != null)
            {
                var maxWpKg = max / mainRider.Weight;
                view.MaxWpKg.text = maxWpKg.ToString("0.00");
            }

            if (view.FtpTab != null)
            {
                var maxFtp = max / mainRider.FTP * 100;
                view.MaxFTP.text = maxFtp.ToString("0");
            }
        } else {

            view.MaxPower.text = NotAvailable;
            if (view.WpKgTab != null)
            {
                view.MaxWpKg.text = NotAvailable;
            }
            if (view.FtpTab != null)
            {
                view.MaxFTP.text = NotAvailable;
            }
        }


        double avgSpeed = mainRider.GetAverageValue (SampleType.Speed);

        // Speed falls back to 0 rather than N/A, so a ride without speed data shows zero.
        if (double.IsNaN (avgSpeed))
            avgSpeed = 0.0;

        string[] speed = VTUnits.FormatSpeedParts (avgSpeed, units);
		view.AvgSpeed.text = speed [0];
		view.SpeedUnits.text = speed [1];

        if (!mainRider.GetExtremeValues (SampleType.Speed, out min, out max)) {
            max = 0.0;
        }

        string[] maxspeed = VTUnits.FormatSpeedParts (max, units);
		view.MaxSpeed.text = maxspeed [0];

        // Slopes come from the route, not the rider, so they are the same on each update.
        string[] avgslope = VTUnits.FormatSlopeParts (trainingController.Route.AverageSlope);
		view.AvgSlope.text = avgslope [0];

        string[] maxslope = VTUnits.FormatSlopeParts (trainingController.Route.MaxSlope);
		view.MaxSlope.text = maxslope [0];

        double avgHR = mainRider.GetAverageValue (SampleType.HeartRate);
        if (!double.IsNaN (avgHR)) {
            string [] HRinfo = VTUnits.FormatHeartRateParts (avgHR);
            view.AvgHeartRate.text =  HRinfo[0];
        } else {
            view.AvgHeartRate.text = NotAvailable;
        }
        if (mainRider.GetExtremeValues (SampleType.HeartRate, out min, out max)) {
            string [] HRinfo = VTUnits.FormatHeartRateParts (max);
            view.MaxHeartRate.text =  HRinfo[0];
        } else {
            view.MaxHeartRate.text = NotAvailable;
        }

        if (view.CadenceTab != null )
        {
            double avgCadence = mainRider.GetAverageValue (SampleType.Cadence);
            if (!double.IsNaN (avgCadence)) {
                string [] cadenceInfo = VTUnits.FormatCadenceParts (avgCadence);
                view.AvgCadence.text =  cadenceInfo[0];
            } else {
                view.AvgCadence.text = NotAvailable;
            }
            if (mainRider.GetExtremeValues (SampleType.Cadence, out min, out max)) {
                string [] cadenceInfo = VTUnits.FormatCadenceParts (max);
                view.MaxCadence.text =  cadenceInfo[0];
            } else {
                view.MaxCadence.text = NotAvailable;
            }
        }

        double tss = mainRider.TrainingStressScore;
        if (!double.IsNaN (tss)) {
            view.TSS.text = tss.ToString ("0.00");
        } else {
            view.TSS.text = NotAvailable;
        }

        double intensityFactor = mainRider.IntensityFactor;
        if (!double.IsNaN (intensityFactor)) {
            view.IF.text = intensityFactor.ToString ("0.00");
        } else {
            view.IF.text = NotAvailable;
        }

        double workDone = mainRider.Work;
        if (!double.IsNaN(workDone))
        {
            // For example, 152340 J is 152.34 kJ, shown as "152"; NaN work shows "0", not N/A.
            double workDoneInKj = UnitConverter.ConvertEnergy(workDone, Unit.Joule, Unit.Kilojoule);
            view.Energy.text = workDoneInKj.ToString("0");
        }
        else
        {
            view.Energy.text = "0";
        }
    }

    public override void SetPhoneSize()
    {
        // Destroy takes effect at the frame end, so these tabs still exist when Tabs is scaled
        // below.
        Destroy( view.CadenceTab.gameObject );
        Destroy( view.FtpTab.gameObject );
        Destroy( view.WpKgTab.gameObject );

        // cellSize is a Vector2 value, so this is a copy that must be assigned back.
        var statsCellSize = view.activityStatsItems.cellSize;
        statsCellSize.x *= PhoneSizeScaleValue;

        foreach( var tab in view.Tabs )
        {
            tab.GetComponent<RectTransform>().localScale = PhoneSizeScale;
        }

        view.activityStatsItems.cellSize = statsCellSize;

        // The y scaling comes after the activity grid was set, so only the route grid gets both:
        // 300x100 gives 210x100 for activity and 210x70 for route.
        statsCellSize.y *= PhoneSizeScaleValue;
        view.routeStatsItems.cellSize = statsCellSize;
        view.routeStats.spacing = 0;
        view.activityStats.spacing = 0;
        view.stats.spacing = 0;
        view.routeStats.padding.top = 50;
    }
}

/*
 * Wraps a GeoCoordinateWatcher so callers can start and stop location tracking, receive position
 * fixes through GPSEngaged and receive failures through GPSFailed. Watcher status changes set a
 * ready flag, and that flag decides whether position changes are passed on. A public status string
 * describes the current state. A static helper formats decimal degrees as degrees, minutes and
 * seconds with a hemisphere letter.
 */
using System;
using System.Device.Location;

namespace SMSmachine
{
public class GPS
{
    //simple class which handles the Windows Phone Location API
    //  requires Device.Location 

    public delegate void GPSEngagedDlg(GeoPositionChangedEventArgs<GeoCoordinate> e);
    /// <summary>
    /// Raised from watcher_PositionChanged only while ready is true, with the watcher's event args
    /// passed through unchanged.
    /// </summary>
    public event GPSEngagedDlg GPSEngaged;

    public delegate void GPSFailedDlg(string reason);
    /// <summary>
    /// Raised with the current status text when the watcher reports Disabled or NoData.
    /// </summary>
    public event GPSFailedDlg GPSFailed;

    private GeoCoordinateWatcher watcher;
    public string status = "stopped";
    /// <summary>
    /// Set only by watcher status changes; it stays false until the watcher reports Ready, so any
    /// earlier position events are dropped.
    /// </summary>
    private bool ready = false;
    private string accuracyText = "high accuracy";

    public void START(GeoPositionAccuracy accuracy)
    {
        status = "starting, " + accuracyText;
        watcher = new GeoCoordinateWatcher(accuracy);
        // A one metre threshold makes almost every movement raise PositionChanged.
        watcher.MovementThreshold = 1;
        watcher.StatusChanged += new EventHandler<GeoPositionStatusChangedEventArgs>(watcher_StatusChanged);
        watcher.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(watcher_PositionChanged);
        // Both handlers are attached before Start, so the first status and position events are not
        // missed.
        watcher.Start();
    }

    public void STOP()
    {
        // The null check lets STOP run before any START.
        if (watcher != null) watcher.Stop();
        ready = false;
        status = "Location service is off";
    }

    private void watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
    {
        switch (e.Status)
        {
            case GeoPositionStatus.Disabled:
                ready = false;
                status = "Location is disabled on this device. You must enable it at Start > Settings";
                GPSFailed(status);
                break;
            case GeoPositionStatus.Ready:
                ready = true;
                break;
            case GeoPositionStatus.Initializing:
                ready = false;
                break;
            case GeoPositionStatus.NoData:
                ready = false;
                status = "GPS data unavailable. Retrying...";
                GPSFailed(status);
                break;
        }
    }
    
    private void watcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
    {
        // Fixes are forwarded only after the watcher has reported Ready, and only until it reports
        // another state.
        if (ready)
        {
            GPSEngaged(e);
            status = "receiving data...";
        }
    }    

    static public String DDtoDMS(double coordinate, bool lat)
    {
        // Example: -33.8569 with lat true gives 33 degrees. Then 0.8569*60 = 51.414 gives 51
        // minutes, and 0.414*60 = 24.84 rounds to 25 seconds. The result is 33°51'25"S.
        bool negative = coordinate < 0;
        coordinate = Math.Abs(coordinate);
        double d = Math.Floor(coordinate);

        coordinate = coordinate - d;
        coordinate = coordinate * 60;
        double m = Math.Floor(coordinate);
        coordinate = coordinate - m;
        coordinate = coordinate * 60;
        double s = Math.Round(coordinate);
        // Rounding can reach 60 seconds. For example, 10.99999 gives 59 minutes and 59.964
        // seconds, which rounds to 60. The carry turns this into 11°00'00" rather than 10°59'60".
        if (s >= 60)
        {
            s = 0;
            m++;
            if (m >= 60)
            {
                m = 0;
                d++;
            }
        }

        String dd = d.ToString();
        // Minutes and seconds are padded to two digits; degrees are not padded.
        String mm = m.ToString().PadLeft(2, '0');
        String ss = s.ToString().PadLeft(2, '0');
        String result = String.Format("{0}°{1}'{2}\"", dd, mm, ss);
        if (lat)
        {
            result += negative ? "S" : "N";
        }
        else
        {
            result += negative ? "W" : "E";
        }
        return result;
    }
}
}

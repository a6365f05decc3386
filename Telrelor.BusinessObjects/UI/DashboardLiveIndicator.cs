namespace Telrelor.BusinessObjects.UI
{
    /// <summary>
    /// Shows whether the dashboard is receiving live data
    /// </summary>
    public class DashboardLiveIndicator : BaseUIObject
    {
    }
}

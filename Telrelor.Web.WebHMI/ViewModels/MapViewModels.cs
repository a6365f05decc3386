using System.Collections.Generic;
using Telrelor.BusinessObjects.Entities;

namespace Telrelor.Web.WebHMI.ViewModels
{
    /// <summary>
    /// The map page: the user's logger tree
    /// </summary>
    public class MapViewModel
    {
        public MapViewModel(TreeNode tree)
        {
            // Keeps the tree as given, without copying it or checking for null.
            Tree = tree;
        }

        public TreeNode Tree { get; }
    }

    /// <summary>
    /// A place on the map with its loggers
    /// </summary>
    public class MapPinViewModel
    {
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
        public string Title { get; set; }
        public int NoOfLoggers { get; set; }
        public bool IsLive { get; set; }
    }

    /// <summary>
    /// The loggers of a place, by client
    /// </summary>
    public class MapLocationViewModel
    {
        public List<MapLocationClientViewModel> Clients { get; } = new List<MapLocationClientViewModel>();
    }

    /// <summary>
    /// One client at a map location, with its logger nodes in the order they are added.
    /// </summary>
    public class MapLocationClientViewModel
    {
        public string Title { get; set; }
        public string Information { get; set; }
        public List<TreeNode> Loggers { get; } = new List<TreeNode>();
    }
}

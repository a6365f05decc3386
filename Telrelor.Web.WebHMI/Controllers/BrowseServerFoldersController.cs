/*
 * Serves the server folder browser as a partial view, either as a dialog or as an embedded widget.
 * Both actions build the same view model from the signed-in user's name and the posted properties,
 * so by MVC convention they differ only in which view, named after the action, gets rendered.
 */
using System.Web.Mvc;
using Telrelor.Web.WebHMI.ViewModels;

namespace Telrelor.Web.WebHMI.Controllers
{
    public class BrowseServerFoldersController : BaseWebHMIController
    {
        /// <summary>
        /// Bound from the posted request; the values are handed unchanged to the view model's
        /// PopulateData.
        /// </summary>
        public class BrowseServerFoldersProperties
        {
            public string Title { get; set; }
            public string FileTypes { get; set; }
            public string ExcludeFileTypes { get; set; }
            public bool ShowFoldersOnly { get; set; }
            public string CallbackFunction { get; set; }
            public string DialogWidth { get; set; }
            public string Separator { get; set; }
        }

        [HttpPost]
        public ActionResult BrowseServerFoldersDialog(BrowseServerFoldersProperties properties)
        {
            BrowseServerFoldersViewModel viewData = new BrowseServerFoldersViewModel();
            viewData.PopulateData(User.Identity.Name, properties);
            return PartialView(viewData);
        }

        [HttpPost]
        public ActionResult BrowseServerFoldersWidget(BrowseServerFoldersProperties properties)
        {
            BrowseServerFoldersViewModel viewData = new BrowseServerFoldersViewModel();
            viewData.PopulateData(User.Identity.Name, properties);
            return PartialView(viewData);
        }
    }
}

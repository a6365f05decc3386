/*
 * Renders a partial view into a string. It finds the view through the registered view engines,
 * renders it with a fresh ViewData holding the model and an empty TempData, and then hands the
 * view back to its engine.
 */
using System.IO;
using System.Web.Mvc;

namespace Telrelor.Web.WebHMI.Logic
{
    public static class RazorSupport
    {
        /// <summary>
        /// Renders a partial view with the model to a string
        /// </summary>
        public static string RenderViewToString(ControllerContext context, string viewName, object model)
        {
            var result = ViewEngines.Engines.FindPartialView(context, viewName);
            using (var writer = new StringWriter())
            {
                var viewContext = new ViewContext(context, result.View, new ViewDataDictionary(model), new TempDataDictionary(), writer);
                result.View.Render(viewContext, writer);
                result.ViewEngine.ReleaseView(context, result.View);
                return writer.ToString();
            }
        }
    }
}

namespace Telrelor.Web.WebHMI.Models
{
    /// <summary>
    /// The error that an AJAX call answers with
    /// </summary>
    public class AJAXGenericErrorMessage
    {
        /// <summary>
        /// Plain settable properties so both are serialized in the answer.
        /// </summary>
        public string Error { get; set; }
        public string Message { get; set; }
    }
}

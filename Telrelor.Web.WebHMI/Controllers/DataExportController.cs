/*
 * Web API endpoints that turn posted export settings into a downloadable file. Each action checks
 * the settings, looks up the dashboard in the user's session, has LogDataAccess write the export
 * and passes its path to FileResult. FileResult gathers every file sharing the export's name stem
 * and extension, then either zips them into a temp file or sends the first one and deletes the
 * rest. FileHttpResponseMessage deletes the sent file when the response is disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;

using Telrelor.BusinessObjects.Entities.DataExport;
using Telrelor.BusinessObjects.UI;
using Telrelor.DataAccess.ScadaPro;
using Telrelor.Web.WebHMI.Logic;
using Telrelor.Web.WebHMI.Security;

using Newtonsoft.Json;

namespace Telrelor.Web.WebHMI.Controllers
{
    [Authorisation]
    [Authorize]
    [AjaxHeaders]
    public class DataExportController : ApiController
    {
        [HttpPost]
        public IHttpActionResult GenerateTrendData([FromBody] RequestContent content)
        {
            // Missing inputs return 400 carrying the message text of an ArgumentNullException that
            // names the missing part, instead of throwing.
            if (content.exportSettings == null)
            {
                return BadRequest(new ArgumentNullException("Settings").Message);
            }

            var dashboard = UserSessionData.GetDashboard(User.Identity.Name, content.source, content.dashboardCode);
            if (dashboard == null)
            {
                return BadRequest(new ArgumentNullException("Dashboard").Message);
            }

            // The trend is matched by Id among the dashboard's trend objects, and its own
            // DataSource, not the posted source, feeds the export.
            var trend = dashboard.UIObjects.OfType<TrendObject>().Where(t => t.Id == content.trendId).FirstOrDefault();
            if (trend == null)
            {
                return BadRequest(new ArgumentNullException("Trend").Message);
            }

            try
            {
                LogDataAccess da = new LogDataAccess(trend.DataSource);
                // Overwrites whatever selection the client sent, so only the selected channels are
                // exported.
                content.exportSettings.Source.ExportChannelSelection = ExportSelection.SelectedChannels;
                string fileIn = da.GenerateExportData(content.exportSettings);

                // FileType contributes its enum name, e.g. FileName "report" with FileTypes.xls
                // gives "report.xls".
                string downloadName = content.exportSettings.Destination.FileName + "." + content.exportSettings.Destination.FileType.ToString();
                // Zips when asked to, or when xls output is split into several workbooks, which
                // then go out together as one response.
                bool compress = content.exportSettings.Destination.UseZipArchive || 
                                (content.exportSettings.Destination.FileType == FileTypes.xls && content.exportSettings.Destination.MultipleExcelFiles);

                return new FileResult(fileIn, downloadName, compress);
            }
            catch (Exception ex)
            {
                // The full settings are logged as JSON, while the client only gets a generic
                // message.
                Trace.TraceError("Failed to generate Trend Data. Error: '{0}', Settings: {1}", ex.Message, JsonConvert.SerializeObject(content.exportSettings));
                return BadRequest("Failed to generate Trend Data. See log files for more information");
            }
        }

        [HttpPost]
        public IHttpActionResult GenerateExportData([FromBody] RequestContent content)
        {
            if (content.exportSettings == null)
            {
                return BadRequest(new ArgumentNullException("Settings").Message);
            }

            var dashboard = UserSessionData.GetDashboard(User.Identity.Name, content.source, content.dashboardCode);
            if (dashboard == null)
            {
                return BadRequest(new ArgumentNullException("Dashboard").Message);
            }

            try
            {
                // Here the data source is the posted source and the channel selection is left as
                // sent; the dashboard lookup only decides whether the request proceeds.
                LogDataAccess da = new LogDataAccess(content.source);
                string fileIn = da.GenerateExportData(content.exportSettings);

                string downloadName = content.exportSettings.Destination.FileName + "." + content.exportSettings.Destination.FileType.ToString();
                bool compress = content.exportSettings.Destination.UseZipArchive ||
                                (content.exportSettings.Destination.FileType == FileTypes.xls && content.exportSettings.Destination.MultipleExcelFiles);

                return new FileResult(fileIn, downloadName, compress);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed to generate Trend Data. Error: '{0}', Settings: {1}", ex.Message, JsonConvert.SerializeObject(content.exportSettings));
                return BadRequest("Failed to generate Trend Data. See log files for more information");
            }
        }

        /// <summary>
        /// Body shared by both POST actions, bound to public fields; trendId is read only by
        /// GenerateTrendData.
        /// </summary>
        public class RequestContent
        {
            public Settings exportSettings;
            public string source;
            public string dashboardCode;
            public string trendId;
        }
    }

    /// <summary>
    /// Sends an exported file, or a zip of all its parts, as the HTTP response, and removes the
    /// parts from disk as it does so.
    /// </summary>
    internal class FileResult : IHttpActionResult
    {
        private string fileToSend;
        private string desiredFileName;
        private System.Collections.Generic.List<string> fileCollection;
        private bool compressFile;

        public FileResult(string filePath, string desiredFileName, bool compressFile)
        {
            if (filePath == null) { throw new ArgumentNullException("filePath"); }

            // Matches the stem plus "*" plus the extension in the same folder, e.g.
            // "C:\x\data.csv" picks up data.csv, data1.csv and data_2.csv, so every part of a
            // split export is found.
            fileCollection = Directory.GetFiles(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + "*" + Path.GetExtension(filePath)).ToList();

            if (fileCollection.Count == 0) { throw new FileNotFoundException("Export file not found."); }

            // GetTempFileName creates an empty file on disk; it becomes the zip target, or is
            // deleted straight away when no compression is wanted.
            this.fileToSend = Path.GetTempFileName();
            this.compressFile = compressFile;
            this.desiredFileName = desiredFileName;
        }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            return Task.Run<HttpResponseMessage>(() =>
            {
                if (compressFile)
                {
                    // Opening the empty temp file in Update mode writes a new archive into it.
                    using (var archive = ZipFile.Open(fileToSend, ZipArchiveMode.Update))
                    {
                        int i = 1;
                        foreach(string filePath in fileCollection)
                        {
                            // Entries are numbered in the order GetFiles returned them, e.g.
                            // desiredFileName "report.XLS" gives report_1.xls, report_2.xls.
                            archive.CreateEntryFromFile(filePath, string.Format("{0}_{1}{2}", Path.GetFileNameWithoutExtension(desiredFileName), i, Path.GetExtension(desiredFileName).ToLower()), CompressionLevel.Optimal);
                            i++;
                        }
                    }

                    // The parts are deleted only after the using block has disposed the archive
                    // and written it out.
                    foreach (string filePath in fileCollection)
                    {
                        File.Delete(filePath);
                    }
                }
                else
                {
                    // Uncompressed, the temp file is discarded and the first matched file is sent;
                    // the remaining parts are deleted and never reach the client.
                    File.Delete(fileToSend);
                    fileToSend = fileCollection.FirstOrDefault();
                    fileCollection.Skip(1).ToList().ForEach(File.Delete);
                }

                // Passing the path lets the response delete the sent file when it is disposed.
                var result = new FileHttpResponseMessage(HttpStatusCode.OK, fileToSend)
                {
                    Content = new StreamContent(File.OpenRead(fileToSend))
                };

                // The MIME type follows the extension of the file actually sent (the temp file's
                // when zipped), not the download name.
                var mimeType = MimeMapping.GetMimeMapping(Path.GetExtension(fileToSend));
                result.Content.Headers.ContentType = new MediaTypeHeaderValue(mimeType);
                return result;
            }, cancellationToken);
        }
    }

    /// <summary>
    /// Response whose disposal also deletes the file its content streams from.
    /// </summary>
    public class FileHttpResponseMessage : HttpResponseMessage
    {
        private string filePath = null;

        public FileHttpResponseMessage(HttpStatusCode statusCode, string path) : base(statusCode)
        {
            this.filePath = path;
        }

        /// <summary>
        /// Content is disposed before the delete so that the open read stream no longer holds the
        /// file.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Content.Dispose();
            File.Delete(filePath);
        }
    }
}

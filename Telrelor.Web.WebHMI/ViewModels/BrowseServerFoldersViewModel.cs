/*
 * Builds the list of folders and files that a user may browse. PopulateData picks root folders,
 * walks each root and all its subfolders, and adds a ServerFolder for each one, with file names
 * filtered by type. Properties holds the request's options, with defaults when none are given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telrelor.Scada.Replication;
using Telrelor.Web.WebHMI.Logic;
using static Telrelor.Web.WebHMI.Controllers.BrowseServerFoldersController;

namespace Telrelor.Web.WebHMI.ViewModels
{
    /// <summary>
    /// The server's folders that the user may browse, with their files when asked
    /// </summary>
    public class BrowseServerFoldersViewModel
    {
        public BrowseServerFoldersProperties Properties { get; private set; }

        public List<ServerFolder> Folders { get; } = new List<ServerFolder>();

        /// <summary>
        /// Lists the folders under the user's roots (in STO mode the folders the user's groups give, else the
        /// product folder) and, unless ShowFoldersOnly, their files that match FileTypes and not ExcludeFileTypes
        /// </summary>
        public void PopulateData(string userName, BrowseServerFoldersProperties properties)
        {
            Properties = properties ?? new BrowseServerFoldersProperties();
            var roots = UserSessionData.UsingSTO
                ? UserSessionData.TreeData(userName).Children.Select(n => n.Path)
                : new[] { Path.GetDirectoryName(Replication.GetDirectory(".", "ORC_WEBHMI")) };
            string[] separator = { string.IsNullOrEmpty(Properties.Separator) ? ";" : Properties.Separator };
            // Types are normalised to bare lower-case extensions, so " *.CSV " becomes "csv". With
            // FileTypes "*.csv;*.txt" and ExcludeFileTypes "txt", only .csv files are kept.
            var include = (Properties.FileTypes ?? "").Split(separator, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim().TrimStart('*', '.').ToLower()).ToList();
            var exclude = (Properties.ExcludeFileTypes ?? "").Split(separator, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim().TrimStart('*', '.').ToLower()).ToList();
            Func<string, bool> wanted = file =>
            {
                string type = Path.GetExtension(file).TrimStart('.').ToLower();
                // An empty include list admits every type, and exclusion always wins over
                // inclusion.
                return (include.Count == 0 || include.Contains(type)) && !exclude.Contains(type);
            };
            // Roots that do not exist are skipped instead of failing the listing.
            foreach (string root in roots.Where(Directory.Exists))
            {
                // The root itself is in the set, then every subfolder at any depth. All are sorted
                // by full path, so a parent comes before its children.
                foreach (string folder in new[] { root }.Concat(Directory.GetDirectories(root, "*", SearchOption.AllDirectories)).OrderBy(f => f))
                {
                    Folders.Add(new ServerFolder
                    {
                        Name = Path.GetFileName(folder),
                        Path = folder,
                        Files = Properties.ShowFoldersOnly ? new List<string>() : Directory.GetFiles(folder).Where(wanted).Select(Path.GetFileName).OrderBy(f => f).ToList()
                    });
                }
            }
        }
    }

    public class ServerFolder
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public List<string> Files { get; set; }
    }
}

/*
 * Treats a non-null string as a directory path if it contains ":\" or two backslashes in a row.
 */
namespace Telrelor.BusinessObjects.DataAccess {
    static public class LogDataSupport {
        public static bool IsLogDirectory(this string source) {
            return source != null && (source.Contains(":\\") || source.Contains(@"\\"));
        }
    }
}

/*
 * Tests that DataExportSettings convert to the native export config and survive being written to a
 * mec file and read back. Sample builds one settings object with a channel list source, a start
 * date, an A1 to A4 range, a custom header, a data sheet with tag headers, a text log header sheet
 * and a skip filter of 5. RoundTrip writes the object with Export.CreateMecFileFromSettings and
 * reads it back from that file. It deletes the file in a finally block, so a failed read also
 * leaves no file behind.
 */
using System;
using System.IO;
using System.Linq;
using Telrelor.Scada.Replays.DataExport;
using Xunit;

namespace Telrelor.Tests
{
    public class ScadaExportSettingsTests
    {
        static DataExportSettings Sample()
        {
            var s = new DataExportSettings();
            s.Source.ExportChannelSelection = ExportSelection.ChannelList;
            s.Source.ChannelListSource = "Pumps";
            s.Source.UseStartDate = true;
            s.Source.FromDate = new DateTime(2020, 5, 1, 10, 0, 0);
            s.Source.ToDate = new DateTime(2020, 5, 2, 10, 0, 0);
            s.Content.ChannelsToExport.Add(new ChannelRange { ChannelPrefix = "A", From = 1, To = 4 });
            s.Content.HeaderType = DataExportHeaderTypes.Custom;
            s.Content.CustomHeader = "Well 7";
            s.Content.DataSheet.Export = true;
            s.Content.DataSheet.ColumnHeaders.ExportTags = true;
            s.Content.TextLogHeaderSheet.Export = true;
            s.Content.DataSheet.Filter.FilterType = FilterTypes.SkipEvery;
            s.Content.DataSheet.Filter.SkipValue = 5;
            s.Destination.FileType = FileTypes.CSV;
            s.Destination.Delimiter = ";";
            s.Destination.EndLine = "\r\n";
            s.Destination.ValueWidth = 10;
            s.Destination.ValuePrecision = 3;
            s.Destination.TemporaryFilePath = "/tmp/out.csv";
            return s;
        }

        static DataExportSettings RoundTrip(DataExportSettings settings)
        {
            string mec = Export.CreateMecFileFromSettings(settings);
            try
            {
                return Export.ReadDataExportSettingsFromFile(mec);
            }
            finally
            {
                File.Delete(mec);
            }
        }

        [Fact]
        public void SettingsMapToTheNativeConfigAndBackThroughAMecFile()
        {
            var config = Sample().ToConfigStruct();
            // Each exported part adds one flag: the data sheet, the tag column headers and the
            // text log header sheet.
            Assert.Equal((byte)(Flags.ORT_DATA | Flags.ORT_TAGS_HEADER | Flags.ORT_LOG_HEADER), config.replay_type);
            // start_time is FromDate as seconds since the Unix epoch, with the 10:00 of FromDate
            // counted as UTC.
            Assert.Equal(1588327200, config.start_time);

            var back = RoundTrip(Sample());
            Assert.Equal(ExportSelection.ChannelList, back.Source.ExportChannelSelection);
            Assert.Equal("Pumps", back.Source.ChannelListSource);
            Assert.Equal(new DateTime(2020, 5, 1, 10, 0, 0), back.Source.FromDate);
            Assert.True(back.Source.UseStartDate);
            // Settings that Sample never sets come back false or null: the stop date, the plain
            // column headers and the template.
            Assert.False(back.Source.UseStopDate);
            var range = back.Content.ChannelsToExport.First();
            Assert.Equal(("A", 1, 4), (range.ChannelPrefix, range.From, range.To));
            Assert.True(back.Content.DataSheet.ColumnHeaders.ExportTags);
            Assert.False(back.Content.DataSheet.ColumnHeaders.Export);
            Assert.True(back.Content.TextLogHeaderSheet.Export);
            Assert.Equal(5, back.Content.DataSheet.Filter.SkipValue);
            Assert.Equal("Well 7", back.Content.CustomHeader);
            Assert.Null(back.Destination.Template);
        }

        [Fact]
        public void TabFilesAreWrittenAsTextWithATabDelimiter()
        {
            var settings = Sample();
            settings.Destination.FileType = FileTypes.TAB;
            var read = RoundTrip(settings);
            // A TAB file type is stored as TXT with a tab delimiter, while the line end, width and
            // precision are kept.
            Assert.Equal(FileTypes.TXT, read.Destination.FileType);
            Assert.Equal("\t", read.Destination.Delimiter);
            Assert.Equal("\r\n", read.Destination.EndLine);
            Assert.Equal((10, 3), (read.Destination.ValueWidth, read.Destination.ValuePrecision));
            // The temporary file path set in Sample is read back as the destination file name.
            Assert.Equal("/tmp/out.csv", read.Destination.FileName);
        }
    }
}

// Stand-in for Unity's cloud bug reporting data (the package is not in the repository): a bug
// report with its named values, screenshots and thumbnail (images as base64 of the engine's
// EncodeToPNG bytes).
using System.Collections.Generic;

namespace Unity.Cloud.BugReporting {

    public class BugReportNamedValue {

        public BugReportNamedValue() { }

        public BugReportNamedValue(string name, string value) {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class Screenshot {
        public int FrameNumber { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string DataBase64 { get; set; }
    }

    public class BugReport {
        public string ProjectIdentifier { get; set; }
        public string Summary { get; set; }
        public List<BugReportNamedValue> DeviceMetadata { get; set; } = new List<BugReportNamedValue>();
        public List<BugReportNamedValue> Dimensions { get; set; } = new List<BugReportNamedValue>();
        public List<BugReportNamedValue> Fields { get; set; } = new List<BugReportNamedValue>();
        public List<Screenshot> Screenshots { get; set; } = new List<Screenshot>();
        public Screenshot Thumbnail { get; set; } = new Screenshot();
    }
}

// Stand-in for Unity's cloud bug reporting client (the package is not in the repository). The
// service cannot be reached from here: sending writes the report instead, as
// <persistentDataPath>/BugReports/report-N.json with its images beside it (report-N-thumbnail.png,
// report-N-screenshot-I.png, the bytes of the engine's EncodeToPNG), and answers success. As with
// the real client, the work (screenshots, creating, sending) is done and the callbacks are called
// when the game drives a UnityBugReportingUpdater, at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Unity.Cloud.BugReporting.Plugin {

    public static class UnityBugReporting {

        public static UnityBugReportingClient CurrentClient { get; private set; }

        /// <summary>Makes the client. The engine gives no cloud project id, so ProjectIdentifier stays empty.</summary>
        public static void Configure() {
            CurrentClient = new UnityBugReportingClient(string.Empty);
        }
    }

    public sealed class UnityBugReportingClient {

        private readonly string m_ProjectIdentifier;
        private readonly List<Action> m_Pending = new List<Action>();
        private readonly List<Screenshot> m_Screenshots = new List<Screenshot>();

        internal UnityBugReportingClient(string projectIdentifier) {
            m_ProjectIdentifier = projectIdentifier;
        }

        /// <summary>The folder sent reports are written to.</summary>
        public static string ReportFolder { get { return Path.Combine(Application.persistentDataPath, "BugReports"); } }

        /// <summary>
        /// Takes a screenshot of the screen, scaled down to fit maximumWidth × maximumHeight; it
        /// goes into the next report created.
        /// </summary>
        public void TakeScreenshot(int maximumWidth, int maximumHeight, Action<Screenshot> callback) {
            m_Pending.Add(() => {
                Screenshot screenshot = Capture(maximumWidth, maximumHeight);
                m_Screenshots.Add(screenshot);
                if(callback != null) callback(screenshot);
            });
        }

        /// <summary>
        /// A report with the device's metadata and the screenshots taken so far; the smallest of
        /// them is the thumbnail.
        /// </summary>
        public void CreateBugReport(Action<BugReport> callback) {
            m_Pending.Add(() => {
                var report = new BugReport { ProjectIdentifier = m_ProjectIdentifier };
                report.DeviceMetadata.Add(new BugReportNamedValue("Platform", Application.platform.ToString()));
                report.DeviceMetadata.Add(new BugReportNamedValue("Version", Application.version));
                report.DeviceMetadata.Add(new BugReportNamedValue("OperatingSystem", Environment.OSVersion.ToString()));
                report.DeviceMetadata.Add(new BugReportNamedValue("ScreenResolution", Screen.width + "x" + Screen.height));
                report.Screenshots.AddRange(m_Screenshots);
                m_Screenshots.Clear();
                Screenshot thumbnail = null;
                foreach(Screenshot s in report.Screenshots) {
                    if(thumbnail == null || s.Width * s.Height < thumbnail.Width * thumbnail.Height) thumbnail = s;
                }
                report.Thumbnail = thumbnail ?? Capture(512, 512);
                if(callback != null) callback(report);
            });
        }

        /// <summary>Writes the report to ReportFolder; success is false if it could not be written.</summary>
        public void SendBugReport(BugReport bugReport, Action<bool, BugReport> callback) {
            m_Pending.Add(() => {
                bool success = Write(bugReport);
                if(callback != null) callback(success, bugReport);
            });
        }

        /// <summary>Does the work asked for since the last update (called by UnityBugReportingUpdater).</summary>
        internal void Update() {
            if(m_Pending.Count == 0) return;
            var work = new List<Action>(m_Pending);
            m_Pending.Clear();
            foreach(Action action in work) {
                try {
                    action();
                } catch(Exception e) {
                    Debug.LogException(e);
                }
            }
        }

        private static Screenshot Capture(int maximumWidth, int maximumHeight) {
            int width = Math.Max(Screen.width, 1), height = Math.Max(Screen.height, 1);
            float scale = Math.Min(1f, Math.Min((float)maximumWidth / width, (float)maximumHeight / height));
            width = Math.Max(1, (int)(width * scale));
            height = Math.Max(1, (int)(height * scale));
            var texture = new Texture2D(width, height);
            texture.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
            texture.Apply();
            return new Screenshot {
                FrameNumber = Time.frameCount,
                Width = width,
                Height = height,
                DataBase64 = Convert.ToBase64String(texture.EncodeToPNG()),
            };
        }

        private static bool Write(BugReport report) {
            if(report == null) return false;
            try {
                string folder = ReportFolder;
                Directory.CreateDirectory(folder);
                int n = 1;
                while(File.Exists(Path.Combine(folder, "report-" + n + ".json"))) n++;
                string name = "report-" + n;
                var screenshots = new List<object>();
                for(int i = 0; i < report.Screenshots.Count; i++) {
                    screenshots.Add(WriteImage(report.Screenshots[i], folder, name + "-screenshot-" + i + ".png"));
                }
                var json = new {
                    report.ProjectIdentifier,
                    report.Summary,
                    Timestamp = DateTime.UtcNow.ToString("o"),
                    report.DeviceMetadata,
                    report.Dimensions,
                    report.Fields,
                    Thumbnail = WriteImage(report.Thumbnail, folder, name + "-thumbnail.png"),
                    Screenshots = screenshots,
                };
                File.WriteAllText(Path.Combine(folder, name + ".json"), JsonConvert.SerializeObject(json, Formatting.Indented));
                return true;
            } catch(Exception e) {
                Debug.LogWarning("Bug report could not be written: " + e.Message);
                return false;
            }
        }

        /// <summary>Writes an image's bytes; the JSON names the file instead of holding the data.</summary>
        private static object WriteImage(Screenshot screenshot, string folder, string file) {
            if(screenshot == null || string.IsNullOrEmpty(screenshot.DataBase64)) return null;
            File.WriteAllBytes(Path.Combine(folder, file), Convert.FromBase64String(screenshot.DataBase64));
            return new { screenshot.FrameNumber, screenshot.Width, screenshot.Height, File = file };
        }
    }

    /// <summary>
    /// Drives the client: started as a coroutine, it waits for the end of the frame, then does the
    /// client's pending work. Reset makes it ready to be started again.
    /// </summary>
    public class UnityBugReportingUpdater : IEnumerator {

        private int m_Step;

        public object Current { get; private set; }

        public bool MoveNext() {
            if(m_Step == 0) {
                m_Step = 1;
                Current = new WaitForEndOfFrame();
                return true;
            }
            if(m_Step == 1) {
                m_Step = 2;
                Current = null;
                if(UnityBugReporting.CurrentClient != null) UnityBugReporting.CurrentClient.Update();
            }
            return false;
        }

        public void Reset() {
            m_Step = 0;
            Current = null;
        }
    }
}

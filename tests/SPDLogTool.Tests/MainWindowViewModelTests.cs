/*
 * Drives MainWindowViewModel the way the window does, against a printer property file under
 * PRINTERS_DIR and a session record file that exists only while a trace session runs. Each test
 * gets fresh temporary printer and log folders, and the constructor points PRINTERS_DIR at them
 * and writes a printer with LogPath and LogFlag=0. Dispose removes both folders and the session
 * record. Message boxes raised by the view model are answered by a timer in AnswerBoxes, so a test
 * can count them and choose OK or Cancel. StartLogging is the shared way into a running session
 * for the Start, End and Close tests.
 */
using SPDLogTool.Model;
using SPDLogTool.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The trace session has one fixed name, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SPDLogTool.Tests
{
    /// <summary>
    /// Runs the view model as the window does, against the stand-ins of stubs/: a printer file in
    /// PRINTERS_DIR, and the logman stand-in, which records the running session in SessionRecord.
    /// </summary>
    public class MainWindowViewModelTests : IDisposable
    {
        private const string PrinterName = "Test Printer";
        /// <summary>
        /// The record lives at one fixed path shared by all tests and holds the output file path of
        /// the running session, which tests read to learn where the session writes.
        /// </summary>
        private static readonly string SessionRecord = Path.Combine(Path.GetTempPath(), "logman-sessions", "SybeNo");
        /// <summary>
        /// xUnit builds a new class instance for each test, so these initializers give each test
        /// its own folders.
        /// </summary>
        private readonly string mPrinters = CreateFolder();
        private readonly string mLogFolder = CreateFolder();

        public MainWindowViewModelTests()
        {
            // The variable is process-wide; the property-bag test clears it, and the next test's
            // constructor sets it again.
            Environment.SetEnvironmentVariable("PRINTERS_DIR", mPrinters);
            WritePrinter("LogPath=" + mLogFolder, "LogFlag=0");
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, so this also works after tests
            // that stopped the session.
            File.Delete(SessionRecord);
            Directory.Delete(mPrinters, true);
            Directory.Delete(mLogFolder, true);
        }

        private static string CreateFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        private string PrinterFile
        {
            get { return Path.Combine(mPrinters, PrinterName); }
        }

        private void WritePrinter(params string[] properties)
        {
            File.WriteAllLines(PrinterFile, properties);
        }

        /// <summary>
        /// Runs action and answers each MessageBox that it shows: ok clicks the box's OK button,
        /// otherwise the box is closed, which answers Cancel. Returns how many boxes were shown.
        /// </summary>
        private static int AnswerBoxes(Action action, bool ok = false)
        {
            int shown = 0;
            // A Windows Forms timer ticks through the calling thread's message loop, so ticks fire
            // while action pumps messages, as a modal MessageBox does, and each box is answered
            // within about 100 ms of appearing.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                    {
                        shown++;
                        if (ok)
                        {
                            // The OK button is found by its text; First throws if the box has
                            // none.
                            box.Controls.OfType<Button>().First(button => button.Text == "OK").PerformClick();
                        }
                        else
                        {
                            box.Close();
                        }
                    }
                };
                timer.Start();
                action();
            }
            return shown;
        }

        private MainWindowViewModel StartLogging(List<string> raised = null)
        {
            var viewModel = new MainWindowViewModel();
            viewModel.Init(PrinterName);
            // The path gets a trailing separator, yet the Start test still finds the ctl and the
            // output file directly in mLogFolder.
            viewModel.LogOutputPathContent = mLogFolder + "/";
            // With debug off the stored LogFlag becomes 59 and each ctl provider line gets mask
            // 0x3B, which is 59; with every level on, as Init leaves them, the flag is 63.
            viewModel.LogLevelDebugCheckBox = false;
            if (raised != null)
            {
                // Subscribed after Init and the setters, so raised holds only the notifications
                // from starting.
                viewModel.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            }
            // No box means the start ran without any warning or error dialog.
            Assert.Equal(0, AnswerBoxes(() => viewModel.LogStartButtonCommand.Execute(null)));
            return viewModel;
        }

        [Fact]
        public void Init_ReadsLogPathFromThePrinterAndTurnsEveryLevelOn()
        {
            var viewModel = new MainWindowViewModel();
            viewModel.Init(PrinterName);

            // Init takes the path from the printer's LogPath, checks every level and proposes
            // sybeno.etl as the file name.
            Assert.Equal(mLogFolder, viewModel.LogOutputPathContent);
            Assert.True(viewModel.LogLevelFatalCheckBox && viewModel.LogLevelErrorCheckBox && viewModel.LogLevelWarningCheckBox
                        && viewModel.LogLevelInfoCheckBox && viewModel.LogLevelTraceCheckBox && viewModel.LogLevelDebugCheckBox);
            Assert.Equal("sybeno.etl", viewModel.LogFileNameContent);
            Assert.Equal("Standby.", viewModel.StatusContent);
            Assert.True(viewModel.IsEnabled_StartButton);
            Assert.False(viewModel.IsEnabled_EndButton);

            var withoutPrinter = new MainWindowViewModel();
            // With an empty name no printer is read, and both path and name stay empty.
            withoutPrinter.Init("");
            Assert.Equal("", withoutPrinter.LogOutputPathContent);
            Assert.Equal("", withoutPrinter.PrinterName);
        }

        [Fact]
        public void Start_StoresTheSettingsWritesTheCtlAndStartsTheSession()
        {
            var raised = new List<string>();
            var viewModel = StartLogging(raised);

            Assert.Equal(new[] { "LogPath=" + mLogFolder, "LogFlag=59" }, File.ReadAllLines(PrinterFile));
            string template = Path.Combine(Path.GetDirectoryName(typeof(MainWindowViewModel).Assembly.Location), "guidlist.ctl");
            // The expected ctl is the guidlist.ctl beside the assembly, blank lines dropped, each
            // provider followed by the mask.
            string[] providersWithMask = File.ReadAllLines(template).Where(line => line != "").Select(line => line + " 0x3B").ToArray();
            // Single asserts that exactly one guidlist_ file was written; its suffix is not
            // checked.
            string ctl = Directory.GetFiles(mLogFolder, "guidlist_*").Single();
            Assert.Equal(providersWithMask, File.ReadAllLines(ctl).Where(line => line != ""));

            string output = Path.Combine(mLogFolder, "sybeno.etl");
            Assert.Equal(output, File.ReadAllText(SessionRecord).Trim());
            // The session's output file is expected to hold the same provider lines as the ctl.
            Assert.Equal(providersWithMask, File.ReadAllLines(output));
            Assert.Equal("Running.", viewModel.StatusContent);
            Assert.False(viewModel.IsEnabled_StartButton);
            Assert.True(viewModel.IsEnabled_EndButton);
            Assert.Contains("StatusContent", raised);
            Assert.Contains("IsEnabled_StartButton", raised);

            // A stored %SPDAPPDATA% stands for <USERPROFILE>\AppData\LocalLow\<printer name>.
            viewModel.LogEndButtonCommand.Execute(null);
            Environment.SetEnvironmentVariable("USERPROFILE", mLogFolder);
            // The expanded folder is created first so that it exists when start checks the output
            // folder.
            string appData = Directory.CreateDirectory(Path.Combine(mLogFolder, "AppData", "LocalLow", PrinterName)).FullName;
            WritePrinter("LogPath=%SPDAPPDATA%", "LogFlag=0");
            var fromPlaceholder = new MainWindowViewModel();
            fromPlaceholder.Init(PrinterName);
            Assert.Equal(0, AnswerBoxes(() => fromPlaceholder.LogStartButtonCommand.Execute(null)));
            Assert.Equal(Path.Combine(appData, "sybeno.etl"), File.ReadAllText(SessionRecord).Trim());
            // The stored LogPath keeps the placeholder rather than the expanded path, and LogFlag
            // is 63 because every level stayed on.
            Assert.Equal(new[] { "LogPath=%SPDAPPDATA%", "LogFlag=63" }, File.ReadAllLines(PrinterFile));
        }

        [Fact]
        public void End_RemovesTheCtlAndStopsTheSession()
        {
            var viewModel = StartLogging();

            // Ending shows no box, removes the ctl and deletes the session record.
            Assert.Equal(0, AnswerBoxes(() => viewModel.LogEndButtonCommand.Execute(null)));

            Assert.Empty(Directory.GetFiles(mLogFolder, "guidlist_*"));
            Assert.False(File.Exists(SessionRecord));
            Assert.Equal("Success.", viewModel.StatusContent);
            Assert.True(viewModel.IsEnabled_StartButton);
        }

        [Fact]
        public void Close_WhenNotLogging_ResetsLogFlagAndCloses()
        {
            // The printer starts with a nonzero flag so that the reset to 0 on close is visible.
            WritePrinter("LogPath=" + mLogFolder, "LogFlag=59");
            var viewModel = new MainWindowViewModel();
            viewModel.Init(PrinterName);

            bool closes = false;
            // With no session running, closing asks nothing and returns true.
            Assert.Equal(0, AnswerBoxes(() => closes = viewModel.OutputCloseMessage()));

            Assert.True(closes);
            Assert.Contains("LogFlag=0", File.ReadAllLines(PrinterFile));
        }

        [Fact]
        public void Close_WhileLoggingAndOk_StopsTheSessionAndResetsLogFlag()
        {
            var viewModel = StartLogging();

            bool closes = false;
            // One box asks about the running session; OK stops it, resets LogFlag and lets the
            // window close.
            Assert.Equal(1, AnswerBoxes(() => closes = viewModel.OutputCloseMessage(), ok: true));

            Assert.True(closes);
            Assert.False(File.Exists(SessionRecord));
            Assert.Contains("LogFlag=0", File.ReadAllLines(PrinterFile));
        }

        [Fact]
        public void Close_WhileLoggingAndCancel_KeepsTheWindowAndTheSession()
        {
            var viewModel = StartLogging();

            bool closes = true;
            // Closing the box answers Cancel: the call returns false, and the session and
            // LogFlag=59 stay.
            Assert.Equal(1, AnswerBoxes(() => closes = viewModel.OutputCloseMessage()));

            Assert.False(closes);
            Assert.True(File.Exists(SessionRecord));
            Assert.Contains("LogFlag=59", File.ReadAllLines(PrinterFile));
        }

        [Fact]
        public void PrinterProperties_ReadAndWriteTheStoreAndReportAFailingOne()
        {
            object value = "unchanged";
            // A write followed by a read of the same property gives back the string "7".
            Assert.True(SPDQueuePropertyBag.SetQueuePropertyBag(PrinterName, "LogFlag", "7"));
            Assert.True(SPDQueuePropertyBag.GetQueuePropertyBag(PrinterName, "LogFlag", ref value));
            Assert.Equal("7", value);

            value = "unchanged";
            // An unknown property still reports success but leaves the ref value untouched,
            // because the query gives no result.
            Assert.True(SPDQueuePropertyBag.GetQueuePropertyBag(PrinterName, "Missing", ref value));
            Assert.Equal("unchanged", value);

            // Without PRINTERS_DIR the query throws, and the property bag reports false for both
            // read and write instead of passing the exception on.
            Environment.SetEnvironmentVariable("PRINTERS_DIR", null);
            Assert.False(SPDQueuePropertyBag.GetQueuePropertyBag(PrinterName, "LogFlag", ref value));
            Assert.False(SPDQueuePropertyBag.SetQueuePropertyBag(PrinterName, "LogFlag", "0"));
        }

        [Fact]
        public void Start_RefusesAnEmptyOrMissingFolderAndAnInvalidFileName()
        {
            var setUps = new List<Action<MainWindowViewModel>>
            {
                viewModel => viewModel.LogOutputPathContent = "",
                viewModel => viewModel.LogOutputPathContent = Path.Combine(mLogFolder, "missing"),
            };
            // One case for each character in the string, each used inside an otherwise valid file
            // name.
            setUps.AddRange("*?\"<>|".Select(c => (Action<MainWindowViewModel>)(viewModel => viewModel.LogFileNameContent = "sybeno" + c + ".etl")));

            foreach (var setUp in setUps)
            {
                var viewModel = new MainWindowViewModel();
                viewModel.Init(PrinterName);
                setUp(viewModel);

                // Each bad setting gets exactly one box and leaves the view model in standby with
                // no session.
                Assert.Equal(1, AnswerBoxes(() => viewModel.LogStartButtonCommand.Execute(null)));

                Assert.Equal("Standby.", viewModel.StatusContent);
                Assert.True(viewModel.IsEnabled_StartButton);
                Assert.False(File.Exists(SessionRecord));
            }
        }

        [Fact]
        public void Start_WithAPrinterWithoutLogFlag_ReportsNoPermissionAndLeavesLogPath()
        {
            // Start with this printer shows one box and writes nothing: the LogPath line keeps its
            // old value.
            WritePrinter("LogPath=/elsewhere");
            var viewModel = new MainWindowViewModel();
            viewModel.Init(PrinterName);
            viewModel.LogOutputPathContent = mLogFolder;

            Assert.Equal(1, AnswerBoxes(() => viewModel.LogStartButtonCommand.Execute(null)));

            Assert.Equal("Standby.", viewModel.StatusContent);
            Assert.Equal(new[] { "LogPath=/elsewhere" }, File.ReadAllLines(PrinterFile));
            Assert.False(File.Exists(SessionRecord));
        }
    }
}

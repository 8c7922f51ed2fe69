/*
 * Drives a window that records a trace through logman. It keeps an output folder, a file name and
 * six level checkboxes, and pushes the folder and level mask into the printer's queue properties
 * through SPDQueuePropertyBag. Init must run first, because it creates the commands, sets the
 * status and fills the defaults. A start click validates input, stops any earlier SybeNo session
 * and writes the settings with SetLogInfo; StartLog then builds a provider file from guidlist.ctl
 * and starts the session, and FinishLog deletes that file and stops it. The status string decides
 * every enable and colour property, so each status change is followed by change notifications.
 */
using SPDLogTool.Model;
using System;
using System.Linq;
using System.Management.Automation;
using System.Windows;
using System.Windows.Input;

using System.Diagnostics;
using System.IO;

namespace SPDLogTool.ViewModel
{
    /// <summary>
    /// Each level has its own bit, so levels combine with OR. All six together make 0x3F (63), the
    /// mask Init starts with; it is written to the printer as decimal text and into the provider
    /// file as hex.
    /// </summary>
    public static class LogLevelFlag
    {
        public const int ERROR          = 0x00000001;   // LEVEL_ERROR
        public const int WARNING        = 0x00000002;   // LEVEL_WARNING
        public const int DEBUG          = 0x00000004;   // LEVEL_DEBUG
        public const int TRACE          = 0x00000008;   // LEVEL_TRACE
        public const int INFO           = 0x00000010;   // LEVEL_INFO
        public const int FATAL          = 0x00000020;   // LEVEL_FATAL
    };

    /// <summary>
    /// Init sets most fields directly, without raising change notifications; only the property
    /// setters and the button handlers notify the view.
    /// </summary>
    class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// The enable properties compare these texts by value, so each text also acts as a state.
        /// LOADING and RUNNING lock the settings, while STANDBY and SUCCESS unlock them.
        /// </summary>
        private static class StatusString
        {
            public const string STANDBY     = "Standby.";
            public const string LOADING     = "Now Loading ...";
            public const string RUNNING     = "Running.";
            public const string SUCCESS     = "Success.";
        };

        private     string  mUiLogOutputPath    = "";
        private     string  mUiLogOutputFileName = "";
        private        bool mbIsLogFatal;
        private        bool mbIsLogError;
        private        bool mbIsLogWarning;
        private        bool mbIsLogInfo;
        private        bool mbIsLogTrace;
        private        bool mbIsLogDebug;
        /// <summary>
        /// Level mask last written to the printer, or the Init default. StartLog hands it to
        /// CreateCtlFile, so SetLogInfo must run first for checkbox changes to reach the provider
        /// file.
        /// </summary>
        private     int     mLogFlag            = 0;
        /// <summary>
        /// Path of the generated provider file, kept so FinishLog can delete it. It is set as soon
        /// as the file is written, even if logman then fails, and it stays empty until that first
        /// happens.
        /// </summary>
        private     string  mTmpCtlFilePath     = "";
        /// <summary>
        /// True only between a logman start that exited with 0 and the next FinishLog. It blocks a
        /// second StartLog and decides which of the start and end buttons is enabled.
        /// </summary>
        private     bool    mIsLogStarted       = false;

        /// <summary>
        /// Printer name.
        /// </summary>
        private string mPrinterName;

        /// <summary>
        /// The printer name exists or not.
        /// </summary>
        private bool mIsExistPrinterName;

        /// <summary>
        /// Status bar.
        /// </summary>
        private string mStatusString;

        /// <summary>
        /// Constructor.
        /// </summary>
        public MainWindowViewModel()
        {
            mIsLogStarted = false;
        }

        /// <summary>
        /// Initialize.
        /// </summary>
        /// <param name="printerName">The printer name</param>
        public bool Init( string printerName )
        {
            // Only the empty string counts as no printer; a null name takes this branch and is
            // treated as present.
            if( printerName != "" )
            {
                mPrinterName = printerName;
                mIsExistPrinterName = true;
            }
            else
            {
                mPrinterName = "";
                mIsExistPrinterName = false;
            }

            // Set status bar text to Standby
            this.StatusContent = StatusString.STANDBY;

            // create commands
            this.LogOutputPathBrowseButtonCommand   = new DelegateCommand(this.OnLogOutputPathBrowseButton);
            // These command properties stay null until Init assigns them here.
            this.LogStartButtonCommand              = new DelegateCommand(this.OnLogStartButton);
            this.LogEndButtonCommand                = new DelegateCommand(this.OnLogEndButton);

            // Get log.etl output path
            string logPath = "";

            // If PrinterName exists, read the log path from that printer's properties,
            // otherwise leave the log path empty.
            if( mIsExistPrinterName )
            {
                // If the property is missing or the read fails, objLogPath is still a plain
                // object, so the string cast throws. The empty catch then leaves logPath empty,
                // and the user must pick a folder before starting.
                try
                {
                    object objLogPath = new object();
                    SPDQueuePropertyBag.GetQueuePropertyBag(mPrinterName, "LogPath", ref objLogPath);
                    logPath = (string)objLogPath;
                }
                catch
                {
                }
            }
            mUiLogOutputPath = logPath;

            // Set output level flag
            int logFlag = LogLevelFlag.ERROR | LogLevelFlag.WARNING | LogLevelFlag.INFO | LogLevelFlag.TRACE | LogLevelFlag.DEBUG | LogLevelFlag.FATAL;

            mLogFlag            = logFlag;
            // Default trace file name. It can be edited through LogFileNameContent and is joined
            // to the folder in StartLog's -o argument.
            mUiLogOutputFileName = "sybeno.etl";
            // Each checkbox starts from its own bit in the mask. Since all six bits are set, every
            // checkbox starts checked.
            mbIsLogFatal        = (logFlag & LogLevelFlag.FATAL   ) > 0;
            mbIsLogError        = (logFlag & LogLevelFlag.ERROR   ) > 0;
            mbIsLogWarning      = (logFlag & LogLevelFlag.WARNING ) > 0;
            mbIsLogInfo         = (logFlag & LogLevelFlag.INFO    ) > 0;
            mbIsLogTrace        = (logFlag & LogLevelFlag.TRACE   ) > 0;
            mbIsLogDebug        = (logFlag & LogLevelFlag.DEBUG   ) > 0;

            return true;
        }

        /// <summary>
        /// Executed before to close
        /// </summary>
        /// <returns>close</returns>
        public bool OutputCloseMessage()
        {
            // The return value tells the window whether it may close: true lets it close, false
            // keeps it open.
            if( mIsLogStarted )
            {
                //------------------------------------------------------------
                // Log output is running when the window closes.
                // Display a confirmation message before closing the window.
                //------------------------------------------------------------
                if( System.Windows.Forms.MessageBox.Show("Finish logging and close.", "SPDLogTool",
                                                         System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Information)
                    == System.Windows.Forms.DialogResult.OK )
                {
                    // Close process.
                    // Stop log, and the temporary CTL file will be deleted.
                    FinishLog();

                    // Reset log flag.
                    if( mIsExistPrinterName )
                    {
                        // Setting LogFlag to 0
                        SPDQueuePropertyBag.SetQueuePropertyBag( mPrinterName, "LogFlag", "0" );
                    }
                    // Closing goes ahead whether or not the LogFlag reset succeeded, because the
                    // result of SetQueuePropertyBag is not tested.
                    return true;
                }

                // Close cancel
                return false;
            }
            else
            {
                //------------------------------------------------------------
                // Log output is stopped.
                //------------------------------------------------------------
                if( mIsExistPrinterName )
                {
                    // Setting LogFlag to 0
                    SPDQueuePropertyBag.SetQueuePropertyBag( mPrinterName, "LogFlag", "0" );
                }
            }

            // Close process.
            return true;
        }

        /// <summary>
        /// Start process.
        /// </summary>
        /// <param name="appPath">     Command path</param>
        /// <param name="command">     Command line arguments</param>
        /// <param name="timeout">     Timeout ms</param>
        /// <param name="strRes">[out] Command result</param>
        /// <returns>Execution Result</returns>
        private int StartProcess( string appPath, string command, int timeout, ref string strRes )
        {
            // Runs a program hidden and returns its exit code. If starting, waiting or reading
            // throws, it returns that exception's HResult instead.
            Process     proc;

            proc = new Process();
            proc.StartInfo.FileName                 = appPath;
            proc.StartInfo.Arguments                = command;
            proc.StartInfo.CreateNoWindow           = true;
            proc.StartInfo.WindowStyle              = ProcessWindowStyle.Hidden;
            proc.StartInfo.UseShellExecute          = false;
            // Redirecting standard output requires UseShellExecute to be false, which is set just
            // above.
            proc.StartInfo.RedirectStandardOutput   = true;  // To get console output

            int iRtn = 0;

            try
            {
                proc.Start();
                // Both callers pass 0, so this wait returns at once. The read below does the real
                // waiting, blocking until the process closes its standard output.
                proc.WaitForExit( timeout  );   // [ms]
                strRes = proc.StandardOutput.ReadToEndAsync().Result;
                // The output can close just before the exit is signalled, and ExitCode throws until then.
                proc.WaitForExit();
                iRtn = proc.ExitCode;
            }
            catch( Exception e )
            {
                // StartLog shows this value in its error message, the same way it shows a non-zero
                // exit code.
                iRtn = e.HResult;
            }

            // Releases the process handle whether the run succeeded or threw.
            proc.Close();

            return iRtn;
        }

        /// <summary>
        /// Set log information.
        /// </summary>
        /// <returns>If 0, the setting succeeded.</returns>
        public int SetLogInfo()
        {
            // Log Level set
            if( !mIsExistPrinterName )
            {
                // Without a printer nothing is written and 0 is returned. mLogFlag then keeps its
                // Init value, and StartLog builds the provider file from it whatever the
                // checkboxes say.
                return 0;
            }

            string logFlag;
            try
            {
                // Reads the current LogFlag and writes the same text back, so a queue that rejects
                // changes fails here before any new setting is applied. A missing property or a
                // non-string value makes the cast throw, which also returns 1.
                object objLogFlag = new object();
                SPDQueuePropertyBag.GetQueuePropertyBag(mPrinterName, "LogFlag", ref objLogFlag);
                logFlag = (string)objLogFlag;
                if (!SPDQueuePropertyBag.SetQueuePropertyBag(mPrinterName, "LogFlag", logFlag))
                {
                    // OnLogStartButton reports every non-zero result as missing permission to
                    // change settings.
                    return 1;
                }
            }
            catch
            {
                return 1;
            }


            // Log output path set
            string logPath = mUiLogOutputPath;
            if (logPath != "")
            {
                // If you include path delimiter (\ or /) at the end of a path, remove it.
                if (logPath.EndsWith(@"\"))
                {
                    // TrimEnd removes every trailing backslash, so D:\logs\\ becomes D:\logs. The
                    // backslash check runs before the slash check, so D:\logs\/ ends as D:\logs\.
                    // An empty path is stored as it is.
                    logPath = logPath.TrimEnd('\\');
                }
                if (logPath.EndsWith(@"/"))
                {
                    logPath = logPath.TrimEnd('/');
                }
            }

            try
            {
                // Log path
                if (!SPDQueuePropertyBag.SetQueuePropertyBag(mPrinterName, "LogPath", logPath))
                {
                    return 1;
                }

                // Log Level                
                int newLogFlag = mLogFlag;
                // Each checkbox sets or clears its own bit, and any other bits carry over from
                // mLogFlag. For example, from 63 with only Debug unchecked, 63 & ~4 gives 59,
                // which is written as the text 59.
                newLogFlag = (mbIsLogFatal)   ? (newLogFlag | LogLevelFlag.FATAL)   : (newLogFlag & ~(LogLevelFlag.FATAL));
                newLogFlag = (mbIsLogError)   ? (newLogFlag | LogLevelFlag.ERROR)   : (newLogFlag & ~(LogLevelFlag.ERROR));
                newLogFlag = (mbIsLogWarning) ? (newLogFlag | LogLevelFlag.WARNING) : (newLogFlag & ~(LogLevelFlag.WARNING));
                newLogFlag = (mbIsLogInfo)    ? (newLogFlag | LogLevelFlag.INFO)    : (newLogFlag & ~(LogLevelFlag.INFO));
                newLogFlag = (mbIsLogTrace)   ? (newLogFlag | LogLevelFlag.TRACE)   : (newLogFlag & ~(LogLevelFlag.TRACE));
                newLogFlag = (mbIsLogDebug)   ? (newLogFlag | LogLevelFlag.DEBUG)   : (newLogFlag & ~(LogLevelFlag.DEBUG));
                if( !SPDQueuePropertyBag.SetQueuePropertyBag(mPrinterName, "LogFlag", newLogFlag.ToString() ) )
                {
                    return 1;
                }
                // Stored only after the printer accepted the write, so mLogFlag matches the
                // printer and StartLog uses it for the provider file.
                mLogFlag = newLogFlag;
            }
            catch
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Start to collect log.
        /// It's done by executing the logman command.
        /// </summary>
        /// <returns>If it succeed, return true, otherwise, return false.</returns>
        public bool StartLog()
        {
            // If you have already executed
            if( mIsLogStarted )
            {
                // A second start while a session is running is refused before any file or logman
                // call.
                return false;
            }

            //------------------------------------------------------------------------------
            // Generation of CTL file for specific connection.
            //------------------------------------------------------------------------------
            string uiLogpath = mUiLogOutputPath;

            // Special procedure
            // Since "%SPDAPPDATA%" can not be set with PrinterProperty of registry, it is held as a character string.
            // If set "%SPDAPPDATA%", USERPROFILE is the path set in logman.
            if (uiLogpath == "%SPDAPPDATA%")
            {
                // The placeholder expands to the user's AppData\LocalLow folder plus the printer
                // name. That folder is not created here, so CreateCtlFile returns false if it does
                // not exist.
                uiLogpath = System.Environment.GetEnvironmentVariable("USERPROFILE") + @"\AppData\LocalLow\" + mPrinterName;
            }
            else
            {
                if (uiLogpath.EndsWith(@"\"))
                {
                    uiLogpath = uiLogpath.TrimEnd('\\');
                }
                if (uiLogpath.EndsWith(@"/"))
                {
                    uiLogpath = uiLogpath.TrimEnd('/');
                }
            }
            // The template guidlist.ctl must sit next to the executable. The generated copy goes
            // into the output folder, named guidlist_ plus a 14-digit local timestamp and no
            // extension, so starts in different seconds get different files.
            string ctlFileStorePath = System.IO.Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location ) + @"\guidlist.ctl";
            DateTime dt = System.DateTime.Now;
            string dateString = "guidlist_" + dt.ToString("yyyyMMddHHmmss");
            string ctlFilePath = uiLogpath + @"\" + dateString;

            // A missing template and an output folder that cannot be written to both end here,
            // with the same message.
            if( false == CreateCtlFile(ctlFileStorePath, ctlFilePath, mLogFlag ) )
            {
                System.Windows.Forms.MessageBox.Show( "Failed to output log. Missing CTL file.",
                                                      "SPDLogTool", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                return false;
            }
            else
            {
                // Save file path because it is necessary at closing.
                mTmpCtlFilePath = ctlFilePath;
            }

            //------------------------------------------------------------------------------
            // Log collection start
            //------------------------------------------------------------------------------
            string appPath  = @"C:\Windows\System32\logman.exe";
            // -ets acts on the live event trace session, -pf names the provider file with its
            // per-line level mask, and -o is the .etl output. The session name SybeNo must match
            // the one FinishLog stops. The paths are quoted so that folders with spaces work.
            string option = @"-ets start SybeNo -pf " + @"""" + ctlFilePath + @"""" + " -o " + @"""" + uiLogpath + @"\" + mUiLogOutputFileName + @"""";
            string strRes = "";

            // For example, with folder D:\logs and the default name, the arguments are -ets start
            // SybeNo -pf "D:\logs\guidlist_…" -o "D:\logs\sybeno.etl".
            int iProcRes = StartProcess( appPath, option, 0, ref strRes );

            // Only exit code 0 marks the session as started. Any other code or HResult is shown in
            // the message box, and the provider file is left in place.
            if( iProcRes == 0 )
            {
                mIsLogStarted = true;
                return true;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show( string.Format( "Failed to output log.({0})", iProcRes ),
                      "SPDLogTool", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            return false;
        }

        /// <summary>
        /// Finish log.
        /// </summary>
        public void FinishLog()
        {
            // Remove the tmp file because the registration is finished.
            try
            {
                // This runs even when nothing was started. With mTmpCtlFilePath still empty,
                // File.Delete throws and the catch ignores it. The path is not cleared afterwards,
                // and deleting a file that no longer exists does not throw.
                File.Delete( mTmpCtlFilePath );
            }
            catch
            {
            }

            // Log collection end
            string appPath  = @"C:\Windows\System32\logman.exe";
            // Stops the session by the same name that StartLog used. The exit code is ignored, so
            // stopping a session that does not exist, as OnLogStartButton does before every start,
            // changes nothing here.
            string option   = @" -ets stop SybeNo";
            string strRes   = "";

            StartProcess( appPath, option, 0, ref strRes );

            // Cleared whatever logman returned.
            mIsLogStarted = false;
        }

        //-------------------------------------------------------------------------
        // Create CTL file
        //-------------------------------------------------------------------------
        private bool CreateCtlFile(string srcPath, string dstPath, int logLevelFlag)
        {
            // Copies the provider list from srcPath to dstPath and appends the level mask in hex
            // to each non-empty entry. Returns false if reading or writing throws.
            string tempString   = "";      // Text read from the file.
            string str          = "";      // Final output text.

            //--------------------------------------
            // Open and read the file.
            //--------------------------------------
            try
            {
                using (FileStream srcFs = new FileStream(srcPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if (srcFs != null)
                    {
                        StreamReader reading = new StreamReader(srcFs);
                        if (reading != null)
                        {
                            tempString = reading.ReadToEnd();
                            reading.Close();
                        }

                        srcFs.Close();
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            //--------------------------------------
            // Append the log level to each provider line.
            //--------------------------------------
            string[] srcText = tempString.Replace("\r\n", ",").Split(',');

            // Text is split on CRLF and on commas alike, and each non-empty piece gets " 0x" plus
            // the mask in upper-case hex. For example, A CRLF B CRLF with mask 63 becomes A 0x3F,
            // B 0x3F and a final blank line from the trailing empty piece. A file with bare LF
            // line ends stays one piece and gets a single suffix.
            for (int i = 0; i < srcText.Length; i++)
            {
                string writeText;  // Row write
                if (srcText[i] != "")
                {
                    writeText = srcText[i] + " 0x" + logLevelFlag.ToString("X") + "\r\n";
                }
                else
                {
                    writeText = "\r\n";
                }
                str += writeText;
            }

            //--------------------------------------
            // Write to a file.
            //--------------------------------------
            try
            {
                // File.Create overwrites a file of the same name and throws if the folder does not
                // exist.
                using (FileStream dstFs = File.Create(dstPath))
                {
                    if (dstFs != null)
                    {
                        StreamWriter writing = new StreamWriter(dstFs);

                        if (writing != null)
                        {
                            dstFs.Position = 0;

                            writing.Write(str);
                            writing.Flush();
                            writing.Close();
                        }
                        dstFs.Close();
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        // Check Invalid strings.
        private static bool CheckInvalidString(string checkPath)
        {
            // Returns false if the name contains any of the six listed characters. An empty name
            // passes.
            if (checkPath != "")
            {
                string[] check = { "*", "?", "\"", "<", ">", "|" };

                foreach (string invalidChar in check)
                {
                    if (checkPath.IndexOf(invalidChar) >= 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        #region // Property methods.

        //-------------------------------------------------------------------------
        // Control the enable/disable of all contents.
        //-------------------------------------------------------------------------
        public bool IsEnabled_ALLContent
        {
            get
            {
                // Locked while loading or running, so the path, name and level choices cannot
                // change during a session.
                return !( (StatusContent == StatusString.LOADING) || (StatusContent==StatusString.RUNNING) );
            }
        }

        public string Color_ALLContent
        {
            get
            {
                return IsEnabled_ALLContent ? "Black" : "Gray";
            }
        }

        public Visibility Visibility_PrinterName    // Printer name
        {
            get
            {
                // Hides the printer name when Init received an empty name.
                return mIsExistPrinterName ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool     IsEnabled_StartButton     // Start button
        {
            get
            {
                // During LOADING both start and end are disabled. Otherwise the logging flag
                // decides, so exactly one of the two is enabled.
                if ( StatusContent == StatusString.LOADING )
                {
                    return false;
                }
                else
                {
                    return !mIsLogStarted;
                }
            }
        }

        public bool IsEnabled_EndButton     // End button
        {
            get
            {
                if( StatusContent == StatusString.LOADING )
                {
                    return false;
                }
                else
                {
                    return mIsLogStarted;
                }
            }
        }

        public bool IsEnabled_ExitButton    // Exit button
        {
            get
            {
                // The exit button is disabled only while loading, so the window can still be
                // closed while logging runs.
                return !(StatusContent == StatusString.LOADING );
            }
        }

        /// <summary>
        /// These colour strings follow their enable property. The view sees a change only when a
        /// handler raises OnPropertyChanged for them by name.
        /// </summary>
        public string Color_StartButton
        {
            get
            {
                return IsEnabled_StartButton ? "Black" : "Gray";
            }
        }

        public string Color_EndButton
        {
            get
            {
                return IsEnabled_EndButton ? "Black" : "Gray";
            }
        }

        public string Color_ExitButton
        {
            get
            {
                return IsEnabled_ExitButton ? "Black" : "Gray";
            }
        }

        public string PrinterName
        {
            get
            {
                return mPrinterName;
            }
        }

        /// <summary>
        /// Checkbox setters only store the value. It reaches the printer when SetLogInfo runs on
        /// the next start.
        /// </summary>
        public bool LogLevelFatalCheckBox
        {
            get
            {
                return mbIsLogFatal;
            }

            set
            {
                mbIsLogFatal = value;
                this.OnPropertyChanged( "LogLevelFatalCheckBox" );
            }
        }

        public bool LogLevelErrorCheckBox
        {
            get
            {
                return mbIsLogError;
            }

            set
            {
                mbIsLogError = value;
                this.OnPropertyChanged( "LogLevelErrorCheckBox" );
            }
        }

        public bool LogLevelWarningCheckBox
        {
            get
            {
                return mbIsLogWarning;
            }

            set
            {
                mbIsLogWarning = value;
                this.OnPropertyChanged( "LogLevelWarningCheckBox" );
            }
        }

        public bool LogLevelInfoCheckBox
        {
            get
            {
                return mbIsLogInfo;
            }

            set
            {
                mbIsLogInfo = value;
                this.OnPropertyChanged( "LogLevelInfoCheckBox" );
            }
        }

        public bool LogLevelTraceCheckBox
        {
            get
            {
                return mbIsLogTrace;
            }

            set
            {
                mbIsLogTrace = value;
                this.OnPropertyChanged( "LogLevelTraceCheckBox" );
            }
        }

        public bool LogLevelDebugCheckBox
        {
            get
            {
                return mbIsLogDebug;
            }

            set
            {
                mbIsLogDebug = value;
                this.OnPropertyChanged( "LogLevelDebugCheckBox" );
            }
        }

        public string LogOutputPathContent
        {
            get
            {
                return mUiLogOutputPath;
            }

            set
            {
                // No check is made here; OnLogStartButton tests for an empty or missing folder
                // when start is clicked.
                mUiLogOutputPath = value;
                this.OnPropertyChanged( "LogOutputPathContent" );
            }
        }

        /// <summary>
        /// Browse button click
        /// </summary>
        public ICommand LogOutputPathBrowseButtonCommand { get; private set; }

        /// <summary>
        /// Browse button OnClick
        /// </summary>
        private void OnLogOutputPathBrowseButton()
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.Description = "Set the output location";
            dlg.ShowNewFolderButton = false;
            dlg.RootFolder = System.Environment.SpecialFolder.MyComputer;
            // Opens the dialog at the current folder, with the new-folder button hidden, under the
            // computer root.
            dlg.SelectedPath = mUiLogOutputPath;

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Assigning through the property, not the field, lets the text box update.
                LogOutputPathContent = dlg.SelectedPath;
            }
            dlg.Dispose();
        }

        /// <summary>
        /// Log file name
        /// </summary>
        public string LogFileNameContent
        {
            get
            {
                return mUiLogOutputFileName;
            }

            set
            {
                // No check is made here; OnLogStartButton rejects names containing invalid
                // characters.
                mUiLogOutputFileName = value;
                this.OnPropertyChanged( "LogFileNameContent" );
            }
        }

        /// <summary>
        /// Start button click
        /// </summary>
        public ICommand LogStartButtonCommand { get; private set; }

        /// <summary>
        /// Start button OnClick
        /// </summary>
        private void OnLogStartButton()
        {
            // State transitions
            StatusContent = StatusString.LOADING;

            // Update contents
            this.OnPropertyChanged("IsEnabled_ALLContent");
            // These computed properties have no notification of their own, so each one is raised
            // after every status change. The DoEvents below lets the window repaint the locked
            // state before the blocking work that follows runs on the UI thread.
            this.OnPropertyChanged("IsEnabled_StartButton");
            this.OnPropertyChanged("IsEnabled_EndButton");
            this.OnPropertyChanged("IsEnabled_ExitButton");
            this.OnPropertyChanged("Color_ALLContent");
            this.OnPropertyChanged("Color_StartButton");
            this.OnPropertyChanged("Color_EndButton");
            this.OnPropertyChanged("Color_ExitButton");

            // Refresh display
            System.Windows.Forms.Application.DoEvents();

            // Log output path check
            if ( mUiLogOutputPath == "" )
            {
                System.Windows.Forms.MessageBox.Show("Log Output Path is not configured.\r\nPlease set the Log Output Path.",
                                                     "SPDLogTool", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                StatusContent = StatusString.STANDBY;
            }
            // File existence checking; the %SPDAPPDATA% placeholder is expanded only in StartLog.
            else if (mUiLogOutputPath != "%SPDAPPDATA%" && !Directory.Exists(mUiLogOutputPath))
            {
                System.Windows.Forms.MessageBox.Show("Log Output Path is not found.\r\nPlease confirm the Log Output Path.", "SPDLogTool",
                                                     System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                StatusContent = StatusString.STANDBY;
            }
            // Check the validity string
            else if (!CheckInvalidString(mUiLogOutputFileName))
            {
                // Only the file name is checked for these characters; the folder was checked for
                // existence above.
                System.Windows.Forms.MessageBox.Show("Invalid file name is specified.\r\nPlease check if the file name contain the following characters that can not used in the file path: \r\n*, ?, \\, <, >, |",
                                                     "SPDLogTool", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                StatusContent = StatusString.STANDBY;
            }
            else
            {
                // Log output has not been performed, but because an attempt is made to send a stop command.
                FinishLog();

                // Set log level, output path
                int iChkRes = SetLogInfo();
                // SetLogInfo runs before StartLog so that mLogFlag holds the checked levels when
                // the provider file is built.
                if (iChkRes != 0)
                {
                    System.Windows.Forms.MessageBox.Show( "Failed to output log.You do not have permission to change settings.\r\nPlease contact your administrator and set the permission.",
                                                          "SPDLogTool", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error );
                    StatusContent = StatusString.STANDBY;
                }
                else
                {
                    // Execute log collection start command (with exit code error handling).
                    if( !StartLog() )
                    {
                        // StartLog has already shown its own error message, so only the status
                        // returns to standby.
                        StatusContent = StatusString.STANDBY;
                    }
                    else
                    { 
                        // RUNNING locks the settings and leaves only the end and exit buttons
                        // enabled.
                        StatusContent = StatusString.RUNNING;
                    }
                }
            }

            // Update content
            this.OnPropertyChanged("IsEnabled_ALLContent");
            this.OnPropertyChanged("IsEnabled_StartButton");
            this.OnPropertyChanged("IsEnabled_EndButton");
            this.OnPropertyChanged("IsEnabled_ExitButton");
            this.OnPropertyChanged("Color_ALLContent");
            this.OnPropertyChanged("Color_StartButton");
            this.OnPropertyChanged("Color_EndButton");
            this.OnPropertyChanged("Color_ExitButton");
        }

        /// <summary>
        /// End button click
        /// </summary>
        public ICommand LogEndButtonCommand { get; private set; }

        /// <summary>
        /// End button OnClick
        /// </summary>
        private void OnLogEndButton()
        {
            // Execute log collection end command
            FinishLog();

            // disp
            StatusContent = StatusString.SUCCESS;

            // FinishLog reports no result, so SUCCESS is shown once it returns, and the settings
            // and start button unlock.
            this.OnPropertyChanged("IsEnabled_ALLContent");
            this.OnPropertyChanged("IsEnabled_StartButton");
            this.OnPropertyChanged("IsEnabled_EndButton");
            this.OnPropertyChanged("IsEnabled_ExitButton");
            this.OnPropertyChanged("Color_ALLContent");
            this.OnPropertyChanged("Color_StartButton");
            this.OnPropertyChanged("Color_EndButton");
            this.OnPropertyChanged("Color_ExitButton");
        }

        /// <summary>
        /// Status display
        /// </summary>
        public string StatusContent
        {
            get
            {
                return mStatusString;
            }
            set
            {
                // This notifies only StatusContent itself. The dependent enable and colour
                // properties must be raised by the caller, as each handler does.
                mStatusString = value;
                this.OnPropertyChanged("StatusContent");
            }
        }
        #endregion
    }
}

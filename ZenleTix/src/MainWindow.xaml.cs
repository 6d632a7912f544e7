/*
 * Runs the user-interface side of a remote-support session. It talks to a native agent process by
 * trading null-terminated text messages over XDMessaging channels, whose names are built from the
 * command line. Each incoming datagram lands in listener_MessageReceived, which splits it on
 * spaces and branches on the numeric message type and feature. Those branches drive the technician
 * rows, chat, status icon, file-transfer list, feature buttons and the sharing or join dialogs.
 * Outgoing text is built by FormatMessage and sent through the broadcaster, mostly via
 * SendToAgent. Window_Loaded creates the listener, broadcaster and heartbeat timer, so nothing can
 * be sent before it has run; a named mutex and the heartbeat then decide how long the window stays
 * open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using XDMessaging;
using NewAgentUIWPF;
using System.IO;
using AgentControlLibrary;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace ZenleTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Features travel as numbers: FormatMessage writes (int)feature and the listener casts the
        /// parsed number back. The values run from App=0, Chat=1, ScreenShare=3, FileTransfer=4,
        /// Technician=6 and Status=7 up to AppSharing=13, so inserting or reordering members
        /// changes the protocol.
        /// </summary>
        private enum Feature
        {
            App,
            Chat,
            ChatEvent,
            ScreenShare,
            FileTransfer,
            Annotation,
            Technician,
            Status,
            ProxyConf,
            VideoCall,
            VoiceCall,
            SharingMonitor,
            SwapScreen,
            AppSharing
        };

        /// <summary>
        /// Message types also travel as numbers: UIInteraction=0, DataPass=1 and Command=2, in the
        /// second word of every message in both directions.
        /// </summary>
        private enum MessageType
        {
            UIInteraction,
            DataPass,
            Command
        };

        #region variables

        /// <summary>
        /// Created in Window_Loaded and registered only on ReceiveChannel; datagrams on any other
        /// channel are ignored by the handler.
        /// </summary>
        XDListener listener;
        /// <summary>
        /// Stays null until Window_Loaded creates it. The direct SendToChannel calls in the dialog
        /// handlers are not wrapped by SendToAgent's catch, so they depend on the window having
        /// loaded.
        /// </summary>
        XDBroadcast broadcaster;
        /// <summary>
        /// While true, Window_Closing notifies the agent and may cancel the close. Exits driven by
        /// AGENT_EXIT, FORCE_AGENT_EXIT, heartbeat loss, session end or a failed mutex wait clear
        /// it first so those closes go through.
        /// </summary>
        public bool bShowCloseConfirmation { get; private set; } = true;
        /// <summary>
        /// Chat text arrives in two messages: one carrying SENDER stores these two fields, and a
        /// later MESSAGE is credited to whichever sender was stored last.
        /// </summary>
        string SavedChatSenderName;
        string SavedChatSenderID;
        /// <summary>
        /// Starts disabled. Only ENABLE_FEATURE for SwapScreen clears it and DISABLE_FEATURE sets
        /// it again; each new technician row copies its inverse into IsSwapScreenMenuEnabled.
        /// </summary>
        bool bDisableSwapScreen = true;
        /// <summary>
        /// Cleared when the focus-lost dialog is shown and set again only by
        /// APPLICATION_FOUCS_REGAIN, so repeated focus-lost messages show at most one dialog in
        /// between.
        /// </summary>
        bool windowFocus = true;
        /// <summary>
        /// Set by READY and HB commands, cleared by heartbeatTimer_Tick whenever a beat is still
        /// unanswered. Window_Closing cancels a user close only while this is true.
        /// </summary>
        bool bNativeProcessAttached = false;
        /// <summary>
        /// Guards against re-entry: ShowDialog runs a nested message loop, so another focus-lost
        /// datagram can arrive while the dialog is still open.
        /// </summary>
        bool showDialog = false;
        /// <summary>
        /// Set on left button down over the floater, and cleared on button up.
        /// </summary>
        bool bFloaterDragged;
        /// <summary>
        /// Set by any mouse move during a drag. A button-up with this still false is treated as a
        /// click and toggles the dashboard.
        /// </summary>
        bool bFloaterMoved;
        string ProductName = "Evdeza Assist";

        /// <summary>
        /// These are base names only. The constructor appends the session key and then the process
        /// owner and app type, so the agent must build the same suffix. For example, arguments
        /// "K1", "ProcessOwner:u" and "apptype:X" give "Agent.Native.SendChannel.ToUIK1uX".
        /// </summary>
        protected string ReceiveChannel = "Agent.Native.SendChannel.ToUI"; //No I18N
        protected string SendChannel = "Agent.Native.ReceiveChannel.FromUI"; //No I18N

        // some tuning parameters
        public double FLOATER_ANIMATION_SPEED = 15;     // in pixels
        /// <summary>
        /// Timer period. heartbeatTimer_Tick divides 1000 by it to turn the seconds below into a
        /// count of ticks.
        /// </summary>
        public int HEARTBEAT_INTERVAL_MS = 500;         // in milliseconds
        /// <summary>
        /// Seconds without an HB reply before the window closes itself. At a 500 ms interval, 60 s
        /// means 60 × 2 = 120 missed ticks; the debug argument raises it to 300 s, which is 600
        /// ticks.
        /// </summary>
        public double SELF_DESTRUCT_WHEN_PARENT_INACTIVE_TIME = 60;    // in seconds

        /// <summary>
        /// The mouse position inside the window when a floater drag starts. floater_MouseMove
        /// subtracts it so the window keeps the same grab point under the cursor.
        /// </summary>
        Point offset;

        Logger log;

        /// <summary>
        /// A per-session named mutex, held for the life of the window. Window_Closed releases it
        /// only when bOneAppmutexIsAquired shows that this process owns it.
        /// </summary>
        Mutex _myAppMutex = null;
        /// <summary>
        /// Keeps a reference to the exit-dialog mutex so the named mutex stays open after
        /// CreateExitDlgMutex returns.
        /// </summary>
        Mutex _myExitDlgMutex = null;
        /// <summary>
        /// True once the constructor owns _myAppMutex, whether it created the mutex or got it by
        /// waiting. It guards ReleaseMutex, which throws when called by a thread that does not own
        /// the mutex.
        /// </summary>
        bool bOneAppmutexIsAquired = false;

        /// <summary>
        /// Holds args[1], or null when the process has no arguments. It feeds the mutex names, the
        /// tooltip of the status label and every sharing, annotator and exit dialog.
        /// </summary>
        string SessionKey = null;
        DispatcherTimer heartbeatTimer;
        /// <summary>
        /// Counts heartbeat ticks sent since the last HB reply. It is reset to zero by HB and by
        /// TIMER START.
        /// </summary>
        double missedHeartbeats = 0;

        //variables for annotation
        AnnotatorWindow annotatorObj = null;
        /// <summary>
        /// Set to true by a JOIN_DLG_APP_SHARING message or by ENABLE_FEATURE for AppSharing.
        /// Nothing in this window sets it back to false, and it is passed to JoinDlg and every
        /// AppSharingUI.
        /// </summary>
        bool ApplicationTab = false;
        /// <summary>
        /// The monitor rectangle text from the last non-empty MONITOR_INFO message.
        /// getCurrentlySharingScreenIndex parses it, and every AppSharingUI receives it.
        /// </summary>
        string currMonitorInfo = null;
        /// <summary>
        /// Handle of the application window last chosen for sharing. When the sharing dialog is
        /// cancelled, the annotation overlay is rebuilt on this handle; choosing a monitor instead
        /// resets it to zero.
        /// </summary>
        IntPtr preWindow = IntPtr.Zero;

        /// <summary>
        /// Parsed from a "usertoken:" argument. A non-numeric value makes int.Parse throw, and the
        /// constructor's catch then skips everything after that point, including the mutex.
        /// </summary>
        int user_token = 0;
        /// <summary>
        /// One failure dialog is reused for the whole session: it is hidden and shown again rather
        /// than recreated. Window_Closed sets isAppClose and then closes it.
        /// </summary>
        NotifyConnectionFailure connectionFailureObj = new NotifyConnectionFailure();

        /// <summary>
        /// Built in the constructor by CommonUtils.CallOnlyOnce around
        /// StartSessionDurationWatchdog. TechnicianConnected invokes it each time the technician
        /// list reaches exactly one row.
        /// </summary>
        private Action CallStartSessionDurationWatchdog;

        private static readonly object locker = new object();
        #endregion variables

        #region helper functions
        /// <summary>
        /// Builds the outgoing wire text as "AGENTUI type feature value" plus a trailing NUL. For
        /// example, (Command, App, "HB") gives "AGENTUI 2 0 HB\0". The receiving side trims NULs,
        /// and the value may hold spaces or newlines.
        /// </summary>
        private string FormatMessage(MessageType type, Feature feature, string value)
        {
            string msg;
            msg = string.Format("AGENTUI {0} {1} {2}\0", (int)type, (int)feature, value); //No I18N
            return msg;
        }

        /// <summary>
        /// Handles every datagram the listener receives. A handled message must look like
        /// "NATIVEAGENT type feature key …", with space-separated words. Any message that cannot be
        /// parsed (fewer than four words, a non-numeric type, a missing colon) throws inside the
        /// try block, and the outer catch logs it and drops it.
        /// </summary>
        private void listener_MessageReceived(object sender, XDMessageEventArgs e)
        {
            try
            {
                if (e.DataGram.Channel == ReceiveChannel)
                {
                    // The one request that needs no parsing: the agent asks for the INIT handshake
                    // again and gets SendInit's reply.
                    if (e.DataGram.Message == "SEND ME INIT") //No I18N
                    {
                        SendInit();
                    }
                    else
                    {
                        // Trims NUL characters from both ends, because senders terminate messages
                        // with "\0", just as FormatMessage does.
                        string msg = e.DataGram.Message.Trim((char)0);
                        string[] splitted = msg.Split(' ');
                        // Reading index 3 means a message needs at least four words; a shorter one
                        // throws before any branch runs.
                        string firstKey = splitted[3];
                        // Holds the text left by RemoveThese once it is given the prefix, type and
                        // feature words. Later branches search it for SENDER, SILENT and
                        // URS_AGENT, and cut chat text out of it.
                        string allMsgWithoutKeywords = msg.RemoveThese(new string[] { splitted[0], splitted[1], splitted[2] }); // NO I18N
                        // Messages with any other first word fall through silently, with no log
                        // entry.
                        if (splitted[0] == "NATIVEAGENT") //No I18N
                        {
                            // Casting a number to an enum does not check it. A value outside the
                            // defined members reaches the default branch and is only logged.
                            MessageType type = (MessageType)int.Parse(splitted[1]);
                            Feature feature = (Feature)int.Parse(splitted[2]);
                            switch (type)
                            {
                                case MessageType.DataPass:
                                    {
                                        switch (feature)
                                        {
                                            // These data messages are accepted and deliberately
                                            // ignored.
                                            case Feature.App:
                                            case Feature.ScreenShare:
                                            case Feature.FileTransfer:
                                            case Feature.Annotation:
                                                break;
                                            case Feature.Technician:
                                                HandleTechnicianMessage(splitted);
                                                break;
                                            case Feature.Status:
                                                // Severity is read from the last word, after its
                                                // first colon. For "… MSG:Connected SEVERITY:0" that
                                                // word is "SEVERITY:0", giving 0. The parse runs
                                                // before the MSG check, so a status message whose
                                                // last word has no colon is dropped whole.
                                                int nSeverity = int.Parse(splitted[splitted.Length - 1].Split(':')[1]);

                                                if (msg.Contains("MSG:"))
                                                {
                                                    // The text shown is whatever lies between "MSG:" and
                                                    // "SEVERITY", trimmed, so a status text may contain
                                                    // spaces.
                                                    HandleAppStatus(msg.GetBetween("MSG:", "SEVERITY").Trim(), nSeverity); //No I18N
                                                }
                                                break;
                                            case Feature.Chat:
                                                // For example, "NATIVEAGENT 1 1 ID:t7 SENDER:Ann"
                                                // stores t7 and Ann. A later "NATIVEAGENT 1 1
                                                // MESSAGE:hi: there" posts the payload after its
                                                // first colon, "hi: there", under that stored
                                                // sender.
                                                string[] keySplitted = splitted[3].Split(':');
                                                if (allMsgWithoutKeywords.Contains("SENDER"))
                                                {
                                                    string[] senderArr = splitted[4].Split(':');
                                                    SavedChatSenderID = keySplitted[1].Trim(new char[] { '\0', ' ' });
                                                    SavedChatSenderName = senderArr[1].Trim(new char[] { '\0', ' ' });
                                                }
                                                else if (keySplitted[0] == "MESSAGE")
                                                {
                                                    // Everything after the first colon is kept, so
                                                    // colons inside the chat text survive.
                                                    string Message = allMsgWithoutKeywords.Substring(allMsgWithoutKeywords.IndexOf(':') + 1);
                                                    AddChatMessage(SavedChatSenderID, SavedChatSenderName, Message.Trim(new char[] { '\0', ' ' })); // No I18N
                                                }
                                                break;
                                            case Feature.ChatEvent:
                                                // Takes the part after the colon in the fourth and
                                                // fifth words, with NULs trimmed. For example, "X:t7
                                                // Y:TYPING" passes ("t7", "TYPING").
                                                HandleChatEventMessage(splitted[3].Split(':')[1].Trim((char)0), splitted[4].Split(':')[1].Trim((char)0));
                                                break;
                                            case Feature.AppSharing:
                                                // The rectangle text follows the first newline. An
                                                // empty remainder keeps the previous currMonitorInfo
                                                // instead of clearing it.
                                                if (firstKey == "MONITOR_INFO") //No I18N
                                                {
                                                    if (msg.Substring(msg.IndexOf('\n') + 1) != "")
                                                        currMonitorInfo = msg.Substring(msg.IndexOf('\n') + 1);

                                                    // If a monitor is already being shared, only the
                                                    // stored rectangle is updated. Otherwise the control
                                                    // switches to monitor mode and selects the screen
                                                    // whose rectangle matches.
                                                    if (monitorSharing.isMonitorShairng())
                                                        break;
                                                    monitorSharing.switchMonitorSharing();
                                                    monitorSharing.changeMonitorIndex(getCurrentlySharingScreenIndex(currMonitorInfo));
                                                    log.Info("Monitor Switch Successfully");
                                                }
                                                else if (firstKey == "APPLICATION_INFO") //No I18N
                                                {
                                                    monitorSharing.switchApplicationSharing();
                                                    log.Info("Application Switch Successfully");
                                                }
                                                else if (firstKey == "APPLICATION_FOUCS_LOST")
                                                {
                                                    //prevent from dialog showing when window lost its focus to our window
                                                    IntPtr ourUiHandle = new WindowInteropHelper(this).Handle;
                                                    IntPtr ForeGroundWindow = NativeMethods.GetForegroundWindow();
                                                    IntPtr ourParentWindow = ForeGroundWindow;
                                                    // Walks GetParent until it returns zero.
                                                    // ourParentWindow ends as the last non-zero handle,
                                                    // the top-level ancestor of the foreground window.
                                                    while (ForeGroundWindow != IntPtr.Zero)
                                                    {
                                                        ourParentWindow = ForeGroundWindow;
                                                        ForeGroundWindow = NativeMethods.GetParent(ForeGroundWindow);
                                                    }

                                                    // A dialog is shown only when all of these hold:
                                                    // focus is still considered held, an application
                                                    // window is being shared, the foreground belongs to
                                                    // another top-level window, and no dialog is already
                                                    // open.
                                                    if (true == windowFocus && monitorSharing.GetApplicationWindow() != IntPtr.Zero && ourParentWindow != ourUiHandle && !showDialog)
                                                    {
                                                        windowFocus = false;
                                                        showDialog = true;

                                                        FocusChangeNofityDlg notifyDlg = new FocusChangeNofityDlg(monitorSharing.GetApplicationWindow());
                                                        notifyDlg.ShowDialog();
                                                        showDialog = false;
                                                    }
                                                }
                                                else if (firstKey == "APPLICATION_FOUCS_REGAIN")
                                                {
                                                    windowFocus = true;
                                                }
                                                break;
                                        }
                                    }
                                    break;

                                case MessageType.UIInteraction:
                                    {
                                        switch (feature)
                                        {

                                            case Feature.App:
                                                // Ends the session on the agent's request.
                                                // Confirmation is turned off first, so the Close in
                                                // the finally block cannot be cancelled by
                                                // Window_Closing.
                                                if (firstKey == "AGENT_EXIT")
                                                {
                                                    try
                                                    {
                                                        bShowCloseConfirmation = false;

                                                        log.Info("Received exit msg");

                                                        // When no technician has disconnected yet, the name
                                                        // from the first row is used for the exit dialog;
                                                        // with no rows it stays null.
                                                        if (DisconnectedTechnicianName == null)
                                                            foreach (TechnicianRow techie in Technicians.Children)
                                                            {
                                                                DisconnectedTechnicianName = techie.TechnicianName;
                                                                break;
                                                            }


                                                        // "SILENT" anywhere in the payload skips both the
                                                        // status text and the dialog. "URS_AGENT" skips only
                                                        // the dialog.
                                                        if (allMsgWithoutKeywords.IndexOf("SILENT") == -1)
                                                        {
                                                            HandleAppStatus("This session has ended", -1);// No I18N

                                                            if (allMsgWithoutKeywords.IndexOf("URS_AGENT") == -1)
                                                            {
                                                                // The named mutex lets only the first process for
                                                                // this session key show the exit dialog; the others
                                                                // just log.
                                                                if (CreateExitDlgMutex(SessionKey))
                                                                {
                                                                    // A session where no technician ever connected has
                                                                    // no stopwatch, so it reports a zero duration.
                                                                    NotifyExit exitDlg = new NotifyExit(0, DisconnectedTechnicianName, sw_SessionDuration == null ? new TimeSpan() : sw_SessionDuration.Elapsed, SessionKey);
                                                                    exitDlg.ShowDialog();
                                                                }
                                                                else
                                                                {
                                                                    log.Info("Another Exit dlg owns the mutex");
                                                                }
                                                            }
                                                        }
                                                    }
                                                    catch (Exception exAgentExit)
                                                    {
                                                        log.Error("Exception occured in AGENT_EXIT: ", exAgentExit); //No I18N
                                                    }
                                                    finally
                                                    {
                                                        // Closing in finally means the window goes away even
                                                        // when building or showing the dialog threw.
                                                        this.Close();
                                                    }
                                                }
                                                else if (firstKey == "FORCE_AGENT_EXIT")
                                                {
                                                    try
                                                    {
                                                        string reason = msg.Substring(msg.IndexOf('\n') + 1);
                                                        bShowCloseConfirmation = false;

                                                        log.Info("Received exit msg. reason : " + reason);

                                                        if (DisconnectedTechnicianName == null)
                                                            foreach (TechnicianRow techie in Technicians.Children)
                                                            {
                                                                DisconnectedTechnicianName = techie.TechnicianName;
                                                                break;
                                                            }

                                                        HandleAppStatus("This session has ended", -1); // No I18N

                                                        NotifyExit exitDlg = new NotifyExit(0, DisconnectedTechnicianName, sw_SessionDuration == null ? new TimeSpan() : sw_SessionDuration.Elapsed, SessionKey, reason);
                                                        exitDlg.ShowDialog();
                                                    }
                                                    catch (Exception exAgentExit)
                                                    {
                                                        log.Error("Exception occured in INBOUND_SESSION_INACTIVE_VIEWER: ", exAgentExit); //No I18N
                                                    }
                                                    finally
                                                    {
                                                        this.Close();
                                                    }
                                                }
                                                else if (firstKey == "STAND_ALONE_FILE_TRANSFER")
                                                {
                                                    // Updates or adds a row in the file-transfer list
                                                    // from the message's lines.
                                                    AddStandAloneFileTransferListView(msg);
                                                }
                                                else if (firstKey == "JOIN_DLG" || firstKey == "JOIN_DEMO_MODE_DLG" || firstKey == "JOIN_DLG_APP_SHARING")//No I18N
                                                {
                                                    // These three join prompts share one handler. The
                                                    // key tells it whether to open application sharing
                                                    // or demo mode afterwards.
                                                    ShowJoinConfirmation(msg, firstKey);
                                                }
                                                else if (firstKey == "APPLICATION_SHARING_DLG")
                                                {
                                                    if (annotatorObj != null)
                                                    {
                                                        annotatorObj.EraseOverlay();
                                                        annotatorObj.StopWindowEvents();
                                                    }

                                                    string[] s_msg = msg.Split('\n');
                                                    // The second line of the message is a window handle
                                                    // in decimal, parsed as a 32-bit integer.
                                                    preWindow = new IntPtr(Convert.ToInt32(s_msg[1]));
                                                    IntPtr ourWinHandle = new WindowInteropHelper(this).Handle;
                                                    AppSharingUI appSharing = new AppSharingUI(log, ourWinHandle, ApplicationTab, currMonitorInfo, SessionKey, preWindow);
                                                    // Chosen details are forwarded only when the dialog
                                                    // returns true and the details are non-empty.
                                                    // JOIN_DIALOG_ACCEPT is sent afterwards in every
                                                    // case, including when the dialog is cancelled.
                                                    if (appSharing.ShowDialog() == true)
                                                    {
                                                        if (appSharing.GetWindowDetails() != "")
                                                        {
                                                            string[] details_arr = appSharing.GetWindowDetails().Split('\n');
                                                            // A first line of SHARE_APPLICATION plus at least
                                                            // one more line means an application window was
                                                            // picked rather than a monitor.
                                                            if (details_arr.Length > 1 && details_arr[0] == "SHARE_APPLICATION")
                                                            {
                                                                IntPtr sharingWindow = appSharing.SharingWindowHandle();
                                                                monitorSharing.SetApplicationWindow(sharingWindow);

                                                                // The overlay is only attached to a valid
                                                                // transparent window. The first time, the annotator
                                                                // is built with the magnifier size. Later times
                                                                // reuse it: the transparent window is recreated,
                                                                // then after a 50 ms pause on the UI thread window
                                                                // events are subscribed again.
                                                                if (sharingWindow != IntPtr.Zero && appSharing.IsValidTransparentWindow())
                                                                {
                                                                    if (annotatorObj == null)
                                                                    {
                                                                        annotatorObj = new AnnotatorWindow(log, ourWinHandle);
                                                                        annotatorObj.CreateAnotatorWindow(sharingWindow, SessionKey, appSharing.GetCurSharingWindowMagnifierWidth(), appSharing.GetCurSharingWindowMagnifierHeight());
                                                                    }
                                                                    else
                                                                    {
                                                                        annotatorObj.ReCreateTransparentWindow(sharingWindow, true);
                                                                        System.Threading.Thread.Sleep(50);
                                                                        annotatorObj.SubscribeToWindowEvents();
                                                                    }

                                                                    preWindow = sharingWindow;
                                                                }
                                                            }

                                                            broadcaster.SendToChannel(SendChannel, FormatMessage(MessageType.UIInteraction, Feature.AppSharing, appSharing.GetWindowDetails()));
                                                        }
                                                    }

                                                    broadcaster.SendToChannel(SendChannel, FormatMessage(MessageType.UIInteraction, Feature.App, "JOIN_DIALOG_ACCEPT"));
                                                }
                                                break;
                                        }
                                    }
                                    break;

                                case MessageType.Command:
                                    {
                                        switch (feature)
                                        {
                                            case Feature.App:
                                                // The agent has started. Answering with INIT gives
                                                // it this window's handle, and the agent is marked
                                                // attached.
                                                if (firstKey == "READY") //No I18N
                                                {
                                                    log.Info("Native process has sent ready status");
                                                    SendInit();
                                                    bNativeProcessAttached = true;
                                                }
                                                else if (firstKey == "HB") //No I18N
                                                {
                                                    missedHeartbeats = 0;
                                                    bNativeProcessAttached = true;
                                                }
                                                else if (firstKey == "TIMER")
                                                {
                                                    if (splitted[4] == "START")
                                                    {
                                                        missedHeartbeats = 0;
                                                        heartbeatTimer.Start();
                                                    }
                                                }
                                                else if (firstKey == "SET_LOCALIZED_TEXTS")
                                                {
                                                    SetLocalizedTextsForControls(splitted[4]);
                                                }
                                                else if (firstKey == "ENABLE_FEATURE")
                                                {
                                                    Feature supportedFeature = (Feature)int.Parse(splitted[4]);
                                                    HandleEnableFeature(supportedFeature);
                                                }
                                                else if (firstKey == "ENABLE_FEATURE_LIST")
                                                {
                                                    if (isFileTransferWindow)
                                                    {
                                                        HandleEnableFeature(Feature.FileTransfer);
                                                    }
                                                    else
                                                    {
                                                        string[] featureList = splitted[4].Split(',');
                                                        foreach (string supportedFeatureStr in featureList)
                                                        {
                                                            if (supportedFeatureStr != "")
                                                            {
                                                                Feature supportedFeature = (Feature)int.Parse(supportedFeatureStr);
                                                                HandleEnableFeature(supportedFeature);
                                                            }
                                                        }
                                                    }
                                                }
                                                else if (firstKey == "DISABLE_FEATURE")
                                                {
                                                    Feature supportedFeature = (Feature)int.Parse(splitted[4]);
                                                    switch (supportedFeature)
                                                    {
                                                        case Feature.Chat:
                                                            chat.IsEnabled = false;
                                                            break;
                                                        case Feature.FileTransfer:
                                                            fileButton.IsEnabled = false;
                                                            break;
                                                        case Feature.Annotation:
                                                            annotationButton.IsEnabled = false;
                                                            break;
                                                        case Feature.VideoCall:
                                                            videoButton.Visibility = Visibility.Collapsed;
                                                            break;
                                                        case Feature.VoiceCall:
                                                            voiceButton.Visibility = Visibility.Collapsed;
                                                            break;
                                                        case Feature.SwapScreen:
                                                            bDisableSwapScreen = true;
                                                            break;
                                                    }
                                                }
                                                else if (firstKey == "REMOVE_FEATURE")
                                                {
                                                    Feature supportedFeature = (Feature)int.Parse(splitted[4]);
                                                    switch (supportedFeature)
                                                    {
                                                        case Feature.Chat:
                                                            chat.Visibility = Visibility.Collapsed;
                                                            break;
                                                        case Feature.ScreenShare:
                                                            sharing.Visibility = Visibility.Collapsed;
                                                            break;
                                                        case Feature.FileTransfer:
                                                            fileButton.Visibility = Visibility.Collapsed;
                                                            break;
                                                        case Feature.Annotation:
                                                            annotationButton.Visibility = Visibility.Collapsed;
                                                            break;
                                                        case Feature.VideoCall:
                                                            videoButton.Visibility = Visibility.Collapsed;
                                                            break;
                                                        case Feature.VoiceCall:
                                                            voiceButton.Visibility = Visibility.Collapsed;
                                                            break;
                                                    }
                                                }
                                                else if (firstKey == "CONNECTION_STATUS")
                                                {
                                                    if (msg.Contains("SUCCESSFUL"))
                                                    {
                                                        CloseConnectionFailureDialog();
                                                    }
                                                    else if (msg.Contains("ERROR_MSG:"))
                                                    {
                                                        string error = msg.Substring(msg.IndexOf(":") + 1);
                                                        ShowConnectionFailure(error.Substring(0, error.IndexOf("-")), error.Substring(error.IndexOf("-") + 1));
                                                    }
                                                }
                                                else
                                                {
                                                    log.Info("unknown parameter received " + firstKey); //No I18N
                                                }
                                                break;
                                            // Only App is handled for commands; any other feature
                                            // is logged.
                                            default:
                                                log.Info("unknown parameter received " + feature.ToString()); //No I18N
                                                break;
                                        }
                                    }
                                    break;

                                default:
                                    log.Info("unknown parameter received " + type.ToString()); //No I18N
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception occured in listener_messagereceived: ", ex); //No I18N
            }


        }

        /// <summary>
        /// Shows the join prompt. Accepting sends JOIN_DIALOG_ACCEPT, possibly after a sharing
        /// chooser; declining sends JOIN_DIALOG_DECLINE. Any exception, even one raised while
        /// sending ACCEPT, is answered with SHOW_OLD_JOIN_DIALOG.
        /// </summary>
        private void ShowJoinConfirmation(string fullMsg, string firstKey)
        {
            try
            {
                // An application-sharing join turns on the application tab before the dialog is
                // built, and it stays on for the rest of the session.
                if (firstKey == "JOIN_DLG_APP_SHARING")
                {
                    ApplicationTab = true;
                }
                // JoinDlg gets the message split on newlines; element 0 is the "NATIVEAGENT … key"
                // header line.
                string[] details = fullMsg.Split('\n');

                NewAgentUIWPF.JoinDlg joinObj = new NewAgentUIWPF.JoinDlg(details, firstKey, ApplicationTab);
                if (joinObj.ShowDialog() == true)
                {
                    // The sharing chooser follows the join only when the user picked application
                    // sharing or the prompt is in demo mode. It starts with no previous window
                    // (IntPtr.Zero).
                    if (joinObj.CheckForApplicationSharing() || firstKey == "JOIN_DEMO_MODE_DLG")
                    {
                        IntPtr ourUiHandle = new WindowInteropHelper(this).Handle;

                        AppSharingUI appSharing;
                        appSharing = new AppSharingUI(log, ourUiHandle, ApplicationTab, currMonitorInfo, SessionKey, IntPtr.Zero);
                        if (appSharing.ShowDialog() == true)
                        {
                            if (appSharing.GetWindowDetails() != "")
                            {
                                string[] details_arr = appSharing.GetWindowDetails().Split('\n');
                                if (details_arr.Length > 1 && details_arr[0] == "SHARE_APPLICATION")
                                {
                                    IntPtr sharingWindow = appSharing.SharingWindowHandle();
                                    monitorSharing.SetApplicationWindow(sharingWindow);

                                    if (sharingWindow != IntPtr.Zero && appSharing.IsValidTransparentWindow())
                                    {
                                        if (annotatorObj == null)
                                        {
                                            annotatorObj = new AnnotatorWindow(log, ourUiHandle);
                                            annotatorObj.CreateAnotatorWindow(sharingWindow, SessionKey, appSharing.GetCurSharingWindowMagnifierWidth(), appSharing.GetCurSharingWindowMagnifierHeight());
                                        }
                                        else
                                        {
                                            annotatorObj.ReCreateTransparentWindow(sharingWindow, true);
                                            System.Threading.Thread.Sleep(50);
                                            annotatorObj.SubscribeToWindowEvents();
                                        }

                                        preWindow = sharingWindow;
                                    }
                                }

                                broadcaster.SendToChannel(SendChannel, FormatMessage(MessageType.UIInteraction, Feature.AppSharing, appSharing.GetWindowDetails()));
                            }
                        }
                    }
                    broadcaster.SendToChannel(SendChannel, FormatMessage(MessageType.UIInteraction, Feature.App, "JOIN_DIALOG_ACCEPT"));
                }
                else
                {
                    broadcaster.SendToChannel(SendChannel, FormatMessage(MessageType.UIInteraction, Feature.App, "JOIN_DIALOG_DECLINE"));
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception occured in showing join dlg", ex); //No I18N
                broadcaster.SendToChannel(SendChannel, FormatMessage(MessageType.UIInteraction, Feature.App, "SHOW_OLD_JOIN_DIALOG"));
            }
        }

        /// <summary>
        /// Returns true only when this call created the named mutex, as in "AgentExitDlg" + "K1". A
        /// mutex that already exists, whether from another process or an earlier call, gives false.
        /// A null key makes the name just "AgentExitDlg".
        /// </summary>
        private bool CreateExitDlgMutex(string sessionKey)
        {
            string myAppMutexKey = "AgentExitDlg" + sessionKey; //No I18N
            try
            {
                bool initiallyOwned = true;
                bool createdFlag;
                _myExitDlgMutex = new Mutex(initiallyOwned, myAppMutexKey, out createdFlag);
                if (createdFlag)
                    return true;
            }
            catch (Exception ex)
            {
                log.Error("Exception in CreateExitDlgMutex: ", ex);
            }
            return false;
        }

        /// <summary>
        /// Input is a percent-escaped, tab-separated list of KEY:VALUE pairs, for example
        /// "PARTICIPANTS:People\tCHAT_TOOLTIP:Chat" once unescaped. An entry without exactly one
        /// colon is skipped, so a value that contains a colon is dropped. An empty value keeps the
        /// current text.
        /// </summary>
        private void SetLocalizedTextsForControls(String LocalizedTextUnsplitted)
        {
            try
            {
                foreach (string text in Uri.UnescapeDataString(LocalizedTextUnsplitted).Split('\t'))
                {
                    string[] msg = text.Split(':');
                    if (msg.Length == 2)
                    {
                        string key = msg[0];
                        string val = msg[1];
                        if (val == "")
                            continue;

                        // Each key gets its own try block, so a control that throws stops only its
                        // own key and the rest still apply.
                        try
                        {
                            switch (key)
                            {
                                // These keys are recognised and deliberately left unused, so they
                                // are not logged as unhandled.
                                case "CHAT_TEXT_ENTERED": // No I18N
                                    break;

                                case "ANNOTATOR_TOOL_ERASE_ALL": //No I18N
                                    break;

                                case "PARTICIPANTS": // No I18N
                                    // Keys stored in the window's Resources reach controls in this
                                    // window that bind to them as dynamic resources. The
                                    // Application.Current.Resources keys below are read
                                    // application-wide.
                                    Resources["Participants"] = val;
                                    break;

                                case "CHAT_TOOLTIP": // No I18N
                                    Resources["ChatText"] = val;
                                    break;

                                case "ANNOTATION": // No I18N
                                    Resources["AnnotationText"] = val;
                                    break;

                                case "FILEBUTTON_TOOLTIP": // No I18N
                                    Resources["FileTransferText"] = val;
                                    break;

                                case "NO_CHAT_TEXT": // No I18N
                                    Resources["EmptyChatTag"] = val;
                                    break;

                                case "MULTIPLE_TECHS_MSG_FILETRANSFER": //No I18N
                                    MultiViewerFTText.Text = val;
                                    break;

                                case "NO_PARTICIPANTS_TEXT": // No I18N
                                    NoTechLabel.Content = val;
                                    break;

                                case "CONNECTION_SETTINGS": // No I18N
                                    Resources["ConnectionSettings"] = val;
                                    break;

                                case "VIDEO_TEXT": // No I18N
                                    videoExpander.Header = val;
                                    break;

                                case "VOICE_TEXT": // No I18N
                                    voiceExpander.Header = val;
                                    break;

                                case "VIDEOCALL_TOOLTIP": // No I18N
                                    videoButton.ToolTip = val;
                                    break;

                                case "VOICECALL_TOOLTIP": // No I18N
                                    voiceButton.ToolTip = val;
                                    break;

                                case "PAUSE_SCREENSHARING_TOOLTIP": // No I18N
                                    pauseSharing.PauseToolTip = val;
                                    break;

                                case "RESUME_SCREENSHARING_TOOLTIP": // No I18N
                                    pauseSharing.ResumeToolTip = val;
                                    break;

                                case "SHARING_PAUSED": // No I18N
                                    pauseSharing.PauseLabelContent = val;
                                    break;

                                case "PARTICIPANTS_DETAILS_TOOLTIP": // No I18N
                                    Resources["ParticipantDetails"] = val;
                                    break;

                                case "CHOOSE_MONITOR": // No I18N
                                    monitorSharing.MonitorToolTip = val;
                                    break;

                                case "DOWNLOAD_CHAT": // No I18N
                                    ChatDownloadBtn.ToolTip = val;
                                    break;

                                case "WEBSITE_HOME": // No I18N
                                    Resources["Gotowebsite"] = val;
                                    break;

                                case "CONTROLLING_TECH_TOOLTIP": // No I18N
                                    // TechnicianConnected reads this application-wide value when
                                    // it builds each new row. Rows created before this message
                                    // keep the tooltip they were given.
                                    Application.Current.Resources["ControlPointerTooltip"] = val;
                                    break;

                                case "SENDFILES": // No I18N
                                    UploadFilesText.Text = val;
                                    break;

                                case "DROPFILES": // No I18N
                                    DropFilesText.Text = val;
                                    break;

                                case "ANNOTATOR_TOOL_CURSOR": // No I18N
                                    RevertToArrow.ToolTip = val;
                                    break;

                                case "ANNOTATOR_CLEAR_SCREEN": // No I18N
                                    DeleteDrawing.ToolTip = val;
                                    break;

                                case "ANNOTATOR_TOOL_ERASER": // No I18N
                                    Eraser.ToolTip = val;
                                    break;

                                case "ANNOTATOR_TOOL_RECTANGLE": // No I18N
                                    RectangleDraw.ToolTip = val;
                                    break;

                                case "ANNOTATOR_TOOL_PEN": // No I18N
                                    PenDraw.ToolTip = val;
                                    break;

                                case "ANNOTATOR_TOOL_TEXT": // No I18N
                                    TypeTextDraw.ToolTip = val;
                                    break;

                                case "WAITING_FOR_CONNECTION_MSG": // No I18N
                                    Resources["WaitingForConnection"] = val;
                                    break;

                                case "ENDSESSION_TECHINFO_TEXT": // No I18N
                                    Application.Current.Resources["EndsessionTechInfoText"] = val;
                                    break;

                                case "SET_PROXY_TEXT": // No I18N
                                    Application.Current.Resources["SetProxyText"] = val;
                                    break;

                                case "LEARN_DOC_CONNECTION_FAILURE_TEXT": // No I18N
                                    Application.Current.Resources["LearnDocForConnectionFailureText"] = val;
                                    break;

                                case "CONNECTION_FAILURE_TOPIC": // No I18N
                                    Application.Current.Resources["ConnectionFailureTopic"] = val;
                                    break;


                                default:
                                    log.Debug("Unhandled: " + key);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error("Exception in inner SetLocalizedTextsforControls. For key : " + key, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception in SetLocalizedTextsforControls. ", ex);
            }


        }

        /// <summary>
        /// Enabling both shows and enables a button, so it undoes either DISABLE_FEATURE or
        /// REMOVE_FEATURE. Video and voice are accepted with no action, and any other feature is
        /// logged as an error.
        /// </summary>
        private void HandleEnableFeature(Feature supportedFeature)
        {
            switch (supportedFeature)
            {
                case Feature.Chat:
                    chat.Visibility = Visibility.Visible;
                    chat.IsEnabled = true;
                    break;
                case Feature.ScreenShare:
                    sharing.Visibility = Visibility.Visible;
                    sharing.IsEnabled = true;
                    break;
                case Feature.FileTransfer:
                    fileButton.Visibility = Visibility.Visible;
                    fileButton.IsEnabled = true;
                    break;
                case Feature.Annotation:
                    annotationButton.Visibility = Visibility.Visible;
                    annotationButton.IsEnabled = true;
                    break;
                case Feature.AppSharing:
                    ApplicationTab = true;
                    break;
                // Existing rows get their menus enabled now; rows added later read the cleared
                // flag in TechnicianConnected.
                case Feature.SwapScreen:
                    bDisableSwapScreen = false;
                    EnableSwapScreenMenus();
                    break;
                case Feature.VideoCall:
                    break;
                case Feature.VoiceCall:
                    break;
                default:
                    log.Error("unhandled feature received for enabling : " + supportedFeature.ToString(), null);
                    break;
            }
        }

        private void EnableSwapScreenMenus()
        {
            log.Info("Enaling all swap screen menus");
            foreach (TechnicianRow techie in Technicians.Children)
            {
                techie.IsSwapScreenMenuEnabled = true;
            }
        }

        /// <summary>
        /// Sends this window's handle and the floater width, for example "AGENTUI 1 0 INIT UI
        /// Window created! Handle:1234 FloaterWidth:48\0". It is called from Window_Loaded, on
        /// "SEND ME INIT" and on READY. Nothing is sent while the window has no handle yet.
        /// </summary>
        private void SendInit()
        {

            IntPtr ourUiHandle = new WindowInteropHelper(this).Handle;
            log.Info("Sending init with UI handle");
            if (ourUiHandle.ToInt32() > 0)
            {
                SendToAgent(FormatMessage(MessageType.DataPass, Feature.App, string.Format("INIT UI Window created! Handle:{0} FloaterWidth:{1}", ourUiHandle, FloaterGrid.ActualWidth)));     // No I18N
            }
        }

        /// <summary>
        /// The name of the last technician whose row matched a DISCONNECTED message. The exit
        /// handlers fall back to the first row's name when it is still null.
        /// </summary>
        public string DisconnectedTechnicianName { get; private set; } = null;
        /// <summary>
        /// Word 3 is the event (CONNECTED, DISCONNECTED or CTRL), and the words after it are
        /// KEY:VALUE pairs. For example, "NATIVEAGENT 1 6 CONNECTED ID:t7 NAME:Ann%20Lee CTRL:1"
        /// adds row t7 named "Ann Lee" holding control. CTRL and STATUS both write the control
        /// flag, so the later word wins.
        /// </summary>
        private void HandleTechnicianMessage(string[] splitted)
        {
            try
            {
                string ConnectionStatus = splitted[3];
                string ID = "", Name = "";
                string Email = "", ControlPointerStatus = "", Status = "";

                try
                {
                    // A parse failure keeps whatever fields were read so far, and the event is
                    // still acted on with them.
                    for (int i = 4; i < splitted.Length; i++)
                    {
                        string[] keyVal = splitted[i].Split(':');
                        if (keyVal.Length == 2)
                            switch (keyVal[0])
                            {
                                case "ID":
                                    ID = keyVal[1];
                                    break;
                                case "NAME":
                                    Name = keyVal[1];
                                    break;
                                case "EMAIL":
                                    Email = keyVal[1];
                                    break;
                                case "CTRL":
                                    ControlPointerStatus = keyVal[1];
                                    break;
                                case "STATUSMSG":
                                    Status = keyVal[1];
                                    break;
                                case "STATUS":
                                    ControlPointerStatus = keyVal[1];
                                    break;
                                default:
                                    log.Debug("Unhandled val found : " + keyVal[0] + "; doing nothing");
                                    break;
                            }
                        else
                        {
                            log.Error("Expected length for msg is not available : " + keyVal[0], null);
                        }
                    }

                }
                catch (Exception exc)
                {
                    log.Error("Exception in  var populating part of HandleTechnicianMessage: ", exc);
                }

                // Control counts as held only when the value is exactly "1".
                if (ConnectionStatus == "CONNECTED")
                {
                    log.Info("Viewer connected " + ID + " control :" + ControlPointerStatus);

                    TechnicianConnected(ID, Name, (ControlPointerStatus == "1" ? true : false)); // no i18n

                }
                else if (ConnectionStatus == "DISCONNECTED")
                {
                    // ID "ALL" removes every row in one call and bypasses TechnicianDisconnected.
                    if (ID == "ALL")
                    {
                        int childCnt = Technicians.Children.Count;
                        if (childCnt > 0)
                        {
                            Technicians.Children.RemoveRange(0, childCnt);
                        }
                    }
                    else
                    {
                        log.Info("Viewer disconnected");
                        // The loop does not stop at the first match; with duplicate IDs the last
                        // matching row's name is kept.
                        foreach (TechnicianRow techie in Technicians.Children)
                        {
                            if (techie.TechnicianID == ID)
                            {
                                DisconnectedTechnicianName = techie.TechnicianName;
                            }

                        }
                        TechnicianDisconnected(ID);
                    }
                }
                else if (ConnectionStatus == "CTRL") // no i18n
                {
                    log.Info("Ctrl change msg" + ControlPointerStatus);

                    UpdateTechnicianControlStatus(ID, ControlPointerStatus == "1" ? true : false);
                }
                else
                {
                    log.Error("Invalid key in tech message : " + ConnectionStatus, null); // No I18N
                }
            }

            catch (Exception exc)
            {
                log.Error("Exception in HandleTechnicianMessage: ", exc);
            }
        }

        /// <summary>
        /// Typing and entered-message notices are shown only for senders that have a technician
        /// row; other senders and other event texts are ignored.
        /// </summary>
        private void HandleChatEventMessage(string SenderID, string Message)
        {
            try
            {
                TechnicianRow targeTech;
                if (IsTechnicianAvailable(SenderID, out targeTech))
                {
                    if ("TYPING" == Message)
                    {
                        ChatList.AddTypingMessage(targeTech.TechnicianID, targeTech.TechnicianName);
                    }
                    else if ("TYPING_STOPPED" == Message)
                    {
                        ChatList.DeleteTypingMessage(targeTech.TechnicianID);
                    }
                    else if ("CHAT_MSG_ENTERED" == Message)
                    {
                        ChatList.AddChatEnteredMessage(targeTech.TechnicianID);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("exeption in handlechatevent : ", ex);
            }
        }

        /// <summary>
        /// A topic containing "SSL" sets the dialog's SSL mode to 1; every other topic uses 0.
        /// ShowDialog throws on a window that is already visible, so the reused dialog is hidden
        /// first and then filled and shown modally.
        /// </summary>
        void ShowConnectionFailure(string topic, string error_msg)
        {
            try
            {
                int sslTopic = 0;
                if (topic.Contains("SSL"))
                {
                    sslTopic = 1;
                }
                if (connectionFailureObj != null)
                {
                    log.Info(error_msg);
                    connectionFailureObj.Hide();
                    connectionFailureObj.NotifyConnectionFailureAssign(sslTopic, topic, error_msg);
                    connectionFailureObj.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception occured in showing connection failure dlg", ex); //No I18N
            }
        }

        /// <summary>
        /// Hides rather than closes, so the same instance can be shown again by the next error.
        /// </summary>
        private void CloseConnectionFailureDialog()
        {
            if (connectionFailureObj != null)
            {
                connectionFailureObj.Hide();
            }
        }

        #endregion helper functions

        #region Form loading functions
        /// <summary>
        /// Sets up logging, reads the arguments, builds the channel names and then takes the
        /// per-session mutex. Any exception skips the rest of the constructor but still leaves the
        /// window created.
        /// </summary>
        public MainWindow()
        {
            FileInfo logFile = new FileInfo("log/UIApp.log");
            // The log is emptied once it grows past 2 × 1024 × 1024 = 2,097,152 bytes, which keeps
            // it from growing without limit across runs.
            if (logFile.Exists && logFile.Length > 2 * 1024 * 1024)
            {
                logFile.Open(FileMode.Truncate).Dispose();
            }
            Logger.LogToConsole = false;
            Logger.Start(logFile);
            log = new Logger(typeof(MainWindow));
            try
            {
                log.WriteLine("\nLogging started");
                InitializeComponent();
                log.WriteLine("Initialised components");

                // args[0] is the executable path and args[1] is the session key. Every argument,
                // including the key, is then tested by prefix, and a value is the text after its
                // first colon, so any later colon cuts the value short.
                string[] args = Environment.GetCommandLineArgs();
                string commandLine = String.Join(" ", args);
                string appType = "";
                string userToken = "";
                string processOwner = "";
                if (args.Length > 1)
                {
                    ReceiveChannel += args[1];
                    SendChannel += args[1];
                    SessionKey = args[1];
                    foreach (string arg in args)
                    {
                        if (arg == "debug")
                        {
                            // 300 s at the 500 ms interval allows 600 missed ticks before
                            // self-close.
                            SELF_DESTRUCT_WHEN_PARENT_INACTIVE_TIME = 300; //If the native process if in debug, keeping this to five mins to identify any hidden bugs.
                        }
                        else if (arg.StartsWith("ProcessOwner"))
                        {
                            processOwner = Uri.UnescapeDataString(arg.Split(':')[1]);
                        }
                        else if (arg.StartsWith("ProductName"))
                        {
                            // The ProductName value is read from the first argument starting with
                            // "ProductName:", found by the FindStartingWith extension, and shown
                            // as the window title.
                            int index = args.FindStartingWith("ProductName:");
                            ProductName = Uri.UnescapeDataString(args[index].Split(':')[1]);
                            WindowTitleTB.Text = ProductName;
                            if (!ProductName.Contains("Assist"))
                            {
                                WindowTitleIcon.Visibility = Visibility.Collapsed;
                            }
                        }
                        else if (arg.StartsWith("apptype"))
                        {
                            appType = arg.Split(':')[1];
                            // An app type containing FILETRANSFER_WINDOW switches the window to
                            // file-transfer-only mode; ENABLE_FEATURE_LIST then enables only file
                            // transfer.
                            if (appType.Contains("FILETRANSFER_WINDOW"))
                            {
                                this.Opacity = 100;
                                this.isFileTransferWindow = true;
                            }
                        }
                        else if (arg.StartsWith("usertoken"))
                        {
                            userToken = arg.Split(':')[1];
                            user_token = int.Parse(userToken);
                        }
                    }
                    // The same owner and app-type suffix goes on both channels and on the mutex
                    // name, so separate UIs for one session can coexist.
                    ReceiveChannel += processOwner + appType;
                    SendChannel += processOwner + appType;
                }


                log.WriteLine("------------------- " + SessionKey + " -------------------");
                log.WriteLine("Command line : " + commandLine);
                log.WriteLine("Send channel : " + SendChannel + ", Receive channel : " + ReceiveChannel);

                // These process counts are only logged.
                Process[] id_agent = Process.GetProcessesByName("agent");
                Process[] id_zmagent = Process.GetProcessesByName("zmagent");
                Process[] id_agent_ui = Process.GetProcessesByName("agent_ui");
                log.WriteLine("Agent processes: " + id_agent.Count() + "," + id_zmagent.Count() + ", UI processes: " + id_agent_ui.Count());
                #region app_mutex
                // Up to five waits of 5000 ms, 25 seconds in all, for another holder to release
                // the mutex. If it is never acquired, the window closes with no confirmation.
                int intRetryCount = 5;
                string myAppMutexKey = "NewAgentUI"; //No I18N
                if (args.Length > 1)
                {
                    myAppMutexKey = myAppMutexKey + args[1];
                    myAppMutexKey = myAppMutexKey + processOwner + appType;
                    log.Info("Creating app mutex " + myAppMutexKey);
                    bool initiallyOwned = true;
                    bool createdFlag;
                    _myAppMutex = new Mutex(initiallyOwned, myAppMutexKey, out createdFlag);
                    // Ownership is immediate only when this call created the mutex; an existing
                    // mutex gives no ownership until a wait succeeds.
                    if (!(initiallyOwned & createdFlag))
                    {
                        log.Info("Waiting for the mutex.");
                        while (intRetryCount-- > 0)
                        {
                            bool ownFlag;
                            try
                            {
                                ownFlag = _myAppMutex.WaitOne(5000);
                            }
                            catch (AbandonedMutexException)
                            {
                                // An earlier UI died holding it; the wait still made it ours.
                                ownFlag = true;
                            }
                            if (!ownFlag)
                            {
                                log.Info("Another process owns the oneAppMutex");
                            }
                            else
                            {
                                bOneAppmutexIsAquired = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        bOneAppmutexIsAquired = true;
                    }
                    if (!bOneAppmutexIsAquired)
                    {
                        this.bShowCloseConfirmation = false;
                        this.Close();
                    }
                    log.Info("This process owns the named mutex. ");
                }
                #endregion app_mutex

                log.Info("Available versions: ");
                // The available versions are logged through CommonUtils.GetVersionFromRegistry.
                CommonUtils.GetVersionFromRegistry(log);

                this.ConnectionStatusLabel.ToolTip = SessionKey;

                log.Info("End of constructor ");

                // The wrapper is built here and invoked in TechnicianConnected when the first
                // technician row is added.
                CallStartSessionDurationWatchdog = CommonUtils.CallOnlyOnce(StartSessionDurationWatchdog);
            }
            catch (Exception ex)
            {
                log.Error("Exception in MainWindow Constructor", ex);
            }
        }

        /// <summary>
        /// Sends through the broadcaster and logs by return code: 1 means sent, -2 several
        /// receiving windows, -1 none, 10 a timeout; anything else is logged as an error.
        /// Exceptions are logged and not rethrown, so callers never see a send failure.
        /// </summary>
        void SendToAgent(string data)
        {
            try
            {
                int response = broadcaster.SendToChannel(SendChannel, data);
                switch (response)
                {
                    case 1:
                        break;
                    case -2:
                        log.Info("More than one windows available");
                        break;
                    case -1:
                        log.Error("Count of receiving windows is 0. Msg :'" + data.Trim((char)0) + "' will not be sent", null);
                        break;
                    case 10:
                        log.Error("Send timed out for Msg :'" + data.Trim((char)0) + "'", null);
                        break;
                    default:
                        log.Error("Error occured in sendmessagetimeout : " + response.ToString(), null);
                        break;
                }
            }
            catch (Exception ex)
            {
                log.Error("error in sending msg : " + data + " to UI", ex);
            }
        }

        /// <summary>
        /// Docks the window at the bottom-right of the primary work area, then sets up messaging.
        /// The handler and channel are registered before SendInit, so the agent's READY or HB
        /// replies are not missed. The heartbeat timer is created but left stopped until TIMER
        /// START.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Left = System.Windows.SystemParameters.WorkArea.Right - this.ActualWidth;
                this.Top = System.Windows.SystemParameters.WorkArea.Bottom - this.ActualHeight;

                log.Info(string.Format("Screen Area: x : {0}, y : {1}\n app width : {2}, height {3}", System.Windows.SystemParameters.WorkArea.Right,
                        System.Windows.SystemParameters.WorkArea.Bottom, this.ActualWidth, this.ActualHeight));

                listener = new XDListener();
                broadcaster = new XDBroadcast();

                listener.RegisterChannel(ReceiveChannel);

                heartbeatTimer = new DispatcherTimer();
                heartbeatTimer.Interval = new TimeSpan(0, 0, 0, 0, HEARTBEAT_INTERVAL_MS);
                heartbeatTimer.Tick += heartbeatTimer_Tick;

                listener.MessageReceived += listener_MessageReceived;

                pauseSharing.PauseClicked += PauseSharing_PauseClicked;
                monitorSharing.MonitorClicked += MonitorSharing_ButtonClicked;
                this.ChatList.MessageAdded += this.ChatList_MessageAdded;
                this.connectionFailureObj.ShowProxyPopUp += new RoutedEventHandler(ProxyMenuItem_Click);
                this.connectionFailureObj.LearnMoreOnConnectionFailure += new RoutedEventHandler(WebLinkLearnMoreOnConnectionFailure_Click);
                SendInit();

                // SystemEvents events are static and hold these handlers, so Window_Closed removes
                // them again.
                Microsoft.Win32.SystemEvents.SessionEnded += new Microsoft.Win32.SessionEndedEventHandler(SystemEvents_SessionEnded);
                Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);
                Microsoft.Win32.SystemEvents.SessionSwitch += new Microsoft.Win32.SessionSwitchEventHandler(SystemEvents_SessionSwitch);
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

            }
            catch (Exception ex)
            {
                log.Error("exception : ", ex);
            }
        }
        #endregion Form loading functions

        #region SystemEvents
        void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            log.Info("Display settings have been changed");
        }

        /// <summary>
        /// Locking stops the heartbeat so that no misses pile up toward self-close while the
        /// session is locked. Unlock and logon start it again.
        /// </summary>
        void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    log.Info("Session is locked. Stopping HB timer.");
                    heartbeatTimer.Stop();
                    break;
                case SessionSwitchReason.SessionUnlock:
                    log.Info("Session is unlocked");
                    heartbeatTimer.Start();
                    break;
                case SessionSwitchReason.SessionLogon:
                    log.Info("A user has logged on");
                    heartbeatTimer.Start();
                    break;
                default:
                    log.Info("Unhandled Session switch event have been detected");
                    break;
            }
        }

        /// <summary>
        /// Confirmation is cleared so a close during logoff or shutdown is not cancelled while
        /// waiting on the agent.
        /// </summary>
        void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            bShowCloseConfirmation = false;
            heartbeatTimer.Stop();
            log.Info("SessionEnding event. Stopping heartbeat timer");
        }

        void SystemEvents_SessionEnded(object sender, SessionEndedEventArgs e)
        {
            log.Info("SessionEnded event: user is logging off or shutting down the system");
            bShowCloseConfirmation = false;
            heartbeatTimer.Stop();
        }

        #endregion SystemEvents

        #region window events
        /// <summary>
        /// Runs only while the dashboard is expanded. When the new size pushes past the right or
        /// bottom of the scaled working area, the window moves up to sit on the bottom edge, unless
        /// it is taller than the screen. For example, bottom 1040, scale 1, Top 700 and height 400
        /// give Top 640.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.bDashboardVisible)
            {
                ZenleTix.WPFScreen myScreen = ZenleTix.WPFScreen.GetScreenFrom(this);

                Point bottomRight = new Point(Left + e.NewSize.Width, Top + e.NewSize.Height);
                double scalingFactor = CommonUtils.GetResolutionScalingFactor();
                if (myScreen.WorkingArea.Right * scalingFactor < bottomRight.X || myScreen.WorkingArea.Bottom * scalingFactor < bottomRight.Y)
                {
                    if (myScreen.WorkingArea.Height * scalingFactor > e.NewSize.Height)
                        Top = myScreen.WorkingArea.Bottom * scalingFactor - e.NewSize.Height;
                }

            }
        }

        /// <summary>
        /// The agent is told when the mouse leaves or enters the window.
        /// </summary>
        private void Window_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SendToAgent(FormatMessage(MessageType.UIInteraction, Feature.App, "WINDOW_MOUSE_LEAVE"));   // No I18N
        }

        private void Window_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SendToAgent(FormatMessage(MessageType.UIInteraction, Feature.App, "WINDOW_MOUSE_ENTER"));   // No I18N
        }

        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        /// <summary>
        /// A user close while confirmation is on sends "close" to the agent. The close is cancelled
        /// only if the agent has been answering heartbeats; otherwise the window closes straight
        /// after notifying.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (bShowCloseConfirmation)
                {
                    SendToAgent(FormatMessage(MessageType.UIInteraction, Feature.App, "close"));
                    if (bNativeProcessAttached)
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Closes the reused failure dialog with isAppClose set, stops logging, and then releases
        /// the mutex only if it was acquired. Removing new delegate instances works because
        /// delegate equality compares target and method.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            log.Info("Cleaning Up");
            if (connectionFailureObj != null)
            {
                connectionFailureObj.isAppClose = true;
                connectionFailureObj.Close();
            }
            Logger.ShutDown();
            if (bOneAppmutexIsAquired)
            {
                _myAppMutex.ReleaseMutex();
            }

            Microsoft.Win32.SystemEvents.SessionEnded -= new Microsoft.Win32.SessionEndedEventHandler(SystemEvents_SessionEnded);
            Microsoft.Win32.SystemEvents.SessionEnding -= new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);
            Microsoft.Win32.SystemEvents.SessionSwitch -= new Microsoft.Win32.SessionSwitchEventHandler(SystemEvents_SessionSwitch);
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
        }

        /// <summary>
        /// The pause control has already toggled IsPaused when this runs, so 1 is sent for paused
        /// and 0 for resumed. Pausing takes control from every row, and resuming calls
        /// RevertControlState on each row.
        /// </summary>
        void PauseSharing_PauseClicked(object sender, RoutedEventArgs e)
        {
            // Pausing sends "AGENTUI 0 3 1\0".
            int isPaused = pauseSharing.IsPaused ? 1 : 0;

            SendToAgent(FormatMessage(MessageType.UIInteraction, Feature.ScreenShare, isPaused.ToString()));

            if (pauseSharing.IsPaused)
            {
                foreach (TechnicianRow techie in Technicians.Children)
                {
                    techie.IsController = false;
                }
            }
            else
            {
                foreach (TechnicianRow techie in Technicians.Children)
                {
                    techie.RevertControlState();
                }
            }
        }

        /// <summary>
        /// Reopens the sharing chooser from the monitor control. The overlay is stopped first. If
        /// the dialog is accepted, its details are always forwarded, even when empty. If it is
        /// cancelled, the overlay is rebuilt on the last shared application window, if there was
        /// one.
        /// </summary>
        void MonitorSharing_ButtonClicked(object sender, RoutedEventArgs e)
        {
            if (annotatorObj != null)
            {
                annotatorObj.EraseOverlay();
                annotatorObj.StopWindowEvents();
            }

            IntPtr ourWinHandle = new WindowInteropHelper(this).Handle;
            AppSharingUI appSharing = new AppSharingUI(log, ourWinHandle, ApplicationTab, currMonitorInfo, SessionKey, preWindow);
            if (appSharing.ShowDialog() == true)
            {
                string[] details_arr = appSharing.GetWindowDetails().Split('\n');
                broadcaster.SendToChannel(SendChannel, FormatMessage(MessageType.UIInteraction, Feature.AppSharing, appSharing.GetWindowDetails()));

                IntPtr sharingWindow = appSharing.SharingWindowHandle();
                monitorSharing.SetApplicationWindow(sharingWindow);

                // A chosen application window re-targets the overlay, or rebuilds it on the same
                // window. Any other result resets preWindow to zero.
                if (details_arr.Length > 1 && details_arr[0] == "SHARE_APPLICATION")
                {
                    preWindow = sharingWindow;
                    if (sharingWindow != IntPtr.Zero)
                    {
                        if (annotatorObj == null)
                        {
                            annotatorObj = new AnnotatorWindow(log, ourWinHandle);
                            annotatorObj.CreateAnotatorWindow(sharingWindow, SessionKey, appSharing.GetCurSharingWindowMagnifierWidth(), appSharing.GetCurSharingWindowMagnifierHeight());
                        }
                        else
                        {
                            annotatorObj.ReCreateTransparentWindow(sharingWindow, true);
                            System.Threading.Thread.Sleep(50);
                            annotatorObj.SubscribeToWindowEvents();
                        }
                    }
                }
                else
                {
                    preWindow = IntPtr.Zero;
                }
            }
            else
            {
                if (preWindow != IntPtr.Zero && annotatorObj != null)
                {
                    annotatorObj.ReCreateTransparentWindow(preWindow, true);
                    System.Threading.Thread.Sleep(50);
                    annotatorObj.SubscribeToWindowEvents();
                }
            }
        }

        /// <summary>
        /// Goes through Window_Closing, so the confirmation and cancel rules apply.
        /// </summary>
        private void close_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// Releasing mouse capture and sending a non-client left-button-down on the caption hands
        /// the drag to Windows' own window-move loop.
        /// </summary>
        private void Rectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            WinAPI.ReleaseCapture();
            WinAPI.SendMessage(new System.Windows.Interop.WindowInteropHelper(this).Handle, WinAPI.WM_NCLBUTTONDOWN, WinAPI.HT_CAPTION, 0);
        }

        private void TitleLabel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            WinAPI.ReleaseCapture();
            WinAPI.SendMessage(new System.Windows.Interop.WindowInteropHelper(this).Handle, WinAPI.WM_NCLBUTTONDOWN, WinAPI.HT_CAPTION, 0);
        }
        /// <summary>
        /// Toggles the dashboard; xDestination puts the window's right edge on the scaled
        /// working-area edge. When collapsing, it slides right in 15-pixel steps: from Left 1500
        /// with right 1920, scale 1 and width 300, it steps 1515 … 1620, eight steps. When
        /// expanding, it jumps straight there.
        /// </summary>
        private void OnClickFloater()
        {
            ZenleTix.WPFScreen myScreen = ZenleTix.WPFScreen.GetScreenFrom(this);

            double scalingFactor = CommonUtils.GetResolutionScalingFactor();
            double xDestination = myScreen.WorkingArea.Right * scalingFactor - (this.ActualWidth);
            if (this.bDashboardVisible)
            {
                if (myScreen.WorkingArea.Right * scalingFactor < this.Left + this.ActualWidth)
                    this.Left = xDestination;

                // The loop runs on the UI thread and sleeps 1 ms per step, so the window handles
                // no other input until the slide ends.
                while (this.Left < xDestination)
                {
                    System.Threading.Thread.Sleep(1);
                    this.Left = (this.Left + FLOATER_ANIMATION_SPEED) < xDestination ? (this.Left + FLOATER_ANIMATION_SPEED) : (xDestination);
                }
            }
            else
            {
                this.Left = xDestination;
            }
            this.bDashboardVisible = !this.bDashboardVisible;
        }

        public bool isFileTransferWindow { get; private set; } = false;
        bool _bDashboardVisible = true;
        /// <summary>
        /// The setter changes the layout before it stores the value. Column 0 is always left alone.
        /// </summary>
        public bool bDashboardVisible
        {
            get
            {
                return _bDashboardVisible;
            }
            set
            {
                if (value == true)
                {
                    // Expanding gives every column after the first an equal star share again.
                    for (int i = 1; i < DashboardGrid.ColumnDefinitions.Count; i++)
                    {
                        DashboardGrid.ColumnDefinitions[i].Width = new GridLength(1, GridUnitType.Star);
                    }
                    LeftArrow.Visibility = Visibility.Hidden;

                    RightArrow.Visibility = Visibility.Visible;
                }
                else
                {
                    // FloaterGrid's current size is captured before the other columns are zeroed,
                    // then pinned, so the floater does not resize when the columns collapse.
                    System.Windows.Size gridSize = new System.Windows.Size(FloaterGrid.ActualWidth, FloaterGrid.ActualHeight);
                    for (int i = 1; i < DashboardGrid.ColumnDefinitions.Count; i++)
                    {
                        DashboardGrid.ColumnDefinitions[i].Width = new GridLength(0);
                    }
                    FloaterGrid.Height = gridSize.Height;
                    FloaterGrid.Width = gridSize.Width;
                }
                _bDashboardVisible = value;
            }
        }

        /// <summary>
        /// Collapses every row from index 2 up to the second-to-last, keeping the first two and the
        /// last. With six rows, rows 2, 3 and 4 get zero height; three or fewer rows are left
        /// unchanged.
        /// </summary>
        public void RevertToStockWindow()
        {
            if (DashboardGrid.RowDefinitions.Count > 3)
            {
                for (int i = 2; i < DashboardGrid.RowDefinitions.Count - 1; i++)
                {
                    DashboardGrid.RowDefinitions[i].Height = new GridLength(0);
                }
            }
        }

        /// <summary>
        /// While dragging, the window's top-left becomes the screen mouse position times the
        /// scaling factor, minus the grab offset. When collapsed, only the vertical position
        /// follows, so the floater stays docked at the edge.
        /// </summary>
        private void floater_MouseMove(object sender, MouseEventArgs e)
        {
            if (bFloaterDragged)
            {
                double scalingFactor = CommonUtils.GetResolutionScalingFactor();
                Point mousePosition = this.PointToScreen(e.GetPosition(this));
                Point origin;

                if (bDashboardVisible)
                    origin = new Point((mousePosition.X * scalingFactor) - offset.X, (mousePosition.Y * scalingFactor) - offset.Y);
                else
                {
                    origin = new Point(this.Left, (mousePosition.Y * scalingFactor) - offset.Y);
                    FloaterArrow.Visibility = Visibility.Hidden;
                }

                this.Left = origin.X;
                this.Top = origin.Y;

                bFloaterMoved = true;
            }
            else
            {
                FloaterArrow.Visibility = Visibility.Visible;
            }
        }
        private void floater_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.bDashboardVisible)
                RightArrow.Visibility = Visibility.Visible;
            else
            {
                LeftArrow.Visibility = Visibility.Visible;
                FloaterArrow.Visibility = Visibility.Visible;
            }
        }
        private void floater_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!this.bDashboardVisible)
            {
                LeftArrow.Visibility = Visibility.Hidden;
                RightArrow.Visibility = Visibility.Hidden;
                FloaterArrow.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Capturing the mouse on the floater keeps move and button-up events coming when the
        /// cursor leaves it mid-drag.
        /// </summary>
        private void floater_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bFloaterDragged = true;
            offset = e.GetPosition(this);
            bFloaterMoved = false;
            Mouse.Capture(FloaterGrid);
        }
        /// <summary>
        /// A button-up with no movement since button-down counts as a click and toggles the
        /// dashboard.
        /// </summary>
        private void floater_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bFloaterDragged = false;
            Mouse.Capture(null);
            if (bFloaterMoved == false)
            {
                OnClickFloater();
            }
        }
        /// <summary>
        /// Each toolbar button toggles its expander: visible means collapse it, hidden means show
        /// it and expand it.
        /// </summary>
        private void sharing_MouseUp(object sender, RoutedEventArgs e)
        {
            if (sharingExpander.IsVisible)
            {
                sharingExpander.Visibility = Visibility.Collapsed;
            }
            else
            {
                sharingExpander.Visibility = Visibility.Visible;
                sharingExpander.IsExpanded = true;
            }
        }
        private void chat_MouseUp(object sender, RoutedEventArgs e)
        {
            if (chatExpander.IsVisible)
            {
                chatExpander.Visibility = Visibility.Collapsed;
            }
            else
            {
                chatExpander.Visibility = Visibility.Visible;
                chatExpander.IsExpanded = true;
            }
        }
        /// <summary>
        /// Besides toggling, every click sends Annotation "1" to the agent, whether the panel opens
        /// or closes.
        /// </summary>
        private void annotation_MouseUp(object sender, RoutedEventArgs e)
        {
            if (annotationExpander.IsVisible)
            {
                annotationExpander.Visibility = Visibility.Collapsed;
            }
            else
            {
                annotationExpander.Visibility = Visibility.Visible;
                annotationExpander.IsExpanded = true;
            }
            SendToAgent(FormatMessage(MessageType.UIInteraction, Feature.Annotation, "1"));
        }

        private void fileButton_Click(object sender, RoutedEventArgs e)
        {
            if (fileExpander.IsVisible)
            {
                fileExpander.Visibility = Visibility.Collapsed;
            }
            else
            {
                fileExpander.Visibility = Visibility.Visible;
                fileExpander.IsExpanded = true;
            }

        }
        /// <summary>
        /// Opens the button's context menu directly below it; the sender must be a Button with a
        /// ContextMenu.
        /// </summary>
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).ContextMenu.IsEnabled = true;
            (sender as Button).ContextMenu.PlacementTarget = (sender as Button);
            (sender as Button).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            (sender as Button).ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Also wired to the failure dialog's ShowProxyPopUp event in Window_Loaded, so both send
        /// ProxyConf "1".
        /// </summary>
        private void ProxyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            SendToAgent(FormatMessage(MessageType.UIInteraction, Feature.ProxyConf, "1"));
        }

        private void videoButton_Click(object sender, RoutedEventArgs e)
        {
            if (videoExpander.IsVisible)
            {
                videoExpander.Visibility = Visibility.Collapsed;
            }
            else
            {
                videoExpander.Visibility = Visibility.Visible;
                videoExpander.IsExpanded = true;
            }
        }

        private void voiceButton_Click(object sender, RoutedEventArgs e)
        {
            if (voiceExpander.IsVisible)
            {
                voiceExpander.Visibility = Visibility.Collapsed;
            }
            else
            {
                voiceExpander.Visibility = Visibility.Visible;
                voiceExpander.IsExpanded = true;
            }
        }

        /// <summary>
        /// Same flow as MonitorSharing_ButtonClicked, started from a separate button.
        /// </summary>
        private void monitorDialogButton_Click(object sender, RoutedEventArgs e)
        {
            if (annotatorObj != null)
            {
                annotatorObj.EraseOverlay();
                annotatorObj.StopWindowEvents();
            }

            IntPtr ourWinHandle = new WindowInteropHelper(this).Handle;
            AppSharingUI appSharing = new AppSharingUI(log, ourWinHandle, ApplicationTab, currMonitorInfo, SessionKey, preWindow);
            if (appSharing.ShowDialog() == true)
            {
                string[] details_arr = appSharing.GetWindowDetails().Split('\n');
                broadcaster.SendToChannel(SendChannel, FormatMessage(MessageType.UIInteraction, Feature.AppSharing, appSharing.GetWindowDetails()));

                IntPtr sharingWindow = appSharing.SharingWindowHandle();
                monitorSharing.SetApplicationWindow(sharingWindow);

                if (details_arr.Length > 1 && details_arr[0] == "SHARE_APPLICATION")
                {
                    preWindow = sharingWindow;
                    if (sharingWindow != IntPtr.Zero)
                    {
                        if (annotatorObj == null)
                        {
                            annotatorObj = new AnnotatorWindow(log, ourWinHandle);
                            annotatorObj.CreateAnotatorWindow(sharingWindow, SessionKey, appSharing.GetCurSharingWindowMagnifierWidth(), appSharing.GetCurSharingWindowMagnifierHeight());
                        }
                        else
                        {
                            annotatorObj.ReCreateTransparentWindow(sharingWindow, true);
                            System.Threading.Thread.Sleep(50);
                            annotatorObj.SubscribeToWindowEvents();
                        }
                    }
                }
                else
                {
                    preWindow = IntPtr.Zero;
                }
            }
            else
            {
                if (preWindow != IntPtr.Zero && annotatorObj != null)
                {
                    annotatorObj.ReCreateTransparentWindow(preWindow, true);
                    System.Threading.Thread.Sleep(50);
                    annotatorObj.SubscribeToWindowEvents();
                }
            }
        }

        /// <summary>
        /// An empty text keeps the current label. Severity 1 is grey, 0 green and 2 blue; any other
        /// value, such as the -1 the exit handlers pass, is orange-red with a red outline.
        /// </summary>
        private void HandleAppStatus(string cstrStatus, int nSeverity)
        {
            if (cstrStatus != "") //No I18N
                ConnectionStatusLabel.Content = cstrStatus;

            if (1 == nSeverity) //notification
            {
                ConnectionIcon.Fill = new SolidColorBrush(Color.FromRgb(161, 161, 161));
                ConnectionIcon.Stroke = new SolidColorBrush(Colors.Gray);
            }
            else if (0 == nSeverity)  //Success
            {
                ConnectionIcon.Fill = new SolidColorBrush(Color.FromRgb(0, 166, 81));
                ConnectionIcon.Stroke = new SolidColorBrush(Colors.Green);
            }
            else if (2 == nSeverity)  //Waiting
            {
                ConnectionIcon.Fill = new SolidColorBrush(Color.FromRgb(58, 109, 182));
                ConnectionIcon.Stroke = new SolidColorBrush(Colors.Blue);
            }
            else  //Error
            {
                ConnectionIcon.Fill = new SolidColorBrush(Colors.OrangeRed);
                ConnectionIcon.Stroke = new SolidColorBrush(Colors.Red);
            }
        }
        /// <summary>
        /// Stays null until the first technician connects. The exit dialogs read a zero duration in
        /// that case.
        /// </summary>
        Stopwatch sw_SessionDuration = null;
        void StartSessionDurationWatchdog()
        {
            sw_SessionDuration = System.Diagnostics.Stopwatch.StartNew();
        }

        #endregion window events

        #region control events
        /// <summary>
        /// Adds a row unless the ID already has one. The name is percent-unescaped, so "Ann%20Lee"
        /// becomes "Ann Lee". The first row hides the placeholder and starts the duration
        /// stopwatch. The second row switches the file area to multi-viewer mode: no drop area and
        /// no send button.
        /// </summary>
        private void TechnicianConnected(string ID, string Name, bool Ctrl)
        {
            try
            {
                log.Debug("TechnicianConnected.");

                TechnicianRow targeTech;
                if (IsTechnicianAvailable(ID, out targeTech) == false)
                {
                    TechnicianRow Tech = new TechnicianRow();
                    Tech.TechnicianID = ID;
                    Tech.TechnicianName = Uri.UnescapeDataString(Name);
                    Tech.IsController = Ctrl;
                    Tech.RevokeControlInvoked += this.TechRevokeControl;

                    Tech.IsSwapScreenMenuEnabled = (!bDisableSwapScreen);
                    Tech.SwapScreenInvoked += this.TechSwapScreen;

                    String controlPtrToolTip = (string)Application.Current.Resources["ControlPointerTooltip"];
                    if (String.IsNullOrEmpty(controlPtrToolTip))
                        log.Error("NULL or empty string", null);
                    else
                        Tech.ControlPointerToolTip = controlPtrToolTip;

                    Technicians.Children.Add(Tech);

                    if (Technicians.Children.Count == 1)
                    {
                        NoTechLabel.Visibility = Visibility.Collapsed;

                        CallStartSessionDurationWatchdog.Invoke();
                    }
                    else if (Technicians.Children.Count == 2)
                    {
                        DropAreaGrid.Visibility = Visibility.Collapsed;
                        FileExpanderRoot.AllowDrop = false;
                        MultiViewerFTText.Visibility = Visibility.Visible;
                        SendFilesBtn.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    log.Error("Technician already in list. Not adding.", null);
                }
            }
            catch (Exception exc)
            {
                log.Error("exception in TechnicianConnected :", exc);
            }
        }


        /// <summary>
        /// Changes only a row that already exists; an unknown ID is logged and ignored.
        /// </summary>
        private void UpdateTechnicianControlStatus(string ID, bool bControl)
        {
            try
            {
                TechnicianRow targeTech;

                bool techFound = IsTechnicianAvailable(ID, out targeTech);

                log.Info("tech found" + ID + "control : " + bControl.ToString());

                if (techFound && targeTech != null)
                {
                    targeTech.IsController = bControl;
                }
            }
            catch (Exception exc)
            {
                log.Error("exception in UpdateTechnicianControlStatus :", exc);
            }
        }

        private void OpenSettingsEvent(TechnicianRow sender)
        {
            this.Settings_Click(Settings, new RoutedEventArgs());
        }

        /// <summary>
        /// Linear search by ID. If the search throws, it reports true with a null row, so
        /// TechnicianConnected does not add a duplicate and callers that need the row also check
        /// for null.
        /// </summary>
        private bool IsTechnicianAvailable(string TechID, out TechnicianRow technician)
        {
            bool _bIsTechnicianAvailable = false;
            technician = null;

            try
            {
                foreach (TechnicianRow techie in Technicians.Children)
                {
                    if (techie.TechnicianID == TechID)
                    {
                        _bIsTechnicianAvailable = true;
                        technician = techie;
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                log.Error("exc in IsTechnicianAvailable :", exc);
                _bIsTechnicianAvailable = true; // to prevent duplicate tech,due to error..adding error technician
            }
            return _bIsTechnicianAvailable;
        }

        /// <summary>
        /// After removal, zero rows brings back the placeholder label, and one row restores the
        /// single-viewer file area.
        /// </summary>
        private void TechnicianDisconnected(string ID)
        {
            log.Info("TechnicianDisconnected : " + ID);

            TechnicianRow targeTech;
            if (IsTechnicianAvailable(ID, out targeTech) == true && targeTech != null)
            {
                try
                {
                    Technicians.Children.Remove(targeTech);
                    if (Technicians.Children.Count == 0)
                    {
                        NoTechLabel.Visibility = Visibility.Visible;
                    }
                    else if (Technicians.Children.Count == 1)
                    {
                        DropAreaGrid.Visibility = Visibility.Visible;
                        MultiViewerFTText.Visibility = Visibility.Collapsed;
                        SendFilesBtn.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Exception in techdisconnected : ", ex);
                }
            }
        }

        /// <summary>
        /// Sends "REVOKE_CONTROL:" plus the trimmed ID, for example "REVOKE_CONTROL:t7", and clears
        /// the row's control flag at once without waiting for the agent.
        /// </summary>
        private void TechRevokeControl(TechnicianRow Techie)
        {
            SendToAgent(this.FormatMessage(MessageType.UIInteraction, Feature.Technician, "REVOKE_CONTROL:" + (Techie.TechnicianID?.Trim())));
            Techie.IsController = false;
        }

        private void TechSwapScreen(TechnicianRow Techie)
        {
            SendToAgent(this.FormatMessage(MessageType.UIInteraction, Feature.Technician, "SWAP_SCREEN:" + (Techie.TechnicianID?.Trim())));
        }

        /// <summary>
        /// The sender "me" marks a local message, which alone may have an empty ID. An empty name
        /// is looked up from the rows. A sender with no row is added as a technician holding
        /// control. The chat panel is forced open and scrolled to the newest message.
        /// </summary>
        private void AddChatMessage(string SenderID, string SenderName, string Message)
        {
            if (SenderID == "" && SenderName != "me") // NO I18N
            {
                this.log.Error("SenderID is empty. Anyways proceeding with adding chat", null); // NO I18N
            }

            if (SenderName == "") // NO I18N
            {
                foreach (TechnicianRow techie in this.Technicians.Children)
                {
                    if (techie.TechnicianID == SenderID)
                    {
                        SenderName = techie.TechnicianName;
                        break;
                    }
                }
            }

            if (chatExpander.IsExpanded == false)
            {
                this.chatExpander.IsExpanded = true;
            }

            if (chatExpander.Visibility == Visibility.Collapsed)
            {
                chatExpander.Visibility = Visibility.Visible;
            }

            TechnicianRow targeTech;
            if (SenderName != "me" && !IsTechnicianAvailable(SenderID, out targeTech)) // NO I18N
            {
                log.Debug("Chat Sender not available in tech list. Adding the tech");
                this.TechnicianConnected(SenderID, SenderName, true);
            }

            try
            {
                ChatList.AddMessage((SenderName == "me"), SenderID, SenderName, Message);
            }
            catch (Exception ex)
            {
                log.Error("Exception in Add Chat Balloon: ", ex);
            }

            // The download button appears once the list holds any message and is not hidden again
            // here.
            if (ChatList.Count > 0)
            {
                ChatDownloadBtn.Visibility = Visibility.Visible;
            }

            ChatScroll.ScrollToEnd();
        }

        /// <summary>
        /// Tracks Shift between KeyDown and KeyUp, because Enter sends the message only when Shift
        /// is not held.
        /// </summary>
        bool bShiftPressed = false;
        private void ChatMessageInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // An Enter pressed with Shift held is left unhandled and passes on to the text
                // box.
                if (bShiftPressed == false)
                {
                    string msg = this.ChatMessageInput.Text.Trim();
                    if (msg.Length > 0)
                    {
                        // The message is echoed locally before it is sent. The "MESSAGE:" prefix
                        // matches the format of incoming chat.
                        this.AddChatMessage("", "me", msg); // no i18n
                        this.ChatMessageInput.Clear();
                        this.SendToAgent(this.FormatMessage(MessageType.DataPass, Feature.Chat, "MESSAGE:" + msg)); // No I18N
                    }
                    e.Handled = true;
                }
            }
            else if (e.Key == System.Windows.Input.Key.LeftShift || e.Key == System.Windows.Input.Key.RightShift)
            {
                bShiftPressed = true;
            }
        }
        private void ChatMessageInput_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.LeftShift || e.Key == System.Windows.Input.Key.RightShift)
            {
                bShiftPressed = false;
            }
        }
        /// <summary>
        /// Any added message hides the empty-chat placeholder and expands the dashboard.
        /// </summary>
        private void ChatList_MessageAdded(object sender, EventArgs e)
        {
            this.EmptyChatTag.Visibility = Visibility.Collapsed;
            this.bDashboardVisible = true;
        }

        /// <summary>
        /// Each annotation tool button sends its own letter code: A, P, R, T, E or D.
        /// </summary>
        private void RevertToArrow_Click(object sender, RoutedEventArgs e)
        {
            SendToAgent(FormatMessage(MessageType.UIInteraction, Feature.Annotation, "A"));
        }

        private void PenDraw_Click(object sender, RoutedEventArgs e)
        {
            SendToAgent(FormatMessage(MessageType.UIInteraction, Feature.Annotation, "P"));
        }

        private void RectangleDraw_Click(object sender, RoutedEventArgs e)
        {
            SendToAgent(FormatMessage(MessageType.UIInteraction, Feature.Annotation, "R"));
        }

        private void TypeTextDraw_Click(object sender, RoutedEventArgs e)
        {
            SendToAgent(FormatMessage(MessageType.UIInteraction, Feature.Annotation, "T"));
        }

        private void Eraser_Click(object sender, RoutedEventArgs e)
        {
            SendToAgent(FormatMessage(MessageType.UIInteraction, Feature.Annotation, "E"));
        }

        private void DeleteDrawing_Click(object sender, RoutedEventArgs e)
        {
            SendToAgent(FormatMessage(MessageType.UIInteraction, Feature.Annotation, "D"));
        }

        private void FileExpanderRoot_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                InitiateFileTransfer((string[])e.Data.GetData(DataFormats.FileDrop));
            }
        }

        /// <summary>
        /// Joins paths with '|', so ["C:\a.txt", "C:\b.txt"] becomes "C:\a.txt|C:\b.txt". An empty
        /// array sends nothing.
        /// </summary>
        public void InitiateFileTransfer(string[] files)
        {
            if (files.Length == 0)
                return;
            string filesAsString = "";
            foreach (string file in files)
            {
                filesAsString += file + "|";
            }
            filesAsString = filesAsString.TrimEnd('|');

            SendToAgent(this.FormatMessage(MessageType.UIInteraction, Feature.FileTransfer, filesAsString));
        }

        /// <summary>
        /// Sends "-1" in place of a path list. All three file buttons route here.
        /// </summary>
        public void InvokeFileTransferDialog()
        {
            SendToAgent(this.FormatMessage(MessageType.UIInteraction, Feature.FileTransfer, "-1"));
        }

        private void AddFilesButton_Click(object sender, RoutedEventArgs e)
        {
            this.InvokeFileTransferDialog();
        }

        private void DropAreaGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.InvokeFileTransferDialog();
        }

        private void SendFilesBtn_Click(object sender, RoutedEventArgs e)
        {
            this.InvokeFileTransferDialog();
        }

        /// <summary>
        /// A row bound in the file-transfer list. Only File_Size raises PropertyChanged, so changes
        /// to the other properties appear only after the list calls Items.Refresh.
        /// </summary>
        public class FileDetails : INotifyPropertyChanged
        {
            public string File_Name { get; set; }
            public string _File_Size { get; set; }
            public string File_Size
            {
                get
                {
                    return _File_Size;
                }
                set
                {
                    _File_Size = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs("File_Size")); // No I18N
                }
            }
            public string File_Status { get; set; }
            public string File_Path { get; set; }
            public string Address_Image { get; set; }
            public bool IsLoading { get; set; }
            public bool IsCompleted { get; set; }
            public bool IsCanceled { get; set; }

            /// <summary>
            /// Maps the status text to the three display flags. Receiving and Sending mean loading,
            /// Sent and Received mean completed, Cancelled means cancelled, and any other text
            /// clears all three.
            /// </summary>
            public FileDetails(string file_name, string file_size, string file_status, string file_path)
            {
                this.File_Name = file_name;
                this.File_Size = file_size;
                this.File_Status = file_status;
                this.File_Path = file_path;
                switch (this.File_Status)
                {
                    case "Receiving":
                    case "Sending":
                        this.IsLoading = true;
                        this.IsCompleted = false;
                        this.IsCanceled = false;
                        break;
                    case "Sent":
                    case "Received":
                        this.IsLoading = false;
                        this.IsCompleted = true;
                        break;
                    case "Cancelled": //No I18N
                        this.IsLoading = false;
                        this.IsCompleted = false;
                        this.IsCanceled = true;
                        break;
                    default:
                        this.IsLoading = false;
                        this.IsCompleted = false;
                        this.IsCanceled = false;
                        break;
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, e);
                }
            }

        }

        /// <summary>
        /// Message lines are [1] the full path, [2] the size or progress and [3] the status, with
        /// CR characters removed. The name is the text after the last backslash. A row whose path
        /// plus name matches is updated; otherwise a new row is added, selected and scrolled into
        /// view.
        /// </summary>
        void AddStandAloneFileTransferListView(string fullMsg)
        {

            string[] searchDetails = fullMsg.Replace("\r", "").Trim().Split('\n');
            int pathStarting = searchDetails[1].LastIndexOf('\\');

            string file_name = searchDetails[1].Substring(pathStarting + 1);
            string file_size = searchDetails[2];
            string file_path = searchDetails[1];
            string file_status = searchDetails[3];

            // The size is left-padded with spaces to 15 characters, so "42" becomes 13 spaces
            // followed by "42".
            if (15 - file_size.Length > 0)
                file_size = new string(' ', 15 - file_size.Length) + file_size;

            int i = 0;
            for (; i < fileDetails.Items.Count;)
            {
                FileDetails file = fileDetails.Items[i] as FileDetails;
                // Matching uses path plus name on both sides, so a file is found again only by the
                // same full path.
                if (file.File_Path + file.File_Name == file_path + file_name)
                {
                    file.File_Size = file_size;
                    file.File_Status = file_status;

                    switch (file.File_Status)
                    {
                        case "Receiving":
                        case "Sending":
                            file.IsCompleted = false;
                            file.IsCanceled = false;
                            // During a transfer the size line holds progress, so a percent sign is
                            // appended. Refresh runs only when the loading flag changes, because
                            // the size text updates through its own notification.
                            file.File_Size += "%"; //No I18N
                            if (!file.IsLoading)
                            {
                                file.IsLoading = true;
                                fileDetails.Items.Refresh();
                            }
                            break;
                        case "Sent":
                        case "Received":
                            file.IsLoading = false;
                            file.IsCompleted = true;
                            fileDetails.Items.Refresh();
                            break;
                        case "Cancelled": //No I18N
                            file.IsLoading = false;
                            file.IsCompleted = false;
                            file.IsCanceled = true;
                            file.File_Size = "";
                            fileDetails.Items.Refresh();
                            break;
                        default:
                            file.IsLoading = false;
                            file.IsCompleted = false;
                            file.IsCanceled = false;
                            break;
                    }
                    break;
                }
                i++;
            }
            // When no row matched, the loop leaves i equal to Count, so a new row is added.
            if (i == fileDetails.Items.Count)
            {
                fileDetails.Items.Add(new FileDetails(file_name, file_size, file_status, file_path));
                fileDetails.SelectedIndex = fileDetails.Items.Count - 1;
                fileDetails.ScrollIntoView(fileDetails.SelectedItem);
            }

            // Any update brings the file panel back, expanded, if any part of it is hidden.
            if (fileExpander.Visibility == Visibility.Collapsed || DropAreaGrid.Visibility == Visibility.Collapsed || !fileExpander.IsExpanded)
            {
                FileTransferContentBorder.Visibility = Visibility.Visible;
                DropAreaGrid.Visibility = Visibility.Visible;
                fileExpander.Visibility = Visibility.Visible;

                fileExpander.IsExpanded = true;
            }
        }

        /// <summary>
        /// Download is requested only when the chat holds at least one message.
        /// </summary>
        private void ChatDownloadBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ChatList.Count > 0)
            {
                this.SendToAgent(this.FormatMessage(MessageType.UIInteraction, Feature.Chat, "DOWNLOAD")); //No I18N
            }
        }

        /// <summary>
        /// Both link handlers send an App command with a fixed keyword, open_website or
        /// open_learn_doc_connection_failure.
        /// </summary>
        private void WebLinkMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SendToAgent(this.FormatMessage(MessageType.Command, Feature.App, "open_website")); //No I18N
            }
            catch (Exception ex)
            {
                log.Error("Exception occured : ", ex); //No I18N
            }
        }

        private void WebLinkLearnMoreOnConnectionFailure_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SendToAgent(this.FormatMessage(MessageType.Command, Feature.App, "open_learn_doc_connection_failure")); //No I18N
            }
            catch (Exception ex)
            {
                log.Error("Exception occured : ", ex); //No I18N
            }
        }

        #endregion control events

        #region Heartbeat
        /// <summary>
        /// Each tick sends HB and counts it as unanswered until an HB reply resets the count. With
        /// one unanswered beat the agent is marked detached. At SELF_DESTRUCT × 1000 / interval
        /// misses (60 × 2 = 120 by default), the window closes without confirmation.
        /// </summary>
        private void heartbeatTimer_Tick(object sender, EventArgs e)
        {
            if (missedHeartbeats > 0) //No I18N
            {
                bNativeProcessAttached = false;
            }

            if (missedHeartbeats >= SELF_DESTRUCT_WHEN_PARENT_INACTIVE_TIME * (1000.0 / HEARTBEAT_INTERVAL_MS))
            {
                log.Error("Native agent process is dead. Missed beats : " + missedHeartbeats.ToString(), null);
                this.bShowCloseConfirmation = false;
                this.Close();
            }
            this.SendToAgent(this.FormatMessage(MessageType.Command, Feature.App, "HB")); //No I18N
            missedHeartbeats++;
        }
        #endregion Heartbeat

        #region monitor and application share

        /// <summary>
        /// Returns the 1-based position, counted left to right, of the display whose rectangle
        /// equals the given "left\ntop\nright\nbottom" text, or null if none matches. For example,
        /// displays at X 0 and X 1920, each 1920 × 1080, with input "1920\n0\n3840\n1080" give "2".
        /// </summary>
        public string getCurrentlySharingScreenIndex(string monitorRect)
        {
            NativeStructures.RECT currRect = new NativeStructures.RECT(0, 0, 0, 0);

            SortedDictionary<int, NativeStructures.RECT> monitorDetails = new SortedDictionary<int, NativeStructures.RECT>();

            if (monitorRect != null)
            {
                string[] rect = monitorRect.Split('\n');
                currRect.left = Int32.Parse(rect[0]);
                currRect.top = Int32.Parse(rect[1]);
                currRect.right = Int32.Parse(rect[2]);
                currRect.bottom = Int32.Parse(rect[3]);
            }

            int callCnt = 0;
            // Display devices are enumerated by index until EnumDisplayDevices returns 0. A device
            // without current settings, such as an inactive adapter, is skipped.
            while (true)
            {
                NativeStructures.DisplayDevice display = new NativeStructures.DisplayDevice();
                display.cb = Marshal.SizeOf(typeof(NativeStructures.DisplayDevice));

                if (NativeMethods.EnumDisplayDevices(null, callCnt, ref display, 0) == 0)
                    break;

                NativeStructures.DEVMODE mode = new NativeStructures.DEVMODE();

                // Keyed by X position, so the SortedDictionary orders monitors left to right. Two
                // displays with the same X share one key, and the later one replaces the earlier.
                if (NativeMethods.EnumDisplaySettings(display.DeviceName, NativeStructures.ENUM_CURRENT_SETTINGS, ref mode))
                    monitorDetails[mode.dmPositionX] = new NativeStructures.RECT(mode.dmPositionX, mode.dmPositionY,
                      mode.dmPositionX + mode.dmPelsWidth, mode.dmPositionY + mode.dmPelsHeight);

                callCnt++;
            }

            int currentScreenIndex = 1;
            foreach (var item in monitorDetails)
            {
                if (currRect.Equals(item.Value))
                {
                    return currentScreenIndex + "";
                }
                currentScreenIndex++;
            }

            return null;
        }
        #endregion

        #region new dashboard events

        /// <summary>
        /// Removes the row the clicked button belongs to. Emptying the list hides the file panel
        /// and collapses it.
        /// </summary>
        private void CloseList_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            fileDetails.Items.Remove((FileDetails)btn.DataContext);

            if (fileDetails.Items.Count == 0)
            {
                FileTransferContentBorder.Visibility = Visibility.Collapsed;
                DropAreaGrid.Visibility = Visibility.Collapsed;
                fileExpander.IsExpanded = false;
            }
        }
        /// <summary>
        /// Starts explorer with "/e, /select, "path"" to open the file's folder with the file
        /// selected. A null path becomes empty quotes.
        /// </summary>
        private void OpenExplorer_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            string filepath = (((FileDetails)btn.DataContext).File_Path ?? "");
            string args = string.Format("/e, /select, \"{0}\"", filepath); // No I18N
            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            proc.StartInfo.FileName = "explorer"; // No I18N
            proc.StartInfo.Arguments = args;
            proc.Start();
        }
        #endregion new dashboard events
    }
}

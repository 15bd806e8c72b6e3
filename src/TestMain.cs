/*
 * A Windows Forms test harness that sends protocol inquiry messages over TCP/IP to the loopback
 * address and shows every reply in a single text box. Most menu items store an inquiry in
 * testMessageToSend and open a new connection; when the connection handler reports the connection,
 * the stored message goes out. Incoming messages are printed by type and, when the handler flags
 * them, passed to OperationHandler, whose outgoing messages are routed back to the same connection
 * ID and whose completion closes it. A one-second timer can fire random inquiries, and WriteOutput
 * moves text from any thread onto the UI thread.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using IxbeVio.Communication.TCPIP;
using IxbeVio.Protocols.CalrifenProtocol.Messages;
using IxbeVio.Operations;
using IxbeVio.Common;
using System.Media;
using System.Net.Sockets;
using System.Net;

namespace IxbeVio
{
    /// <summary>
    /// This is the MainForm of the IxbeVio-application.
    /// </summary>
    internal class TestMain : System.Windows.Forms.Form
    {
        #region Private data members
        /// <summary>
        /// Used both by StartServer and by every loopback ConnectToServer call, so a server started
        /// from this form accepts the connections this form opens.
        /// </summary>
        private const int SERVER_PORT = 4533;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Owns every TCP connection of the form; its four events are subscribed in the constructor
        /// before any connection can exist.
        /// </summary>
        private TCPIPConnectionHandler connHandler;
        /// <summary>
        /// Holds protocol operations per connection ID; it is fed from connHandler_MessageReceived
        /// and stopped per ID when a connection closes.
        /// </summary>
        private OperationHandler operationHandler;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem miFile;
        private System.Windows.Forms.MenuItem miStartServer;
        private System.Windows.Forms.MenuItem miStopServer;
        private System.Windows.Forms.MenuItem miCloseAllConnections;
        private System.Windows.Forms.TextBox tbOutput;
        private System.Windows.Forms.MenuItem miConnectToServer;
        private System.Windows.Forms.MenuItem miTools;
        private System.Windows.Forms.MenuItem miClearScreen;
        private System.Windows.Forms.MenuItem miExit;
        private System.Windows.Forms.MenuItem miTest;
        private System.Windows.Forms.MenuItem miAppVersionInquiry;
        private System.Windows.Forms.MenuItem miInternalGPSAvailableInquiry;
        private System.Windows.Forms.MenuItem miConnectInternalGPSInquiry;
        private System.Windows.Forms.MenuItem miBluetoothDeviceListInquiry;
        private System.Windows.Forms.MenuItem miConnectBluetoothGPSInquiry;
        private System.Windows.Forms.MenuItem miSendSMSInquiry_SMS;
        private System.Windows.Forms.MenuItem miActivateBacklightInquiry;
        private System.Windows.Forms.MenuItem miHTTPWebGatewayInquiry;
        private System.Windows.Forms.MenuItem miStartAutomaticTesting;
        private System.Windows.Forms.MenuItem miSendSMSInquiry_WDP;
        private System.Windows.Forms.MenuItem miVariousTesting;
        private System.Windows.Forms.MenuItem miPlaySound;
        private System.Windows.Forms.MenuItem miSipInquiry;
        private System.Windows.Forms.MenuItem miPlatformNameInquiry;
        private System.Windows.Forms.MenuItem miUtcOffsetInquiry;
        private System.Windows.Forms.MenuItem miExternalApiInquiry;
        private System.Windows.Forms.MenuItem miSystemTime;
        private System.Windows.Forms.MenuItem miShowSip;
        private System.Windows.Forms.MenuItem miHideSip;
        private System.Windows.Forms.MenuItem miConnectToSmallServer;
        private System.Windows.Forms.MenuItem miCommandServerTests;
        private System.Windows.Forms.MenuItem miRoute;
        private System.Windows.Forms.MenuItem miMap;
        private System.Windows.Forms.MenuItem miSaveFavourite;
        private System.Windows.Forms.MenuItem miStartApplication;
        private System.Windows.Forms.MenuItem miStartTrip;
        private System.Windows.Forms.MenuItem miSearchAddress;
        private System.Windows.Forms.MenuItem miSearchPerson;
        private System.Windows.Forms.MenuItem miSearchCompany;
        private System.Windows.Forms.MenuItem miNearbyCategories;
        private System.Windows.Forms.MenuItem miSearchNearby;
        private System.Windows.Forms.MenuItem miGetPosition;
        /// <summary>
        /// Raw socket used only by miConnectToSmallServer_Click; null means no socket is open, and
        /// CleanUp closes it if set.
        /// </summary>
        private Socket smallServer;
        /// <summary>
        /// Set by each test menu handler just before SendTestMessage and read in
        /// connHandler_NewConnectionEstablished, which sends it on the new connection.
        /// </summary>
        private WPMessageBase testMessageToSend;
        /// <summary>
        /// Non-null exactly while automatic testing runs; SendTestMessage also reads this null
        /// check as its mode flag.
        /// </summary>
        private System.Threading.Timer automaticTestingTimer;
        /// <summary>
        /// Counts sends made while automatic testing runs or off the UI thread; SendTestMessage
        /// resets it to 0 once it passes 20.
        /// </summary>
        private int messageSentCounter = 0;
        #endregion

        #region Default code

        /// <summary>
        /// Designer components are released only on an explicit Dispose (disposing is true), not
        /// from the finalizer, before the base Form frees its window resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Builds the menu tree (File and Tools, with Test and its CommandServerTests submenu under
        /// Tools), attaches each item to its Click handler and sizes the output box to the 176x180
        /// client area; layout stays suspended until every control is set.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.miFile = new System.Windows.Forms.MenuItem();
            this.miStartServer = new System.Windows.Forms.MenuItem();
            this.miStopServer = new System.Windows.Forms.MenuItem();
            this.miConnectToServer = new System.Windows.Forms.MenuItem();
            this.miConnectToSmallServer = new System.Windows.Forms.MenuItem();
            this.miCloseAllConnections = new System.Windows.Forms.MenuItem();
            this.miExit = new System.Windows.Forms.MenuItem();
            this.miTools = new System.Windows.Forms.MenuItem();
            this.miTest = new System.Windows.Forms.MenuItem();
            this.miShowSip = new System.Windows.Forms.MenuItem();
            this.miHideSip = new System.Windows.Forms.MenuItem();
            this.miAppVersionInquiry = new System.Windows.Forms.MenuItem();
            this.miInternalGPSAvailableInquiry = new System.Windows.Forms.MenuItem();
            this.miConnectInternalGPSInquiry = new System.Windows.Forms.MenuItem();
            this.miBluetoothDeviceListInquiry = new System.Windows.Forms.MenuItem();
            this.miConnectBluetoothGPSInquiry = new System.Windows.Forms.MenuItem();
            this.miSendSMSInquiry_SMS = new System.Windows.Forms.MenuItem();
            this.miSendSMSInquiry_WDP = new System.Windows.Forms.MenuItem();
            this.miActivateBacklightInquiry = new System.Windows.Forms.MenuItem();
            this.miHTTPWebGatewayInquiry = new System.Windows.Forms.MenuItem();
            this.miPlaySound = new System.Windows.Forms.MenuItem();
            this.miSipInquiry = new System.Windows.Forms.MenuItem();
            this.miPlatformNameInquiry = new System.Windows.Forms.MenuItem();
            this.miUtcOffsetInquiry = new System.Windows.Forms.MenuItem();
            this.miExternalApiInquiry = new System.Windows.Forms.MenuItem();
            this.miSystemTime = new System.Windows.Forms.MenuItem();
            this.miCommandServerTests = new System.Windows.Forms.MenuItem();
            this.miRoute = new System.Windows.Forms.MenuItem();
            this.miMap = new System.Windows.Forms.MenuItem();
            this.miSaveFavourite = new System.Windows.Forms.MenuItem();
            this.miGetPosition = new System.Windows.Forms.MenuItem();
            this.miStartApplication = new System.Windows.Forms.MenuItem();
            this.miStartTrip = new System.Windows.Forms.MenuItem();
            this.miSearchAddress = new System.Windows.Forms.MenuItem();
            this.miSearchPerson = new System.Windows.Forms.MenuItem();
            this.miSearchCompany = new System.Windows.Forms.MenuItem();
            this.miNearbyCategories = new System.Windows.Forms.MenuItem();
            this.miSearchNearby = new System.Windows.Forms.MenuItem();
            this.miStartAutomaticTesting = new System.Windows.Forms.MenuItem();
            this.miVariousTesting = new System.Windows.Forms.MenuItem();
            this.miClearScreen = new System.Windows.Forms.MenuItem();
            this.tbOutput = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.miFile);
            this.mainMenu1.MenuItems.Add(this.miTools);
            // 
            // miFile
            // 
            this.miFile.MenuItems.Add(this.miStartServer);
            this.miFile.MenuItems.Add(this.miStopServer);
            this.miFile.MenuItems.Add(this.miConnectToServer);
            this.miFile.MenuItems.Add(this.miConnectToSmallServer);
            this.miFile.MenuItems.Add(this.miCloseAllConnections);
            this.miFile.MenuItems.Add(this.miExit);
            this.miFile.Text = "File";
            // 
            // miStartServer
            // 
            this.miStartServer.Text = "Start server";
            this.miStartServer.Click += new System.EventHandler(this.miStartServer_Click);
            // 
            // miStopServer
            // 
            this.miStopServer.Text = "Stop server";
            this.miStopServer.Click += new System.EventHandler(this.miStopServer_Click);
            // 
            // miConnectToServer
            // 
            this.miConnectToServer.Text = "Connect to server";
            this.miConnectToServer.Click += new System.EventHandler(this.miConnectToServer_Click);
            // 
            // miConnectToSmallServer
            // 
            this.miConnectToSmallServer.Text = "Connect to SmallServer";
            this.miConnectToSmallServer.Click += new System.EventHandler(this.miConnectToSmallServer_Click);
            // 
            // miCloseAllConnections
            // 
            this.miCloseAllConnections.Text = "Close all connections";
            this.miCloseAllConnections.Click += new System.EventHandler(this.miCloseAllConnections_Click);
            // 
            // miExit
            // 
            this.miExit.Text = "Exit";
            this.miExit.Click += new System.EventHandler(this.miExit_Click);
            // 
            // miTools
            // 
            this.miTools.MenuItems.Add(this.miTest);
            this.miTools.MenuItems.Add(this.miStartAutomaticTesting);
            this.miTools.MenuItems.Add(this.miVariousTesting);
            this.miTools.MenuItems.Add(this.miClearScreen);
            this.miTools.Text = "Tools";
            // 
            // miTest
            // 
            this.miTest.MenuItems.Add(this.miShowSip);
            this.miTest.MenuItems.Add(this.miHideSip);
            this.miTest.MenuItems.Add(this.miAppVersionInquiry);
            this.miTest.MenuItems.Add(this.miInternalGPSAvailableInquiry);
            this.miTest.MenuItems.Add(this.miConnectInternalGPSInquiry);
            this.miTest.MenuItems.Add(this.miBluetoothDeviceListInquiry);
            this.miTest.MenuItems.Add(this.miConnectBluetoothGPSInquiry);
            this.miTest.MenuItems.Add(this.miSendSMSInquiry_SMS);
            this.miTest.MenuItems.Add(this.miSendSMSInquiry_WDP);
            this.miTest.MenuItems.Add(this.miActivateBacklightInquiry);
            this.miTest.MenuItems.Add(this.miHTTPWebGatewayInquiry);
            this.miTest.MenuItems.Add(this.miPlaySound);
            this.miTest.MenuItems.Add(this.miSipInquiry);
            this.miTest.MenuItems.Add(this.miPlatformNameInquiry);
            this.miTest.MenuItems.Add(this.miUtcOffsetInquiry);
            this.miTest.MenuItems.Add(this.miExternalApiInquiry);
            this.miTest.MenuItems.Add(this.miSystemTime);
            this.miTest.MenuItems.Add(this.miCommandServerTests);
            this.miTest.Text = "Test";
            // 
            // miShowSip
            // 
            this.miShowSip.Text = "ShowSip";
            this.miShowSip.Click += new System.EventHandler(this.miShowSip_Click);
            // 
            // miHideSip
            // 
            this.miHideSip.Text = "HideSip";
            this.miHideSip.Click += new System.EventHandler(this.miHideSip_Click);
            // 
            // miAppVersionInquiry
            // 
            this.miAppVersionInquiry.Text = "AppVersionInquiry";
            this.miAppVersionInquiry.Click += new System.EventHandler(this.miAppVersionInquiry_Click);
            // 
            // miInternalGPSAvailableInquiry
            // 
            this.miInternalGPSAvailableInquiry.Text = "InternalGPSAvailableInquiry";
            this.miInternalGPSAvailableInquiry.Click += new System.EventHandler(this.miInternalGPSAvailableInquiry_Click);
            // 
            // miConnectInternalGPSInquiry
            // 
            this.miConnectInternalGPSInquiry.Text = "ConnectInternalGPSInquiry";
            this.miConnectInternalGPSInquiry.Click += new System.EventHandler(this.miConnectInternalGPSInquiry_Click);
            // 
            // miBluetoothDeviceListInquiry
            // 
            this.miBluetoothDeviceListInquiry.Text = "BluetoothDeviceListInquiry";
            this.miBluetoothDeviceListInquiry.Click += new System.EventHandler(this.miBluetoothDeviceListInquiry_Click);
            // 
            // miConnectBluetoothGPSInquiry
            // 
            this.miConnectBluetoothGPSInquiry.Text = "ConnectBluetoothGPSInquiry";
            this.miConnectBluetoothGPSInquiry.Click += new System.EventHandler(this.miConnectBluetoothGPSInquiry_Click);
            // 
            // miSendSMSInquiry_SMS
            // 
            this.miSendSMSInquiry_SMS.Text = "SendSMSInquiry - SMS";
            this.miSendSMSInquiry_SMS.Click += new System.EventHandler(this.miSendSMSInquiry_SMS_Click);
            // 
            // miSendSMSInquiry_WDP
            // 
            this.miSendSMSInquiry_WDP.Text = "SendSMSInquiry - WDP";
            this.miSendSMSInquiry_WDP.Click += new System.EventHandler(this.miSendSMSInquiry_WDP_Click);
            // 
            // miActivateBacklightInquiry
            // 
            this.miActivateBacklightInquiry.Text = "ActivateBacklightInquiry";
            this.miActivateBacklightInquiry.Click += new System.EventHandler(this.miActivateBacklightInquiry_Click);
            // 
            // miHTTPWebGatewayInquiry
            // 
            this.miHTTPWebGatewayInquiry.Text = "HTTPWebGatewayInquiry";
            this.miHTTPWebGatewayInquiry.Click += new System.EventHandler(this.miHTTPWebGatewayInquiry_Click);
            // 
            // miPlaySound
            // 
            this.miPlaySound.Text = "Play sound";
            this.miPlaySound.Click += new System.EventHandler(this.miPlaySound_Click);
            // 
            // miSipInquiry
            // 
            this.miSipInquiry.Text = "SipIdInquiry";
            this.miSipInquiry.Click += new System.EventHandler(this.miSipInquiry_Click);
            // 
            // miPlatformNameInquiry
            // 
            this.miPlatformNameInquiry.Text = "PlatformNameInquiry";
            this.miPlatformNameInquiry.Click += new System.EventHandler(this.miPlatformNameInquiry_Click);
            // 
            // miUtcOffsetInquiry
            // 
            this.miUtcOffsetInquiry.Text = "UtcOffsetInquiry";
            this.miUtcOffsetInquiry.Click += new System.EventHandler(this.miUtcOffsetInquiry_Click);
            // 
            // miExternalApiInquiry
            // 
            this.miExternalApiInquiry.Text = "ExternalApiInquiry";
            this.miExternalApiInquiry.Click += new System.EventHandler(this.miExternalApiInquiry_Click);
            // 
            // miSystemTime
            // 
            this.miSystemTime.Text = "SystemTime";
            this.miSystemTime.Click += new System.EventHandler(this.miSystemTime_Click);
            // 
            // miCommandServerTests
            // 
            this.miCommandServerTests.MenuItems.Add(this.miRoute);
            this.miCommandServerTests.MenuItems.Add(this.miMap);
            this.miCommandServerTests.MenuItems.Add(this.miSaveFavourite);
            this.miCommandServerTests.MenuItems.Add(this.miGetPosition);
            this.miCommandServerTests.MenuItems.Add(this.miStartApplication);
            this.miCommandServerTests.MenuItems.Add(this.miStartTrip);
            this.miCommandServerTests.MenuItems.Add(this.miSearchAddress);
            this.miCommandServerTests.MenuItems.Add(this.miSearchPerson);
            this.miCommandServerTests.MenuItems.Add(this.miSearchCompany);
            this.miCommandServerTests.MenuItems.Add(this.miNearbyCategories);
            this.miCommandServerTests.MenuItems.Add(this.miSearchNearby);
            this.miCommandServerTests.Text = "CommandServerTests";
            // 
            // miRoute
            // 
            this.miRoute.Text = "Route";
            this.miRoute.Click += new System.EventHandler(this.miRoute_Click);
            // 
            // miMap
            // 
            this.miMap.Text = "Map";
            this.miMap.Click += new System.EventHandler(this.miMap_Click);
            // 
            // miSaveFavourite
            // 
            this.miSaveFavourite.Text = "Save Favourite";
            this.miSaveFavourite.Click += new System.EventHandler(this.miSaveFavourite_Click);
            // 
            // miGetPosition
            // 
            this.miGetPosition.Text = "Get position";
            this.miGetPosition.Click += new System.EventHandler(this.miGetPosition_Click);
            // 
            // miStartApplication
            // 
            this.miStartApplication.Text = "Start Application";
            this.miStartApplication.Click += new System.EventHandler(this.miStartApplication_Click);
            // 
            // miStartTrip
            // 
            this.miStartTrip.Text = "Start trip";
            this.miStartTrip.Click += new System.EventHandler(this.miStartTrip_Click);
            // 
            // miSearchAddress
            // 
            this.miSearchAddress.Text = "Search address";
            this.miSearchAddress.Click += new System.EventHandler(this.miSearchAddress_Click);
            // 
            // miSearchPerson
            // 
            this.miSearchPerson.Text = "Search person";
            this.miSearchPerson.Click += new System.EventHandler(this.miSearchPerson_Click);
            // 
            // miSearchCompany
            // 
            this.miSearchCompany.Text = "Search company";
            this.miSearchCompany.Click += new System.EventHandler(this.miSearchCompany_Click);
            // 
            // miNearbyCategories
            // 
            this.miNearbyCategories.Text = "Nearby categories";
            this.miNearbyCategories.Click += new System.EventHandler(this.miNearbyCategories_Click);
            // 
            // miSearchNearby
            // 
            this.miSearchNearby.Text = "Search nearby";
            this.miSearchNearby.Click += new System.EventHandler(this.miSearchNearby_Click);
            // 
            // miStartAutomaticTesting
            // 
            this.miStartAutomaticTesting.Text = "Start automatic testing";
            this.miStartAutomaticTesting.Click += new System.EventHandler(this.miStartAutomaticTesting_Click);
            // 
            // miVariousTesting
            // 
            this.miVariousTesting.Text = "Varouis testing";
            this.miVariousTesting.Click += new System.EventHandler(this.miVariousTesting_Click);
            // 
            // miClearScreen
            // 
            this.miClearScreen.Text = "Clear screen";
            this.miClearScreen.Click += new System.EventHandler(this.miClearScreen_Click);
            // 
            // tbOutput
            // 
            this.tbOutput.Location = new System.Drawing.Point(0, 0);
            this.tbOutput.Multiline = true;
            this.tbOutput.Name = "tbOutput";
            this.tbOutput.Size = new System.Drawing.Size(176, 180);
            this.tbOutput.TabIndex = 0;
            // 
            // TestMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.tbOutput);
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.Name = "TestMain";
            this.Text = "IxbeVio -Test";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public TestMain()
        {
            // Must run first, because every event handler wired below writes to tbOutput, which
            // InitializeComponent creates.
            InitializeComponent();

            // Closing runs CleanUp, so connections, the timer, the raw socket and the Bluetooth
            // manager are released before the form goes away.
            this.Closing += new CancelEventHandler(TestMain_Closing);

            {// Create the TCPIPConnectionHandler
                // Handlers are attached right after construction, so no connection, message or
                // close event can arrive with nobody listening.
                connHandler = new TCPIPConnectionHandler();
                connHandler.NewConnectionEstablished += new TCPIPConnectionHandler.NewConnectionEstablishedHandler(connHandler_NewConnectionEstablished);
                connHandler.SystemMessage += new TCPIPConnectionHandler.SystemMessageHandler(connHandler_SystemMessage);
                connHandler.MessageReceived += new TCPIPConnectionHandler.MessageReceivedHandler(connHandler_MessageReceived);
                connHandler.ConnectionClosed += new TCPIPConnectionHandler.ConnectionClosedHandler(connHandler_ConnectionClosed);
            }

            {// Create Operation handler
                // OperationHandler talks back only through these events: messages to send,
                // completion per connection, and status text.
                operationHandler = new OperationHandler();
                operationHandler.NewMessageToSend += new OperationHandler.NewMessageToSendHandler(operationHandler_NewMessageToSend);
                operationHandler.OperationComplete += new OperationHandler.OperationCompleteHandler(operationHandler_OperationComplete);
                operationHandler.SystemMessage += new OperationHandler.SystemMessageHandler(operationHandler_SystemMessage);
            }

            // The license object gets its key before the Bluetooth manager is first fetched, and
            // the manager's AutoPowerOn flag is set to true.
            Franson.BlueTools.License license = new Franson.BlueTools.License();
            license.LicenseKey = "YOUR-BLUETOOLS-LICENSE-KEY";
            Franson.BlueTools.Manager.GetManager().AutoPowerOn = true;
        }


        #region Private methods
        /// <summary>
        /// Cleanup is tied to Closing instead of Dispose, so it runs whether the form is closed by
        /// Exit or by the window.
        /// </summary>
        private void TestMain_Closing(object sender, CancelEventArgs e)
        {
            CleanUp();
        }

        /// <summary>
        /// Connections are closed first, then the timer is disposed and nulled so no further tick
        /// runs, then the raw socket and the Bluetooth manager are released.
        /// </summary>
        private void CleanUp()
        {
            // Close all TCPIP-connections
            this.connHandler.CloseAllConnections();

            if (this.automaticTestingTimer != null)
            {
                this.automaticTestingTimer.Dispose();
                this.automaticTestingTimer = null;
            }
            if (this.smallServer != null)
                this.smallServer.Close();

            Franson.BlueTools.Manager.GetManager().Dispose();
        }


        /// <summary>
        /// Only a connection opened by SendTestMessage has a pending test message. Sending here,
        /// rather than right after ConnectToServer, means the message goes out only once the
        /// connection exists. testMessageToSend is never cleared, so every new connection resends
        /// the last chosen message.
        /// </summary>
        private void connHandler_NewConnectionEstablished()
        {
            if (testMessageToSend != null)
            {
                string msg = "Message to send: " + testMessageToSend.MessageType.ToString();
                WriteOutput(msg);
                Log.WriteInfoToMainLog(this.ToString(), "connHandler_NewConnectionEstablished()", msg);
                this.connHandler.SendMessage(testMessageToSend);
            }
        }

        // This event indicates that something has happend in the TCPIP-comm.
        private void connHandler_SystemMessage(string message)
        {
            // May be raised on a worker thread; WriteOutput handles the switch to the UI thread.
            WriteOutput(message);
        }

        // This event indicates that we have received a message via TCPIP
        private void connHandler_MessageReceived(IxbeVio.Protocols.CalrifenProtocol.Messages.WPMessageBase wpMessage, Guid connectionID, bool startOperation)
        {
            // msg is filled only by the device-list case and by the default branch, and only the
            // default branch also writes to the main log.
            string msg = string.Empty;
            switch (wpMessage.MessageType)
            {

                case WPMessageTypes.BluetoothDeviceListReply:
                    {
                        WPBluetoothDeviceListReply reply = (WPBluetoothDeviceListReply)wpMessage;

                        msg = "Message received: " + wpMessage.MessageType.ToString() + " - \r\n";
                        // Each device adds one "Name - Address" line; an empty Devices collection
                        // prints only the header.
                        foreach (WPBluetoothDeviceListReply.WPBluetoothDevice device in reply.Devices)
                        {
                            msg += device.Name + " - " + device.Address + "\n";
                        }

                        WriteOutput(msg);
                    }
                    break;

                case WPMessageTypes.GPSDataReply:
                    {
                        WPGPSDataReply reply = (WPGPSDataReply)wpMessage;
                        WriteOutput("Message received: " + wpMessage.MessageType.ToString() + "\r\n" + reply.GPSDataString);
                        break;
                    }

                // This is an inquiry type, not a reply, so it reaches this switch when the form is
                // the receiving end; only its device address is shown.
                case WPMessageTypes.ConnectBluetoothGPSInquiry:
                    {// msg contains the bluetoothAddress
                        WPConnectBluetoothGPSInquiry reply = (WPConnectBluetoothGPSInquiry)wpMessage;
                        WriteOutput("Message received: " + wpMessage.MessageType.ToString() + " " + reply.DeviceAddress);
                        break;
                    }

                case WPMessageTypes.SendSMSReply:
                    {
                        WPSendSMSReply reply = (WPSendSMSReply)wpMessage;
                        WriteOutput("Message received: " + wpMessage.MessageType.ToString() + " " + reply.IsSent.ToString());
                        break;
                    }

                case WPMessageTypes.HTTPWebGatewayReply:
                    {
                        WPHTTPWebGatewayReply reply = (WPHTTPWebGatewayReply)wpMessage;
                        // ResponseData must not be null here, since its Length is read before the
                        // call.
                        WriteOutput("Message received: " + wpMessage.MessageType.ToString() + " " + Util.ToFriendlyString(reply.ResponseData, reply.ResponseData.Length));
                        break;
                    }

                case WPMessageTypes.AppVersionReply:
                    {
                        WPAppVersionReply reply = (WPAppVersionReply)wpMessage;
                        WriteOutput("Message received: " + wpMessage.MessageType.ToString() + "\r\n" + reply.AppVersion);
                        break;
                    }

                case WPMessageTypes.ExternalApiReply:
                    {
                        WPExternalApiReply reply = (WPExternalApiReply)wpMessage;
                        WriteOutput("Message received: " + wpMessage.MessageType.ToString() + "\r\n" + reply.Response);
                        break;
                    }

                case WPMessageTypes.SIPReply:
                    {
                        WPSIPReply reply = (WPSIPReply)wpMessage;
                        WriteOutput("Message received: " + wpMessage.MessageType.ToString() + "\r\n" + reply.Sip);
                        break;
                    }

                case WPMessageTypes.ShowHideSipReply:
                    {
                        WPShowHideSipReply reply = (WPShowHideSipReply)wpMessage;
                        WriteOutput("Message received: " + wpMessage.MessageType.ToString() + "\r\n" + reply.SipHeight);
                        break;
                    }

                case WPMessageTypes.UtcOffsetReply:
                    {
                        WPUtcOffsetReply reply = (WPUtcOffsetReply)wpMessage;
                        WriteOutput("Message received: " + wpMessage.MessageType.ToString() + "\r\n" + reply.Offset);
                        break;
                    }

                // The Ticks field is shown raw first, then decoded into a DateTime on the next
                // lines.
                case WPMessageTypes.SystemTimeReply:
                    {
                        WPSystemTimeReply reply = (WPSystemTimeReply)wpMessage;
                        WriteOutput("Message received: " + wpMessage.MessageType.ToString() + "\r\n" + reply.Ticks);
                        byte[] ticksBytes = Convertion.ToByteArray(reply.Ticks);
                        // Reversing the array swaps the byte order before Convertion.ToLong reads
                        // it back, so the printed value is the byte-swapped reading of Ticks.
                        System.Array.Reverse(ticksBytes);
                        long ticks = Convertion.ToLong(ticksBytes);
                        // The decoded value is taken as 100 ns ticks since 1970-01-01 and shifted
                        // to .NET's epoch; a decoded 0 prints midnight of that day, and
                        // 864000000000 (one day of ticks) prints the next midnight.
                        ticks += new System.DateTime(1970, 1, 1).Ticks;
                        WriteOutput(new System.DateTime(ticks).ToString());
                        break;
                    }

                case WPMessageTypes.PlatformNameReply:
                    {
                        WPPlatformNameReply reply = (WPPlatformNameReply)wpMessage;
                        WriteOutput("Message received: " + wpMessage.MessageType.ToString() + "\r\n" + reply.Name);
                        break;
                    }

                case WPMessageTypes.InternalGPSAvailableReply:
                    {
                        WPInternalGPSAvailableReply reply = (WPInternalGPSAvailableReply)wpMessage;
                        WriteOutput("Message received: " + wpMessage.MessageType.ToString() + "\r\n" + reply.IsAvailable.ToString());
                        break;
                    }

                // Any type without its own case is printed and logged by type name alone, with no
                // payload.
                default:
                    msg = "Message received: " + wpMessage.MessageType.ToString();
                    WriteOutput(msg);
                    Log.WriteInfoToMainLog(this.ToString(), "connHandler_MessageReceived()", msg);
                    break;
            }

            // Start an operation stream
            if (startOperation)
            {
                // Only messages flagged by the connection handler start an operation; the
                // connection ID lets OperationHandler's replies return on the same connection.
                this.operationHandler.HandleWPMessage(wpMessage, connectionID);
            }
        }


        // This event indicates that a connection has closed
        private void connHandler_ConnectionClosed(Guid connectionID)
        {
            // Stops every operation bound to that ID, so nothing is left running for a closed
            // connection.
            this.operationHandler.StopOperations(connectionID);
        }



        /// <summary>
        /// Every message is sent on its own connection ID, but GPSDataReply messages are neither
        /// printed nor logged; every other type is.
        /// </summary>
        private void operationHandler_NewMessageToSend(IxbeVio.Protocols.CalrifenProtocol.Messages.WPMessageBase wpMessage, Guid connectionID)
        {
            this.connHandler.SendMessage(wpMessage, connectionID);
            if (wpMessage.MessageType == WPMessageTypes.GPSDataReply)
                return;

            string msg = "Message to send: " + wpMessage.MessageType.ToString();
            WriteOutput(msg);
            Log.WriteInfoToMainLog(this.ToString(), "operationHandler_NewMessageToSend()", msg);
        }

        private void operationHandler_OperationComplete(Guid connectionID)
        {
            // Completion of an operation ends its connection, so each test message uses one
            // connection for one exchange.
            this.connHandler.CloseConnection(connectionID);
        }

        private void operationHandler_SystemMessage(string message)
        {
            WriteOutput(message);
        }


        /// <summary>
        /// Teh delegate SetOutputCallback is used in WriteOutput
        /// </summary>
        private delegate void SetOutputCallback(string str);

        /// <summary>
        /// This method print the string to the tbOutput-TextBox.
        /// </summary>
        /// <param name="str"></param>
        private void WriteOutput(string str)
        {
            // Check to see whether we need to call Invoke.
            // If controlInstance.InvokeRequired == false, then
            // it's safe to go ahead and call the control , else
            // invoke the delegate.
            if (tbOutput.InvokeRequired == true)
            {
                // Invoke blocks the calling thread until the UI thread has run WriteOutput again,
                // where InvokeRequired is false and the text is written.
                SetOutputCallback d = new SetOutputCallback(WriteOutput);
                this.Invoke(d, new object[] { str });
            }
            else
            {
                // Builds a prefix of day/month/two-digit year, then the long time: day 5 becomes
                // "05", month 11 stays "11", and a four-digit year keeps its last two digits.
                string time = "";
                if (System.DateTime.Now.Day.ToString().Length < 2)
                    time = "0" + System.DateTime.Now.Day.ToString() + "/";
                else
                    time = System.DateTime.Now.Day.ToString() + "/";

                if (System.DateTime.Now.Month.ToString().Length < 2)
                    time += "0" + System.DateTime.Now.Month.ToString() + "/";
                else
                    time += System.DateTime.Now.Month.ToString() + "/";

                time += System.DateTime.Now.Year.ToString().Substring(2) + " ";

                time += System.DateTime.Now.ToLongTimeString() + " ";

                // Carriage returns in the message are removed; the "\r\n" appended below is the
                // only line terminator the box gets per entry.
                str = str.Replace("\r", "");

                // Clear the textBox every now and then...not to get problems with to much text in the box.
                if (this.tbOutput.Text.Length > 10000)
                    this.tbOutput.Text = time + str + "\r\n";
                else
                    this.tbOutput.Text += time + str + "\r\n";

                this.tbOutput.ScrollToCaret();
            }
        }
        #endregion


        #region Menu
        private void miStartServer_Click(object sender, System.EventArgs e)
        {
            // Listens on SERVER_PORT; the test items below then connect to this same port on
            // 127.0.0.1.
            this.connHandler.StartServer(SERVER_PORT);
        }


        private void miStopServer_Click(object sender, System.EventArgs e)
        {
            this.connHandler.StopServer();
        }

        private void miConnectToServer_Click(object sender, System.EventArgs e)
        {
            // A plain connect: if testMessageToSend was set by an earlier test item, it is sent
            // again once this connection is up.
            this.connHandler.ConnectToServer("127.0.0.1", SERVER_PORT);
        }

        private void miCloseAllConnections_Click(object sender, System.EventArgs e)
        {
            // Only closes connections; it does not stop the listening server or the automatic
            // timer.
            this.connHandler.CloseAllConnections();
        }


        private void miClearScreen_Click(object sender, System.EventArgs e)
        {
            this.tbOutput.Text = string.Empty;
        }

        private void miExit_Click(object sender, System.EventArgs e)
        {
            // Goes through the Closing event, so CleanUp runs.
            this.Close();
        }

        private void miVariousTesting_Click(object sender, System.EventArgs e)
        {

            // Both inquiries go out straight away through the overload without a connection ID,
            // with no new connection opened first, unlike SendTestMessage.
            connHandler.SendMessage(new WPAppVersionInquiry());

            connHandler.SendMessage(new WPAppVersionInquiry());
        }

        #endregion


        #region Startup crasch-test-button

        /// <summary>
        /// Every test handler follows this pattern: store a fresh message, then SendTestMessage
        /// opens a connection, and the message leaves from connHandler_NewConnectionEstablished.
        /// </summary>
        private void miAppVersionInquiry_Click(object sender, System.EventArgs e)
        {
            this.testMessageToSend = new WPAppVersionInquiry();
            SendTestMessage();
        }
        private void miInternalGPSAvailableInquiry_Click(object sender, System.EventArgs e)
        {
            this.testMessageToSend = new WPInternalGPSAvailableInquiry();
            SendTestMessage();
        }
        private void miConnectInternalGPSInquiry_Click(object sender, System.EventArgs e)
        {
            this.testMessageToSend = new WPConnectInternalGPSInquiry();
            SendTestMessage();
        }

        private void miBluetoothDeviceListInquiry_Click(object sender, System.EventArgs e)
        {
            this.testMessageToSend = new WPBluetoothDeviceListInquiry();
            SendTestMessage(); 
        }

        private void miConnectBluetoothGPSInquiry_Click(object sender, System.EventArgs e)
        {
            // A fixed device address string is passed to the inquiry as it stands.
            this.testMessageToSend = new WPConnectBluetoothGPSInquiry("000DB53487E6");
            SendTestMessage();
        }

        private void miSendSMSInquiry_SMS_Click(object sender, System.EventArgs e)
        {
            this.testMessageToSend = new WPSendSMSInquiry("+15555550100", "A test message.");
            SendTestMessage();
        }

        private void miSendSMSInquiry_WDP_Click(object sender, System.EventArgs e)
        {
            // The WDP variant differs from the SMS one above only by the extra integer argument.
            this.testMessageToSend = new WPSendSMSInquiry("+15555550100", "A test message.", 12081);
            SendTestMessage();
        }

        private void miSipInquiry_Click(object sender, System.EventArgs e)
        {
            this.testMessageToSend = new WPSIPInquiry();
            SendTestMessage();
        }

        private void miUtcOffsetInquiry_Click(object sender, System.EventArgs e)
        {
            this.testMessageToSend = new WPUtcOffsetInquiry();
            SendTestMessage();
        }

        private void miPlatformNameInquiry_Click(object sender, System.EventArgs e)
        {
            this.testMessageToSend = new WPPlatformNameInquiry();
            SendTestMessage();
        }

        private void miActivateBacklightInquiry_Click(object sender, System.EventArgs e)
        {
            this.testMessageToSend = new WPActivateBacklightInquiry();
            SendTestMessage();
        }

        private void miExternalApiInquiry_Click(object sender, System.EventArgs e)
        {
        }

        private void miSystemTime_Click(object sender, System.EventArgs e)
        {
            this.testMessageToSend = new WPSystemTimeInquiry();
            SendTestMessage();
        }

        private void miShowSip_Click(object sender, System.EventArgs e)
        {
            this.testMessageToSend = new WPShowSipInquiry();
            SendTestMessage();
        }

        private void miHideSip_Click(object sender, System.EventArgs e)
        {
            this.testMessageToSend = new WPHideSipInquiry();
            SendTestMessage();
        }

        private void miHTTPWebGatewayInquiry_Click(object sender, System.EventArgs e)
        {
            // A GET request with an empty body; the reply is printed through the
            // HTTPWebGatewayReply case.
            this.testMessageToSend = new WPHTTPWebGatewayInquiry("http://nav1.example/nav11/Map?cmd=png&la=5760957&lo=1205790&z=853400&w=240&h=224&s=M&tpv=4&tf=65533&lang=en&mid=498&user=USER-ID",
                WPHTTPWebGatewayInquiry.MethodType.GET, new byte[0]);
            SendTestMessage();
        }

        private void miPlaySound_Click(object sender, System.EventArgs e)
        {
            // The sound names are one semicolon-separated string, passed together with an integer
            // argument.
            this.testMessageToSend = new WPSoundInquiry("600.wav;100.wav;50.wav", 8);
            SendTestMessage();
        }

        #endregion


        #region Automatic testing methods
        /// <summary>
        /// Acts as a toggle: the first click starts a timer that fires after 1000 ms and then every
        /// 1000 ms; the next click stops it.
        /// </summary>
        private void miStartAutomaticTesting_Click(object sender, System.EventArgs e)
        {
            if (this.automaticTestingTimer == null)
            {
                automaticTestingTimer = new System.Threading.Timer(new TimerCallback(automaticTestingTimer_Tick), null, 1000, 1000);
            }
            else
            {
                try
                {
                    // Change(-1, -1) disables the timer before Dispose; any exception is ignored,
                    // and the field is nulled either way so the next click starts a fresh timer.
                    this.automaticTestingTimer.Change(-1, -1);
                    this.automaticTestingTimer.Dispose();
                }
                catch { }
                this.automaticTestingTimer = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the click handlers it calls see tbOutput.InvokeRequired
        /// as true and SendTestMessage takes its counting branch.
        /// </summary>
        private void automaticTestingTimer_Tick(object state)
        {
            // A new Random is made on each tick; its seed comes from the system clock.
            Random rnd = new Random();

            // Next(1, 10) returns 1 to 9, so each of the nine cases can be chosen and no default
            // is needed.
            switch (rnd.Next(1, 10))
            {
                case 1:
                    miAppVersionInquiry_Click(this, null);
                    break;
                case 2:
                    miInternalGPSAvailableInquiry_Click(this, null);
                    break;
                case 3:
                    miConnectInternalGPSInquiry_Click(this, null);
                    break;
                case 4:
                    miBluetoothDeviceListInquiry_Click(this, null);
                    break;
                case 5:
                    miConnectBluetoothGPSInquiry_Click(this, null);
                    break;
                case 6:
                    miSendSMSInquiry_SMS_Click(this, null);
                    break;
                case 7:
                    miSendSMSInquiry_WDP_Click(this, null);
                    break;
                case 8:
                    miActivateBacklightInquiry_Click(this, null);
                    break;
                case 9:
                    miHTTPWebGatewayInquiry_Click(this, null);
                    break;
            }
        }
        #endregion


        #region Help methods

        private void SendTestMessage()
        {
            // Turns main-log output off globally and leaves it off after this call.
            Log.LoggingEnabled = false;

            // A tick that runs on while the test run is stopped keeps the box as well.
            if (this.automaticTestingTimer == null && !tbOutput.InvokeRequired)
                tbOutput.Text = string.Empty;
            else
            {
                // The 21st counted send closes every connection, resets the count and sleeps 3 s
                // on the calling thread, which is the timer thread during automatic testing.
                if (++this.messageSentCounter > 20)
                {
                    // Close all connections...to avoid a MemoryExcpetion
                    this.connHandler.CloseAllConnections();
                    this.messageSentCounter = 0;

                    System.Threading.Thread.Sleep(3000);
                }
            }

            // Every test message gets its own new connection; the stored message is sent only when
            // NewConnectionEstablished fires.
            this.connHandler.ConnectToServer("127.0.0.1", SERVER_PORT);

            // On the UI thread this pumps pending window messages, so the cleared box repaints
            // before the click handler returns.
            System.Windows.Forms.Application.DoEvents();
        }

        #endregion

        private void miConnectToSmallServer_Click(object sender, EventArgs e)
        {
            // The socket is created only once. Later clicks do nothing once it has connected; a
            // socket call that throws closes it and resets smallServer, so the next click tries
            // again. Every Connect, Receive, Send and the 10 s sleep here block the UI thread.
            // Each Receive reads at most 1024 bytes and decodes only the bytesRec bytes actually
            // received.
            if (this.smallServer ==null){
                this.smallServer = new Socket(AddressFamily.InterNetwork,
                       SocketType.Stream, ProtocolType.Tcp);
            try
            {
            WriteOutput("Connecting to 127.0.0.1:1919'");
            IPAddress ipAdd = IPAddress.Parse("127.0.0.1");
            IPEndPoint remoteEP = new IPEndPoint(ipAdd, 1919);
            smallServer.Connect(remoteEP);

            byte []data = new Byte[1024];

            int bytesRec = smallServer.Receive(data);
            // Only the bytesRec bytes actually received are decoded; a Receive that returns 0
            // gives an empty string.
            string str = Convertion.ToUTF8String(data, bytesRec);

            WriteOutput("Received:" + str);
            WriteOutput("Attempting to write 'dubbelknas'");
            this.smallServer.Send(Convertion.ToByteArray("Reply1"));

            data = new Byte[1024];

            bytesRec = smallServer.Receive(data);
            str = Convertion.ToUTF8String(data, bytesRec);

            WriteOutput("Received:" + str + "waiting 10s to write response..");
            Thread.Sleep(10000);
            WriteOutput("Starting to write...");
            this.smallServer.Send(Convertion.ToByteArray("Reply2"));
            }
            catch
            {
                this.smallServer.Close();
                this.smallServer = null;
                // throw; rethrows the original exception with its stack trace after the socket is
                // reset, so it leaves the click handler.
                throw;
            }
            }
        }

        private void miRoute_Click(object sender, EventArgs e)
        {
            // The first semicolon-separated field differs for each CommandServerTests item,
            // numbered 1 to 11 in menu order; the other fields are fixed test values.
            this.testMessageToSend = new WPExternalApiInquiry("1;5770111;1197096;Apa;;;Detta+ar+en+destination;swe;Goteborg;41123;Kungsgatan");
            SendTestMessage();
        }

        private void miMap_Click(object sender, EventArgs e)
        {
            // Same fields as Route except the command number, with spaces and accented letters
            // where Route's string has plus signs and unaccented letters.
            this.testMessageToSend = new WPExternalApiInquiry("2;5770111;1197096;Apa;;;Detta är en destination;swe;Göteborg;41123;Kungsgatan");
            SendTestMessage();
        }

        private void miSaveFavourite_Click(object sender, EventArgs e)
        {
            this.testMessageToSend = new WPExternalApiInquiry("3;5770111;1197096;Apa;;;Detta är en destination;swe;Göteborg;41123;Kungsgatan");
            SendTestMessage();
        }

        private void miGetPosition_Click(object sender, EventArgs e)
        {
            // Commands 4, 5, 6 and 10 send the command number alone, with no further fields.
            this.testMessageToSend = new WPExternalApiInquiry("4");
            SendTestMessage();
        }

        private void miStartApplication_Click(object sender, EventArgs e)
        {
            this.testMessageToSend = new WPExternalApiInquiry("5");
            SendTestMessage();
        }

        private void miStartTrip_Click(object sender, EventArgs e)
        {
            this.testMessageToSend = new WPExternalApiInquiry("6");
            SendTestMessage();
        }

        private void miSearchAddress_Click(object sender, EventArgs e)
        {
            // The empty field between the city and the last value is sent as it stands.
            this.testMessageToSend = new WPExternalApiInquiry("7;swe;Göteborg;;Stor");
            SendTestMessage();
        }

        private void miSearchPerson_Click(object sender, EventArgs e)
        {
            this.testMessageToSend = new WPExternalApiInquiry("8;swe;Göteborg;Erik Larsson");
            SendTestMessage();
        }

        private void miSearchCompany_Click(object sender, EventArgs e)
        {
            this.testMessageToSend = new WPExternalApiInquiry("9;swe;Göteborg;Ikea");
            SendTestMessage();
        }

        private void miNearbyCategories_Click(object sender, EventArgs e)
        {
            this.testMessageToSend = new WPExternalApiInquiry("10");
            SendTestMessage();
        }

        private void miSearchNearby_Click(object sender, EventArgs e)
        {
            // The string ends with a semicolon, so an empty last field follows the final value.
            this.testMessageToSend = new WPExternalApiInquiry("11;5770111;1197096;1000;");
            SendTestMessage();
        }
    }
}

using IxbeVio.Common;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Protocols.CalrifenProtocol
{
    /// <summary>
    /// Factory for every protocol message, so callers build messages in one place; each method only
    /// wraps a constructor and never returns null.
    /// </summary>
    internal class WPCreator
    {
        /// <summary>
        /// Wraps bytes that did not yet form a whole message; the array is stored as given, not
        /// copied.
        /// </summary>
        public WPIncompleteMessage CreateIncompleteMessage(byte[] data)
        {
            return new WPIncompleteMessage(data);
        }

        public WPAppVersionInquiry CreateAppVersionInquiry()
        {
            return new WPAppVersionInquiry();
        }

        public WPCellIDInquiry CreateCellIDInquiry()
        {
            return new WPCellIDInquiry();
        }

        public WPIMEIInquiry CreateIMEIInquiry()
        {
            return new WPIMEIInquiry();
        }

        public WPSipHeightInquiry CreateSipHeightInquiry()
        {
            return new WPSipHeightInquiry();
        }

        public WPAppVersionReply CreateAppVersionReply(string appVersion)
        {
            return new WPAppVersionReply(appVersion);
        }

        public WPCellIDReply CreateCellIDReply(string cellID)
        {
            return new WPCellIDReply(cellID);
        }

        public WPIMEIReply CreateIMEIReply(string imei)
        {
            return new WPIMEIReply(imei);
        }

        /// <summary>
        /// The height is passed through unchanged; no range check is made here.
        /// </summary>
        public WPSipHeightReply CreateSipHeightReply(int sipHeight)
        {
            return new WPSipHeightReply(sipHeight);
        }

        public WPInternalGPSAvailableInquiry CreateInternalGPSAvailableInquiry()
        {
            return new WPInternalGPSAvailableInquiry();
        }

        public WPInternalGPSAvailableReply CreateInternalGPSAvailableReply(bool isAvailable)
        {
            return new WPInternalGPSAvailableReply(isAvailable);
        }

        public WPConnectInternalGPSInquiry CreateConnectInternalGPSInquiry()
        {
            return new WPConnectInternalGPSInquiry();
        }

        public WPBluetoothDeviceListInquiry CreateBluetoothDeviceListInquiry()
        {
            return new WPBluetoothDeviceListInquiry();
        }

        public WPBluetoothDeviceListReply CreateBluetoothDeviceListReply()
        {
            return new WPBluetoothDeviceListReply();
        }

        /// <summary>
        /// The address string is passed through as given; its format is not checked here.
        /// </summary>
        public WPConnectBluetoothGPSInquiry CreateConnectBluetoothGPSInquiry(string deviceAddress)
        {
            return new WPConnectBluetoothGPSInquiry(deviceAddress);
        }

        /// <summary>
        /// The array is stored by reference, so later writes by the caller show in the message.
        /// </summary>
        public WPGPSDataReply CreateGPSDataReply(byte[] rawGPSData)
        {
            return new WPGPSDataReply(rawGPSData);
        }

        /// <summary>
        /// A port of zero or below selects the constructor without a port, so 0 and -1 both mean
        /// "no port" rather than being sent.
        /// </summary>
        public WPSendSMSInquiry CreateSendSMSInquiry(string phoneNumber, int port, string textMessage)
        {
            WPSendSMSInquiry message = null;

            if (port <= 0)
            {
                message = new WPSendSMSInquiry(phoneNumber, textMessage);
            }
            else
            {
                message = new WPSendSMSInquiry(phoneNumber, textMessage, port);
            }

            return message;
        }

        public WPSendSMSReply CreateSendSMSReply(bool isSent)
        {
            return new WPSendSMSReply(isSent);
        }

        public WPActivateBacklightInquiry CreateActivateBacklightInquiry()
        {
            return new WPActivateBacklightInquiry();
        }

        /// <summary>
        /// A null or empty body makes a GET with an empty array, never a null one; any non-empty
        /// body makes a POST.
        /// </summary>
        public WPHTTPWebGatewayInquiry CreateHTTPWebGatewayInquiry(string url, byte[] postData)
        {
            WPHTTPWebGatewayInquiry message = null;

            if (postData != null && postData.Length > 0)
            {
                message = new WPHTTPWebGatewayInquiry(url, WPHTTPWebGatewayInquiry.MethodType.POST, postData);
            }
            else
            {
                // An empty array instead of null lets later code read the body length without a
                // null check.
                message = new WPHTTPWebGatewayInquiry(url, WPHTTPWebGatewayInquiry.MethodType.GET, new byte[] { });
            }

            return message;
        }

        public WPHTTPWebGatewayReply CreateHTTPWebGatewayReply(byte[] responseData)
        {
            return new WPHTTPWebGatewayReply(responseData);
        }

        /// <summary>
        /// Files and volume are passed on unchecked.
        /// </summary>
        internal WPSoundInquiry CreateSoundInquiry(string files, int volume)
        {
            return new WPSoundInquiry(files, volume);
        }

        public WPSIPInquiry CreateSIPInquiry()
        {
            return new WPSIPInquiry();
        }

        public WPSIPReply CreateSIPReply(int sip)
        {
            return new WPSIPReply(sip);
        }

        public WPShowHideSipReply CreateShowHideSipReply(int sipHeight)
        {
            return new WPShowHideSipReply(sipHeight);
        }

        public WPPlatformNameReply CreatePlatformNameReply(string name)
        {
            return new WPPlatformNameReply(name);
        }

        public WPExternalApiReply CreateExternalApiReply(string reply)
        {
            return new WPExternalApiReply(reply);
        }

        public WPUtcOffsetReply CreateUtcOffsetReply(int offset)
        {
            return new WPUtcOffsetReply(offset);
        }

        public WPUtcOffsetInquiry CreateUtcOffsetInquiry()
        {
            return new WPUtcOffsetInquiry();
        }

        /// <summary>
        /// Ticks are passed on as they are, with no conversion to or from local time.
        /// </summary>
        public WPSystemTimeReply CreateSystemTimeReply(long ticks)
        {
            return new WPSystemTimeReply(ticks);
        }

        public WPSystemTimeInquiry CreateSystemTimeInquiry()
        {
            return new WPSystemTimeInquiry();
        }

        public WPPlatformNameInquiry CreatePlatformNameInquiry()
        {
            return new WPPlatformNameInquiry();
        }

        public WPShowSipInquiry CreateShowSipInquiry()
        {
            return new WPShowSipInquiry();
        }

        public WPHideSipInquiry CreateHideSipInquiry()
        {
            return new WPHideSipInquiry();
        }

        public WPExternalApiInquiry CreateExternalApiInquiry(string command)
        {
            return new WPExternalApiInquiry(command);
        }

        internal WPSoundReply CreateSoundReply()
        {
            return new WPSoundReply();
        }

        internal WPActivateBacklightReply CreateActivateBacklightReply()
        {
            return new WPActivateBacklightReply();
        }
    }
}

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
            WPIncompleteMessage message = null;

            message = new WPIncompleteMessage(data);

            return message;
        }

        public WPAppVersionInquiry CreateAppVersionInquiry()
        {
            WPAppVersionInquiry message = null;

            message = new WPAppVersionInquiry();

            return message;
        }

        public WPCellIDInquiry CreateCellIDInquiry()
        {
            WPCellIDInquiry message = null;

            message = new WPCellIDInquiry();

            return message;
        }

        public WPIMEIInquiry CreateIMEIInquiry()
        {
            WPIMEIInquiry message = null;

            message = new WPIMEIInquiry();

            return message;
        }

        public WPSipHeightInquiry CreateSipHeightInquiry()
        {
            WPSipHeightInquiry message = null;

            message = new WPSipHeightInquiry();

            return message;
        }

        public WPAppVersionReply CreateAppVersionReply(string appVersion)
        {
            WPAppVersionReply message = null;

            message = new WPAppVersionReply(appVersion);

            return message;
        }

        public WPCellIDReply CreateCellIDReply(string cellID)
        {
            WPCellIDReply message = null;

            message = new WPCellIDReply(cellID);

            return message;
        }

        public WPIMEIReply CreateIMEIReply(string imei)
        {
            WPIMEIReply message = null;

            message = new WPIMEIReply(imei);

            return message;
        }

        /// <summary>
        /// The height is passed through unchanged; no range check is made here.
        /// </summary>
        public WPSipHeightReply CreateSipHeightReply(int sipHeight)
        {
            WPSipHeightReply message = null;

            message = new WPSipHeightReply(sipHeight);

            return message;
        }

        public WPInternalGPSAvailableInquiry CreateInternalGPSAvailableInquiry()
        {
            WPInternalGPSAvailableInquiry message = null;

            message = new WPInternalGPSAvailableInquiry();

            return message;
        }

        public WPInternalGPSAvailableReply CreateInternalGPSAvailableReply(bool isAvailable)
        {
            WPInternalGPSAvailableReply message = null;

            message = new WPInternalGPSAvailableReply(isAvailable);

            return message;
        }

        public WPConnectInternalGPSInquiry CreateConnectInternalGPSInquiry()
        {
            WPConnectInternalGPSInquiry message = null;

            message = new WPConnectInternalGPSInquiry();

            return message;
        }

        public WPBluetoothDeviceListInquiry CreateBluetoothDeviceListInquiry()
        {
            WPBluetoothDeviceListInquiry message = null;

            message = new WPBluetoothDeviceListInquiry();

            return message;
        }

        public WPBluetoothDeviceListReply CreateBluetoothDeviceListReply()
        {
            WPBluetoothDeviceListReply message = null;

            message = new WPBluetoothDeviceListReply();

            return message;
        }

        /// <summary>
        /// The address string is passed through as given; its format is not checked here.
        /// </summary>
        public WPConnectBluetoothGPSInquiry CreateConnectBluetoothGPSInquiry(string deviceAddress)
        {
            WPConnectBluetoothGPSInquiry message = null;

            message = new WPConnectBluetoothGPSInquiry(deviceAddress);

            return message;
        }

        /// <summary>
        /// The array is stored by reference, so later writes by the caller show in the message.
        /// </summary>
        public WPGPSDataReply CreateGPSDataReply(byte[] rawGPSData)
        {
            WPGPSDataReply message = null;

            message = new WPGPSDataReply(rawGPSData);

            return message;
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
            WPSendSMSReply message = null;

            message = new WPSendSMSReply(isSent);

            return message;
        }

        public WPActivateBacklightInquiry CreateActivateBacklightInquiry()
        {
            WPActivateBacklightInquiry message = null;

            message = new WPActivateBacklightInquiry();

            return message;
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
            WPHTTPWebGatewayReply message = null;

            message = new WPHTTPWebGatewayReply(responseData);

            return message;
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
            WPSIPInquiry message = null;

            message = new WPSIPInquiry();

            return message;
        }

        public WPSIPReply CreateSIPReply(int sip)
        {
            WPSIPReply message = null;

            message = new WPSIPReply(sip);

            return message;
        }

        /// <summary>
        /// Unlike the other methods this builds the message directly; the result is the same.
        /// </summary>
        public WPShowHideSipReply CreateShowHideSipReply(int sipHeight)
        {
            WPShowHideSipReply message = new WPShowHideSipReply(sipHeight);

            return message;
        }

        public WPPlatformNameReply CreatePlatformNameReply(string name)
        {
            WPPlatformNameReply message = null;

            message = new WPPlatformNameReply(name);

            return message;
        }

        public WPExternalApiReply CreateExternalApiReply(string reply)
        {
            WPExternalApiReply message = null;

            message = new WPExternalApiReply(reply);

            return message;
        }

        public WPUtcOffsetReply CreateUtcOffsetReply(int offset)
        {
            WPUtcOffsetReply message = null;

            message = new WPUtcOffsetReply(offset);

            return message;
        }

        public WPUtcOffsetInquiry CreateUtcOffsetInquiry()
        {
            WPUtcOffsetInquiry message = null;

            message = new WPUtcOffsetInquiry();

            return message;
        }

        /// <summary>
        /// Ticks are passed on as they are, with no conversion to or from local time.
        /// </summary>
        public WPSystemTimeReply CreateSystemTimeReply(long ticks)
        {
            WPSystemTimeReply message = null;

            message = new WPSystemTimeReply(ticks);

            return message;
        }

        public WPSystemTimeInquiry CreateSystemTimeInquiry()
        {
            WPSystemTimeInquiry message = null;

            message = new WPSystemTimeInquiry();

            return message;
        }

        public WPPlatformNameInquiry CreatePlatformNameInquiry()
        {
            WPPlatformNameInquiry message = null;

            message = new WPPlatformNameInquiry();

            return message;
        }

        public WPShowSipInquiry CreateShowSipInquiry()
        {
            WPShowSipInquiry message = null;

            message = new WPShowSipInquiry();

            return message;
        }

        public WPHideSipInquiry CreateHideSipInquiry()
        {
            WPHideSipInquiry message = null;

            message = new WPHideSipInquiry();

            return message;
        }

        public WPExternalApiInquiry CreateExternalApiInquiry(string command)
        {
            WPExternalApiInquiry message = null;

            message = new WPExternalApiInquiry(command);

            return message;
        }

        internal WPSoundReply CreateSoundReply()
        {
            WPSoundReply message = null;

            message = new WPSoundReply();

            return message;
        }

        internal WPActivateBacklightReply CreateActivateBacklightReply()
        {
            WPActivateBacklightReply message = null;

            message = new WPActivateBacklightReply();

            return message;
        }
    }
}

using System;
using IxbeVio.Common;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Protocols.CalrifenProtocol
{
    /// <summary>
    /// Turns raw reply payloads into message objects; arrData may be larger than the payload, so
    /// bytesRead marks how much of it is valid.
    /// </summary>
    internal class WPClientParser
    {
        private WPCreator wpCreator;

        public WPClientParser()
        {
            wpCreator = new WPCreator();
        }

        public WPAppVersionReply ParseAppVersionReply(byte[] arrData, int bytesRead)
        {
            string appVersion = Convertion.ToUTF8String(arrData, bytesRead);

            return new WPAppVersionReply(appVersion);
        }

        public WPCellIDReply ParseCellIDReply(byte[] arrData, int bytesRead)
        {
            string cellID = Convertion.ToUTF8String(arrData, bytesRead);

            return new WPCellIDReply(cellID);
        }

        public WPIMEIReply ParseIMEIReply(byte[] arrData, int bytesRead)
        {
            string imei = Convertion.ToUTF8String(arrData, bytesRead);

            return new WPIMEIReply(imei);
        }

        public WPSipHeightReply ParseSipHeightReply(byte[] arrData, int bytesRead)
        {
            int sipHeight = Convertion.ToInt(arrData, bytesRead);

            return new WPSipHeightReply(sipHeight);
        }

        public WPInternalGPSAvailableReply ParseInternalGPSAvailableReply(byte[] arrData, int bytesRead)
        {
            WPInternalGPSAvailableReply message = null;

            // Only one byte is read, whatever bytesRead is; a value other than 0 or 1 leaves the
            // result null.
            int isAvailable = Convertion.ToInt(arrData, 1);

            if (isAvailable == 1)
            {
                message = new WPInternalGPSAvailableReply(true);
            }
            else if (isAvailable == 0)
            {
                message = new WPInternalGPSAvailableReply(false);
            }

            return message;
        }

        public WPBluetoothDeviceListReply ParseBluetoothDeviceListReply(byte[] arrData, int bytesRead)
        {
            WPBluetoothDeviceListReply message = null;

            // The payload is lines of "name;address" split by '\n'.
            string listString = Convertion.ToUTF8String(arrData, bytesRead);

            string[] list = listString.Split('\n');

            // Split always returns at least one element, so this branch always runs and an empty
            // payload gives an empty list, not null.
            if (list.Length > 0)
            {
                message = new WPBluetoothDeviceListReply();

                foreach (string element in list)
                {
                    string[] deviceInfo = element.Split(';');

                    // Lines without exactly one ';', such as the empty string after a trailing
                    // '\n' or a name holding ';', are dropped without notice.
                    if (deviceInfo.Length == 2)
                    {
                        message.AddDevice(deviceInfo[0], deviceInfo[1]);
                    }
                }
            }

            return message;
        }

        public WPGPSDataReply ParseGPSDataReply(byte[] arrData, int bytesRead)
        {
            // Copies only the valid bytes, so the message does not share or include the rest of
            // the receive buffer.
            byte[] data = new byte[bytesRead];
            Array.Copy(arrData, data, data.Length);

            return new WPGPSDataReply(data);
        }

        public WPSendSMSReply ParseSendSMSReply(byte[] arrData, int bytesRead)
        {
            WPSendSMSReply message = null;

            // Reads one byte; anything other than 0 or 1 returns null, so callers must handle a
            // null reply.
            int isSent = Convertion.ToInt(arrData, 1);

            if (isSent == 1)
            {
                message = new WPSendSMSReply(true);
            }
            else if (isSent == 0)
            {
                message = new WPSendSMSReply(false);
            }

            return message;
        }

        public WPHTTPWebGatewayReply ParseHTTPWebGatewayReply(byte[] arrData, int bytesRead)
        {
            byte[] data = new byte[bytesRead];
            Array.Copy(arrData, data, data.Length);

            return new WPHTTPWebGatewayReply(data);
        }

        public WPSIPReply ParseSIPReply(byte[] arrData, int bytesRead)
        {
            int sip = Convertion.ToInt(arrData, bytesRead);

            return new WPSIPReply(sip);
        }

        public WPShowHideSipReply ParseShowHideSipReply(byte[] arrData, int bytesRead)
        {
            int sipHeight = Convertion.ToInt(arrData,bytesRead);

            return new WPShowHideSipReply(sipHeight);
        }

        public WPPlatformNameReply ParsePlatformNameReply(byte[] arrData, int bytesRead)
        {
            string name = Convertion.ToUTF8String(arrData, bytesRead);

            return new WPPlatformNameReply(name);
        }

        public WPUtcOffsetReply ParseUtcOffsetReply(byte[] arrData, int bytesRead)
        {
            int offset = Convertion.ToInt(arrData, bytesRead);

            return new WPUtcOffsetReply(offset);
        }

        public WPSystemTimeReply ParseGetSystemTimeReply(byte[] arrData, int bytesRead)
        {
            // Reads from the start of the array and ignores bytesRead, so the buffer must hold at
            // least the bytes of a long.
            long ticks = Convertion.ToLong(arrData);

            return new WPSystemTimeReply(ticks);
        }

        public WPExternalApiReply ParseExternalApiReply(byte[] arrData, int bytesRead)
        {
            string reply = Convertion.ToUTF8String(arrData, bytesRead);

            return new WPExternalApiReply(reply);
        }

        public WPSoundReply ParseSoundReply()
        {
            return new WPSoundReply();
        }

        public WPActivateBacklightReply ParseActivateBacklightReply()
        {
            return new WPActivateBacklightReply();
        }
    }
}

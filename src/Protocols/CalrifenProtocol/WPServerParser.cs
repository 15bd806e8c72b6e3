using System;

using IxbeVio.Common;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Protocols.CalrifenProtocol
{
    /// <summary>
    /// The Calrifen Server Protocol parser.
    /// </summary>
    class WPServerParser
    {
        /// <summary>
        /// One creator serves every parse method, and the parser keeps no other state, so a single
        /// instance can parse any number of messages.
        /// </summary>
        private WPCreator wpCreator;

        public WPServerParser()
        {
            this.wpCreator = new WPCreator();
        }

        /// <returns>WPAppVersionInquiry</returns>
        public WPAppVersionInquiry ParseAppVersionInquiry()
        {
            return this.wpCreator.CreateAppVersionInquiry();
        }

        /// <returns>WPCellIDInquiry</returns>
        public WPCellIDInquiry ParseCellIDInquiry()
        {
            return this.wpCreator.CreateCellIDInquiry();
        }

        /// <returns>WPIMEIInquiry</returns>
        public WPIMEIInquiry ParseIMEIInquiry()
        {
            return this.wpCreator.CreateIMEIInquiry();
        }

        /// <returns>WPSipHeightInquiry</returns>
        public WPSipHeightInquiry ParseSipHeightInquiry()
        {
            return this.wpCreator.CreateSipHeightInquiry();
        }

        public WPInternalGPSAvailableInquiry ParseInternalGPSAvailableInquiry()
        {
            return this.wpCreator.CreateInternalGPSAvailableInquiry();
        }

        public WPConnectInternalGPSInquiry ParseConnectInternalGPSInquiry()
        {
            return this.wpCreator.CreateConnectInternalGPSInquiry();
        }

        public WPBluetoothDeviceListInquiry ParseBluetoothDeviceListInquiry()
        {
            return this.wpCreator.CreateBluetoothDeviceListInquiry();
        }

        public WPConnectBluetoothGPSInquiry ParseConnectBluetoothGPSInquiry(
                byte[] arrData,
                int bytesRead)
        {
            int size;
            string deviceAddress;

            // Wire layout: byte 0 is the type, bytes 1 to 4 hold the payload length, and the
            // payload starts at offset 5. A negative result means the length field or the payload
            // it announces does not fit inside the received bytes.
            size = ReadSize(arrData, bytesRead, 1);
            if (size < 0)
            {
                Log.WriteErrorToMainLog(this.ToString(),
                    "ParseConnectBluetoothGPSInquiry()",
                    "Could not parse WPConnectBluetoothGPSInquiry " +
                    "message: invalid length field");

                return null;
            }
            // Offset 5 skips the type byte and the four length bytes.
            deviceAddress = Convertion.ToUTF8String(arrData, 5, size);

            return this.wpCreator.CreateConnectBluetoothGPSInquiry(
                deviceAddress);
        }

        public WPMessageBase ParseSendSMSInquiry(byte[] arrData,
            int bytesRead)
        {
            int size;
            string payload;
            string destination, port, messageBody;
            int udhPort;

            try
            {
                // The payload is text shaped as "destination:port;body", for example
                // "12345:5000;hi".
                size = ReadSize(arrData, bytesRead, 1);
                if (size < 0)
                {
                    Log.WriteErrorToMainLog(this.ToString(),
                        "ParseSendSMSInquiry()",
                        "Could not parse WPSendSMSInquiry " +
                        "message: invalid length field");

                    return null;
                }
                payload = Convertion.ToUTF8String(arrData, 5, size);

                // If ':' or ';' is missing, IndexOf gives -1 and Substring throws. The outer catch
                // logs this and returns null.
                destination = payload.Substring(0, payload.IndexOf(":"));

                port = payload.Substring(payload.IndexOf(":")+1,
                    payload.IndexOf(";")-payload.IndexOf(":")-1);

                // Only the first ':' and the first ';' split the text, so the body may itself
                // contain either character.
                messageBody = payload.Substring(payload.IndexOf(";")+1);
                
                udhPort = 0;

                // A port that is empty or not numeric gets its own log entry quoting the text, and
                // the method returns null.
                try
                {
                    udhPort = Int32.Parse(port);
                }
                catch (Exception e)
                {
                    string str;
                    str = "Could not parse WPSendSMSInquiry " +
                        "message because of bad port number " +
                        "(\"" + port + "\"): " + e.ToString();

                    Log.WriteErrorToMainLog(this.ToString(),
                        "ParseSendSMSInquiry()", str);

                    return null;
                }


                return this.wpCreator.CreateSendSMSInquiry(destination,
                    udhPort, messageBody);
            }
            catch (Exception e)
            {
                string str;
                str = "Could not parse WPSendSMSInquiry " +
                    "message: " + e.ToString();

                Log.WriteErrorToMainLog(this.ToString(),
                    "ParseSendSMSInquiry()", str);

                return null;
            }
        }

        /// <returns>WPActivateBacklightInquiry</returns>
        public WPActivateBacklightInquiry ParseActivateBacklightInquiry()
        {
            return this.wpCreator.CreateActivateBacklightInquiry();
        }

        public WPMessageBase ParseHTTPWebGatewayInquiry(byte[] arrData,
            int bytesRead)
        {
            int urlSize;
            byte[] urlArray;

            int headerIndex;
            int headerSize;
            byte[] headerArray;

            string header;

            try
            {
                // Sätter upp URL delen av meddelandet
                //
                urlSize = ReadSize(arrData, bytesRead, 1);
                // Layout is type byte, 4-byte URL length, URL, 4-byte header length, header. A
                // 10-byte URL fills offsets 5 to 14, the header length sits at 15 to 18, and the
                // header starts at 19.
                if (urlSize < 0)
                {
                    Log.WriteErrorToMainLog(this.ToString(),
                        "ParseHTTPWebGatewayInquiry()",
                        "Could not parse WPHTTPWebGatewayInquiry " +
                        "message: invalid URL length field");

                    return null;
                }
                // The URL stays as raw bytes; only the header is decoded as UTF-8.
                urlArray = new byte[urlSize];
                Array.Copy(arrData, 5, urlArray, 0, urlArray.Length);

                // Sätter upp HEADER delen av meddelandet
                //
                headerIndex = 5 + urlSize;
                // headerIndex points just past the URL, where the header's own length field
                // begins.
                headerSize = ReadSize(arrData, bytesRead, headerIndex);
                if (headerSize < 0)
                {
                    Log.WriteErrorToMainLog(this.ToString(),
                        "ParseHTTPWebGatewayInquiry()",
                        "Could not parse WPHTTPWebGatewayInquiry " +
                        "message: invalid header length field");

                    return null;
                }
                headerArray = new byte[headerSize];
                // Adding 4 skips the header length field.
                Array.Copy(arrData, headerIndex + 4, headerArray, 0, headerSize);

                // Konverterar HEADER delen till en sträng
                //
                header = Convertion.ToUTF8String(headerArray);

                return this.wpCreator.CreateHTTPWebGatewayInquiry(header,
                    urlArray);
            }
            catch (Exception e)
            {
                string str;
                str = "Could not parse WPHTTPWebGatewayInquiry " +
                    "message: " + e.ToString();

                Log.WriteErrorToMainLog(this.ToString(),
                    "ParseHTTPWebGatewayInquiry()", str);

                return null;
            }
        }

        public WPMessageBase ParseSoundInquiry(byte[] arrData, int bytesRead)
        {
            int size;
            string sound;

            size = ReadSize(arrData, bytesRead, 1);
            if (size < 0)
            {
                Log.WriteErrorToMainLog(this.ToString(),
                    "ParseSoundInquiry()",
                    "Could not parse WPSoundInquiry " +
                    "message: invalid length field");

                return null;
            }
            sound = Convertion.ToUTF8String(arrData, 5, size);
            
            // Every sound request parsed here passes 7 as the second argument, whatever the
            // message contains.
            return this.wpCreator.CreateSoundInquiry(sound, 7);
        }

        /// <returns>WPUtcOffsetInquiry</returns>
        public WPUtcOffsetInquiry ParseUtcOffsetInquiry()
        {
            return this.wpCreator.CreateUtcOffsetInquiry();
        }

        /// <returns>WPSystemTimeInquiry</returns>
        public WPSystemTimeInquiry ParseSystemTimeInquiry()
        {
            return this.wpCreator.CreateSystemTimeInquiry();
        }

        public WPMessageBase ParseSIPInquiry()
        {
            return this.wpCreator.CreateSIPInquiry();
        }

        /// <returns>WPMessageBase</returns>
        public WPMessageBase ParsePlatformNameInquiry()
        {
            return this.wpCreator.CreatePlatformNameInquiry();
        }

        /// <returns>WPShowSipInquiry</returns>
        public WPShowSipInquiry ParseShowSipInquiry()
        {
            return this.wpCreator.CreateShowSipInquiry();
        }

        /// <returns>WPHideSipInquiry</returns>
        public WPHideSipInquiry ParseHideSipInquiry()
        {
            return this.wpCreator.CreateHideSipInquiry();
        }

        public WPExternalApiInquiry ParseExternalApiInquiry(byte[] arrData,
            int bytesRead)
        {
            string command;
            // Unlike the other parsers, no length field is read; the command is built from arrData
            // and bytesRead alone.
            command = Convertion.ToUTF8String(arrData, bytesRead);
            
            return this.wpCreator.CreateExternalApiInquiry(command);
        }

        /// <summary>
        /// True when the range [offset, offset + count) lies within the first min(bytesRead,
        /// arrData.Length) bytes. The test checks count &lt;= length - offset only after offset
        /// &lt;= length holds, so a huge count read from the wire cannot overflow. With length 10
        /// and offset 6, a count of 4 passes and a count of 5 fails.
        /// </summary>
        private static bool IsInMessage(byte[] arrData, int bytesRead,
            int offset, int count)
        {
            int length = Math.Min(bytesRead, arrData.Length);
            return offset >= 0 && count >= 0 && offset <= length &&
                count <= length - offset;
        }

        /// <summary>
        /// Returns the 4-byte length stored at offset, or -1 when either the field or the payload
        /// it announces falls outside the message. A negative stored length also gives -1, because
        /// count must be zero or more.
        /// </summary>
        private static int ReadSize(byte[] arrData, int bytesRead, int offset)
        {
            if (!IsInMessage(arrData, bytesRead, offset, 4))
            {
                return -1;
            }

            // Byte order is whatever Convertion.GetSize uses; it must match the order the sender
            // wrote.
            int size = Convertion.GetSize(arrData, offset);
            return IsInMessage(arrData, bytesRead, offset + 4, size) ?
                size : -1;
        }
    }
}

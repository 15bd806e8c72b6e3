using System.Collections.Generic;
using System.Text;
using IxbeVio.Common;

namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// Serialized as "name;address\n" per device, the same form ParseBluetoothDeviceListReply
    /// reads.
    /// </summary>
    internal class WPBluetoothDeviceListReply : WPMessageBase
    {
        private List<WPBluetoothDevice> devices;

        public List<WPBluetoothDevice> Devices
        {
            get
            {
                return devices;
            }
        }

        public WPBluetoothDeviceListReply()
        {
            messageType = WPMessageTypes.BluetoothDeviceListReply;
            devices = new List<WPBluetoothDevice>();
        }

        public void AddDevice(string deviceName, string deviceAddress)
        {
            devices.Add(new WPBluetoothDevice(deviceName, deviceAddress));
        }

        public override byte[] ToByteMessage()
        {
            StringBuilder messageString = new StringBuilder();

            foreach (WPBluetoothDevice element in devices)
            {
                // A name or address holding ';' or '\n' would break the parse on the other side,
                // since nothing is escaped here.
                messageString.Append(element.Name + ";" + element.Address + "\n");
            }

            return Convertion.ToByteArray(messageString.ToString());
        }

        /// <summary>
        /// Name and address are fixed when built; no setters.
        /// </summary>
        internal class WPBluetoothDevice
        {
            private string name;
            private string address;

            public string Name
            {
                get
                {
                    return name;
                }
            }

            public string Address
            {
                get
                {
                    return address;
                }
            }

            public WPBluetoothDevice(string name, string address)
            {
                this.name = name;
                this.address = address;
            }
        }
    }
}

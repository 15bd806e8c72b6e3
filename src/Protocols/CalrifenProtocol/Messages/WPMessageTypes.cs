namespace IxbeVio.Protocols.CalrifenProtocol.Messages
{
    /// <summary>
    /// <para>
    ///     The type of each Calrifen Protocol message.
    /// </para>
    /// </summary>
    internal enum WPMessageTypes
    {
        /// <summary>
        /// No values are given, so members are numbered from 0 in this order; inserting or moving
        /// one renumbers every member after it. The names also reach log and system messages
        /// through ToString.
        /// </summary>
        NotAsigned,
        IncompleteMessage,
        AppVersionInquiry,
        AppVersionReply,
        InternalGPSAvailableInquiry,
        InternalGPSAvailableReply,
        ConnectInternalGPSInquiry,
        BluetoothDeviceListInquiry,
        BluetoothDeviceListReply,
        ConnectBluetoothGPSInquiry,
        GPSDataReply,
        SendSMSInquiry,
        SendSMSReply,
        ActivateBacklightInquiry,
        ActivateBacklightReply,
        HTTPWebGatewayInquiry,
        HTTPWebGatewayReply,
        SoundInquiry,
        SoundReply,
        SIPInquiry,
        SIPReply,
        UtcOffsetInquiry,
        UtcOffsetReply,
        PlatformNameInquiry,
        PlatformNameReply,
        SystemTimeInquiry,
        SystemTimeReply,
        ShowSipInquiry,
        HideSipInquiry,
        ShowHideSipReply,
        SipHeightInquiry,
        SipHeightReply,
        ExternalApiInquiry,
        ExternalApiReply,
        IMEIInquiry,
        IMEIReply,
        CellIDInquiry,
        CellIDReply
    }
}

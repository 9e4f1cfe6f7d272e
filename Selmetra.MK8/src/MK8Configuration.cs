namespace Selmetra.MK8
{
    using System;

    /// <summary>
    /// Device-wide settings, one per bit from 1 to 4096, so the thirteen options sit in the low
    /// thirteen bits and combine with OR; e.g. UsbIsLogger | UsbHasDisplay is 3.
    /// </summary>
    [Flags]
    public enum MK8Configuration
    {
        UsbIsLogger = 1,
        UsbHasDisplay = 2,
        UsbHasTransmitter = 4,
        UsbWrapLogMemory = 8,
        UsbLedEnable = 16,
        UsbTxOnAlarmContact = 32,
        UsbLogOnAlarmContact = 64,
        UsbChargePumpDisabled = 128,
        UsbCalibrationMode = 256,
        UsbCalibrationDisableTx = 512,
        UsbSendBatteryAsStatus = 1024,
        UsbSendSerialAsStatus = 2048,
        UsbLegacyStatus = 4096
    }
}

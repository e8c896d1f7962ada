namespace BatteryTester_BT2400HD.DeviceCommand
{
    /// <summary>What the connected tester can do.</summary>
    public enum DEVICE_TYPE
    {
        UNKNOWN_DEVICE,
        BOOTLOAD_ONLY,
        READWRITE,
        READ
    }

    /// <summary>The command whose answer the serial port is waiting for.</summary>
    public enum COMMAND_TYPE
    {
        COMMAND_TYPE_GET_ERROR,
        COMMAND_TYPE_GET_DATA,
        COMMAND_TYPE_GET_STATUS,
        COMMAND_TYPE_ERASE_DATA
    }
}

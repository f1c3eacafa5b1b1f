namespace WinProtocol.Utils
{
    /// <summary>
    /// WMI classes, each member named after its class for "select * from " queries.
    /// </summary>
    public enum HardwareEnum
    {
        Win32_PnPEntity
    }
}

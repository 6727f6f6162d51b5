namespace LormeLix
{
    /// <summary>
    /// A device's status number as the display sends it; the device list is grouped by it.
    /// </summary>
    public enum Status
    {
        Accept,
        Consider,
    }
}

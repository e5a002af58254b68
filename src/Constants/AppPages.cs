namespace SYSAREN.Mobile.Constants
{
    /// <summary>
    /// The page an attachments panel belongs to.
    /// </summary>
    public enum AppPages
    {
        Profile,
        Shipment
    }
}

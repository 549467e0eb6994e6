namespace connect_kiosk.Forms
{
    /// <summary>The pages of the kiosk rotation, in the order they play. The dashboard comes first.</summary>
    internal enum KioskPage
    {
        Dashboard,
        Graph,
        Signage
    }
}

namespace GARMEREL.Response.HardwareShims.Easirespond.Device.Events
{
    /// <summary>
    /// The buttons on a handset, by the byte the receiver reports for each.
    /// </summary>
    public enum HardwareButton : byte
    {
        CentreLogo = 0,
        BlueCircle = 1,
        OrangeSquare = 2,
        PurpleTriangle = 3,
        RedStar = 4,
        YellowHexagon = 5,
        GreenDiamond = 6,
    }
}

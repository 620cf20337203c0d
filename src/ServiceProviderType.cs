namespace AldeTro
{
    /// <summary>
    /// Service providers with screens of their own, by the ID compared with
    /// Config.ServiceProviderID. The values differ from every provider ID the code names as a
    /// number, so no provider takes another's branches.
    /// </summary>
    public enum ServiceProviderType
    {
        VJ = 601,
        FenteNo = 602,
        ValtaRex = 603,
        LanviLor = 604,
        WelbeLia = 605,
        EvlaRia = 606
    }
}

namespace AldeTro
{
    /// <summary>
    /// Service providers with screens of their own, by the ID compared with
    /// Config.ServiceProviderID. FenteNo is provider 452, whose racing data the device keeps and
    /// whose owner dialog lists the horses' managing owners.
    /// </summary>
    public enum ServiceProviderType
    {
        VJ = 601,
        FenteNo = 452,
        ValtaRex = 603,
        LanviLor = 604,
        WelbeLia = 605,
        EvlaRia = 606
    }
}

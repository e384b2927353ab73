/*
 * The values an OutputModule column can hold; the Type of a row of CWirelessManager.GetOutputModuleSettings.
 */
namespace EVVETIA.Eplex.PCMU.BLayer
{
    public enum OutputModuleTypes
    {
        TransactionType = 1,
        TimeStamp,
        DeviceID,
        DeviceNumber,
        DeviceName,
        PanelID,
        PanelName,
        SiteID,
        SiteCustomID,
        SiteName,
        CredentialID,
        CredentialNumber,
        PersonID,
        PersonCustomID,
        GivenName,
        Surname,
        Email
    }
}

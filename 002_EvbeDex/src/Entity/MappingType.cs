namespace EvbeDex.Entity
{
    /// <summary>
    /// The Type column of a mapping's row on the Config sheet.
    /// </summary>
    public enum MappingType
    {
        SubscribedSheet = ConfigEntry.SUBSCRIBED_SHEET,
        LinkedSheet = ConfigEntry.LINKED_SHEET,
        SyncedSheet = ConfigEntry.SYNCED_SHEET,
        Book = ConfigEntry.OPENED_WORKBOOK,
        SyncedRegion = ConfigEntry.SYNCED_REGION
    }
}

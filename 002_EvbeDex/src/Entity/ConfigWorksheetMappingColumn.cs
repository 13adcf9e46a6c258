namespace EvbeDex.Entity
{
    /// <summary>
    /// The columns of a mapping's row on the Config sheet, as ExcelService.AddEntryOnConfigSheet
    /// and UpdateConfig write them.
    /// </summary>
    public enum ConfigWorksheetMappingColumn
    {
        Description = 1,
        RegionTopRow = 2,
        RegionTopCol = 3,
        RegionBottomRow = 4,
        RegionBottomCol = 5,
        EditGridBookId = 6,
        EditGridSheetId = 7,
        Name = 10,
        Disabled = 11,
        Deleted = 12,
        Type = 13,
        Visible = 14
    }
}

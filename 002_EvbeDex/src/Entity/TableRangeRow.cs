namespace EvbeDex.Entity
{
    /// <summary>
    /// What is read from a Config sheet cell: its shown content, or the formula it refers by.
    /// </summary>
    public enum TableRangeRow
    {
        Reference = ExcelService.FORMULA,
        Content = ExcelService.TEXT
    }
}

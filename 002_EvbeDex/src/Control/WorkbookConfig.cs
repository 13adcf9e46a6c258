namespace EvbeDex.Control
{
    /// <summary>
    /// Configuration of a workbook; InitializingForm only declares a field of it.
    /// </summary>
    public class WorkbookConfig
    {
    }
}

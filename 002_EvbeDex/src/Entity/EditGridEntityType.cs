namespace EvbeDex.Entity
{
    /// <summary>
    /// What OpenEditGridFileDialog is opened to pick, given as its open mode: a worksheet to
    /// synchronise with needs read-write access.
    /// </summary>
    public class EditGridEntityType
    {
        public const int WORKSHEET = OpenEditGridFileDialog.READ_WRITE_MODE;
    }
}

namespace RenleTec.API.Client
{
    /// <summary>
    /// A cell or a range of cells, written by ToString as the service takes it.
    /// </summary>
    public abstract class CellRef
    {
        public abstract override string ToString();
    }
}

namespace Norneno.SyncSide
{
    /// <summary>
    /// A lab system that the plug-in reads and changes; StarLimsDataAccess is the one there is.
    /// </summary>
    public interface IDataAccess
    {
    }
}

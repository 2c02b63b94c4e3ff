namespace DorreVex
{
    /// <summary>
    /// Simple class for serializing areas between the server and clients.
    /// </summary>
    public class AreaDetails : EntityDetails
    {
        #region Property fields
        private bool _armed;
        #endregion

        public AreaDetails() : base() { }

        public AreaDetails(long id, string name, bool armed, long rowVersion) : base(id, name, rowVersion)
        {
            Armed = armed;
        }

        public bool Armed { get => _armed; set => _armed = value; }
    }
}

namespace DorreVex
{
    /// <summary>
    /// Simple class for serializing doors between the server and clients.
    /// </summary>
    public class DoorDetails : EntityDetails
    {
        #region Property fields
        private bool _locked;
        #endregion

        public DoorDetails() : base() { }

        public DoorDetails(long id, string name, bool locked, long rowVersion) : base(id, name, rowVersion)
        {
            Locked = locked;
        }

        public bool Locked { get => _locked; set => _locked = value; }
    }
}

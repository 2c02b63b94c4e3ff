namespace DorreVex
{
    /// <summary>
    /// Simple class for serializing controllers between the server and clients.
    /// </summary>
    public class ControllerDetails : EntityDetails
    {
        public ControllerDetails() : base() { }

        public ControllerDetails(long id, string name, long rowVersion) : base(id, name, rowVersion) { }
    }
}

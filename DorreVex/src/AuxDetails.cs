namespace DorreVex
{
    /// <summary>
    /// Simple class for serializing the outputs of the door hardware and attributes between AXM and clients.
    /// </summary>
    public class AuxDetails : EntityDetails
    {
        #region Property fields
        private bool _on;
        #endregion

        public AuxDetails() : base() { }

        /// <summary>
        /// Id, name and row version are handed to the base class; only the On state is held here.
        /// </summary>
        public AuxDetails(long id, string name, bool on, long rowVersion) : base(id, name, rowVersion)
        {
            On = on;
        }

        public bool On { get => _on; set => _on = value; }
    }
}

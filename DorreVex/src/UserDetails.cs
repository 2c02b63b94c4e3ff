namespace DorreVex
{
    /// <summary>
    /// Simple class for serializing users between the server and clients; the photo is only sent
    /// when user details are allowed and asked for.
    /// </summary>
    public class UserDetails : EntityDetails
    {
        #region Property fields
        private byte[] _photo;
        #endregion

        public UserDetails() : base() { }

        public UserDetails(long id, string name, byte[] photo, long rowVersion) : base(id, name, rowVersion)
        {
            Photo = photo;
        }

        public byte[] Photo { get => _photo; set => _photo = value; }
    }
}

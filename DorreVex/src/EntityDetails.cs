/*
 * Carries the id, name and row version that every entity detail shares; subclasses add their own
 * state and pass these three through the three-argument constructor.
 */
namespace DorreVex
{
    /// <summary>
    /// Base of the entity classes serialized between the server and clients.
    /// </summary>
    public class EntityDetails
    {
        #region Property fields
        private long _id;
        private string _name;
        private long _rowVersion;
        #endregion

        /// <summary>
        /// Leaves Id and RowVersion at zero and Name null until the setters fill them.
        /// </summary>
        public EntityDetails() { }

        public EntityDetails(long id, string name, long rowVersion)
        {
            Id = id;
            Name = name;
            RowVersion = rowVersion;
        }

        public long Id { get => _id; set => _id = value; }

        public string Name { get => _name; set => _name = value; }

        public long RowVersion { get => _rowVersion; set => _rowVersion = value; }
    }
}

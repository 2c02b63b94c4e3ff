namespace DorreVex
{
    /// <summary>
    /// Base of every message exchanged between the server and clients; <see cref="Type"/> tells
    /// the receiver which kind it holds.
    /// </summary>
    public class DataContainer
    {
        protected DataContainer(DataType type)
        {
            Type = type;
        }

        public DataType Type { get; }
    }
}

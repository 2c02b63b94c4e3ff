using System.Collections.Generic;
using System.Linq;

namespace DorreVex
{
    /// <summary>
    /// Review pushed by the server to a client that asked for events.
    /// </summary>
    public class EventData : DataContainer
    {
        public EventData() : base(DataType.Event) { }

        public List<ReviewDetails> Review { get; set; }
    }

    public static class EventDataExtensions
    {
        public static EventData ToDataContainer(this IEnumerable<ReviewDetails> review) => new EventData { Review = review.ToList() };
    }
}

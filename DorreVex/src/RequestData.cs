using System;

namespace DorreVex
{
    /// <summary>
    /// A request from a client; the response carries the same <see cref="CorrelationId"/>.
    /// </summary>
    public class RequestData : DataContainer
    {
        public RequestData() : base(DataType.Request) { }

        public RequestData(RequestType requestType) : this()
        {
            RequestType = requestType;
        }

        public RequestType RequestType { get; set; }

        public Guid CorrelationId { get; set; } = Guid.NewGuid();
    }

    /// <summary>
    /// Asks for a page of entities, starting at <see cref="StartIndex"/>.
    /// </summary>
    public class QueryRequestData : RequestData
    {
        public QueryRequestData() : base(RequestType.Query) { }

        public QueryType QueryType { get; set; }

        public int StartIndex { get; set; }

        public bool IncludeUserDetails { get; set; }
    }

    /// <summary>
    /// Asks for one entity by its id.
    /// </summary>
    public class SingleEntityQueryRequestData : RequestData
    {
        public SingleEntityQueryRequestData() : base(RequestType.SingleEntityQuery) { }

        public QueryType QueryType { get; set; }

        public long EntityId { get; set; }

        public bool IncludeUserDetails { get; set; }
    }

    /// <summary>
    /// Asks the server to perform a control on one entity.
    /// </summary>
    public class ControlRequestData : RequestData
    {
        public ControlRequestData() : base(RequestType.Control) { }

        public ControlType ControlType { get; set; }

        public long EntityId { get; set; }
    }
}

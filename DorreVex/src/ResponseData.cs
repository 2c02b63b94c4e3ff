/*
 * Carries the server's reply to a request: either a page of entities with a flag for whether more
 * follow, or a result code with optional text. Both constructors copy the request's correlation
 * id, by which the client pairs the reply with its request.
 */
using System;
using System.Collections.Generic;

namespace DorreVex
{
    /// <summary>
    /// The server's answer to a <see cref="RequestData"/>, with the request's correlation id.
    /// </summary>
    public class ResponseData : DataContainer
    {
        public ResponseData() : base(DataType.Response) { }

        public ResponseData(IEnumerable<EntityDetails> entities, bool moreEntities, Guid correlationId) : this()
        {
            Entities = entities;
            MoreEntities = moreEntities;
            CorrelationId = correlationId;
        }

        public ResponseData(string result, RequestResult responseResult, Guid correlationId) : this()
        {
            Result = result;
            ResponseResult = responseResult;
            CorrelationId = correlationId;
        }

        /// <summary>
        /// Result is null, Entities null and MoreEntities false.
        /// </summary>
        public static ResponseData Success(Guid correlationId) => new ResponseData(null, RequestResult.Success, correlationId);

        public RequestResult ResponseResult { get; set; }

        public string Result { get; set; }

        public IEnumerable<EntityDetails> Entities { get; set; }

        public bool MoreEntities { get; set; }

        public Guid CorrelationId { get; set; }
    }
}

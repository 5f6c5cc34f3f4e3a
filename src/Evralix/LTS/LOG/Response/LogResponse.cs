/*
 * Defines the reply shapes the client reads from JSON, each property bound to the name given in
 * its JsonProperty attribute. There is a token reply, and cursor and pull-log replies with request
 * id, status, message, error and a typed returnObj. Two put replies carry status, message and
 * error, and one holder carries success, status and body. Several reply types also offer
 * constructors that set a chosen subset of fields. The Print methods write the fields as one
 * console line, and a null string field prints as empty text.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Evralix.LTS.LOG.Response
{
    public class ApiResponse
    {
        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }
        [JsonProperty("returnObj")]
        public TokenInfo ReturnObj { get; set; }
    }
    public class TokenInfo
    {
        [JsonProperty("token")]
        public string Token { get; set; }
        [JsonProperty("expireTime")]
        public long ExpireTime { get; set; }
    }
    public class GetCursorResponse
    {
        [JsonProperty("requestId")]
        public string RequestId { set; get; }

        [JsonProperty("statusCode")]
        public string StatusCode { set; get; }

        [JsonProperty("message")]
        public string Message { set; get; }

        [JsonProperty("error")]
        public string Error { set; get; }

        /// <summary>
        /// This is a long, so the cursor comes as a bare number in returnObj, and an unset value
        /// reads 0.
        /// </summary>
        [JsonProperty("returnObj")]
        public long ReturnObj { set; get; }
        public GetCursorResponse()
        {
        }

        public GetCursorResponse(string statusCode, string message, string error)
        {
            StatusCode = statusCode;
            Message = message;
            Error = error;
        }

        public GetCursorResponse(string requestId, string statusCode, string message, string error)
        {
            RequestId = requestId;
            StatusCode = statusCode;
            Message = message;
            Error = error;
        }

        /// <summary>
        /// Takes an int that widens to long, so a cursor beyond int range must go through the
        /// five-argument overload.
        /// </summary>
        public GetCursorResponse(string requestId, string statusCode, int returnObj)
        {
            RequestId = requestId;
            StatusCode = statusCode;
            ReturnObj = returnObj;
        }

        public GetCursorResponse(string requestId, string statusCode, string message, string error, long returnObj)
        {
            RequestId = requestId;
            StatusCode = statusCode;
            Message = message;
            Error = error;
            ReturnObj = returnObj;
        }

        public void Print()
        {
            // Null strings concatenate as empty text and ReturnObj is a long, so this line prints
            // even for a reply with only a status set.
            Console.WriteLine("Response:"+ "  requestId:" + RequestId + ",  statusCode:" + StatusCode + " ,  message:" + Message + " ,  errorCode:" + Error + " ,  returnObj:" + ReturnObj.ToString());
        }
    }

    public class IResponse
    {
        /// <summary>
        /// The property names carry a leading underscore but the JSON names do not, so only the
        /// attribute links them.
        /// </summary>
        [JsonProperty("IsSuccess")]
        public Boolean _IsSuccess { get; set; }

        [JsonProperty("StatusCode")]
        public string _StatusCode { get; set; }

        [JsonProperty("Body")]
        public string _Body { get; set; }

        /// <summary>
        /// With no parameterless constructor, Newtonsoft.Json builds this type through this one. It
        /// matches isSuccess, statusCode and body to the JSON names IsSuccess, StatusCode and Body
        /// without regard to case.
        /// </summary>
        public IResponse(Boolean isSuccess, string statusCode, string body)
        {
            _IsSuccess = isSuccess;
            _StatusCode = statusCode;
            _Body = body;
        }
    }

    public class PullLogsResponse
    {
        [JsonProperty("requestId")]
        public string RequestId { set; get; }

        [JsonProperty("statusCode")]
        public string StatusCode { set; get; }

        [JsonProperty("message")]
        public string Message { set; get; }

        [JsonProperty("error")]
        public string Error { set; get; }

        [JsonProperty("returnObj")]
        public PullLogsReturnObj ReturnObj { set; get; }
        public PullLogsResponse()
        {
        }

        public PullLogsResponse(string statusCode, string message, string error)
        {
            StatusCode = statusCode;
            Message = message;
            Error = error;
        }

        public PullLogsResponse(string requestId, string statusCode, string message, string error)
        {
            RequestId = requestId;
            StatusCode = statusCode;
            Message = message;
            Error = error;
        }

        public PullLogsResponse(string requestId, string statusCode, PullLogsReturnObj returnObj)
        {
            RequestId = requestId;
            StatusCode = statusCode;
            ReturnObj = returnObj;
        }

        public PullLogsResponse(string requestId, string statusCode, string message, string error, PullLogsReturnObj returnObj)
        {
            RequestId = requestId;
            StatusCode = statusCode;
            Message = message;
            Error = error;
            ReturnObj = returnObj;
        }

        public void Print()
        {
            // SerializeObject turns a missing ReturnObj into the text null, so an error reply
            // prints "returnObj:null".
            Console.WriteLine("Response:" + "  requestId:" + RequestId + ",  statusCode:" + StatusCode + " ,  message:" + Message + " ,  errorCode:" + Error + " ,  returnObj:" + JsonConvert.SerializeObject(ReturnObj));
        }
    }
    public class PullLogsReturnObj
    {
        [JsonProperty("status")]
        public string Status { set; get; }

        [JsonProperty("cursor")]
        public long Cursor { set; get; }

        [JsonProperty("next")]
        public long Next { set; get; }

        /// <summary>
        /// Each row maps field names to values typed as object. Newtonsoft.Json fills those with
        /// primitives for plain JSON values and JToken objects for nested ones.
        /// </summary>
        [JsonProperty("rows")]
        public List<Dictionary<string,Object>> Rows { set; get; }
        public PullLogsReturnObj()
        {
        }

        public PullLogsReturnObj(string status, long cursor, long next, List<Dictionary<string, Object>> rows)
        {
            Status = status;
            Cursor = cursor;
            Next = next;
            Rows = rows;
        }
        /// <summary>
        /// Prints the return object alone, yet its line still starts with "Response:".
        /// </summary>
        public void Print()
        {
            Console.WriteLine("Response:"+ "  status:" + Status + " ,  cursor:" + Cursor.ToString() + " ,  next:" + Next.ToString() + " ,  rows:" + JsonConvert.SerializeObject(Rows));
        }
    }

    /// <summary>
    /// Carries the same three JSON fields as PutLogsResponse, without its constructors or Print.
    /// </summary>
    public class PutResponse
    {
        [JsonProperty("statusCode")]
        public string StatusCode { set; get; }

        [JsonProperty("message")]
        public string Message { set; get; }

        [JsonProperty("error")]
        public string Error { set; get; }
    }

    public class PutLogsResponse
    {
        [JsonProperty("statusCode")]
        public string StatusCode{ set; get; }

        [JsonProperty("message")]
        public string Message { set; get; }

        [JsonProperty("error")]
        public string Error { set; get; }
        public PutLogsResponse()
        { }
        /// <summary>
        /// The errorCode argument is stored in Error, which maps to the JSON name error.
        /// </summary>
        public PutLogsResponse(string statusCode, string message, string errorCode)
        {
            this.StatusCode = statusCode;
            this.Message = message;
            this.Error = errorCode;
        }

        public void Print()
        {
            Console.WriteLine("Response:" + "  statusCode:" + StatusCode + " ,  message:" + Message + " ,  errorCode:" + Error);
        }
    }

}

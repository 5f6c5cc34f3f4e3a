/*
 * Exception that carries a service status code and an error code beside the message, with text
 * output that puts both codes first.
 */
using System;


namespace Evralix.LTS.LOG
{
    public class LogException : ApplicationException
    {
        /// <summary>
        /// Stays "-1" when a constructor without a statusCode argument is used, so such exceptions
        /// report -1.
        /// </summary>
        private string _statusCode = "-1";
        private string _errorCode;

        public string ErrorCode
        {
            get { return this._errorCode; }
        }

        public string StatusCode
        {
            get { return this._statusCode; }
        }

        public LogException(string code, string message) : base(message)
        {
            this._errorCode = code;
        }

        public LogException(string statusCode, string code, string message) : base(message)
        {
            this._statusCode = statusCode;
            this._errorCode = code;
        }

        public LogException(string statusCode, string code, string message, Exception innerException) : base(message, innerException)
        {
            this._statusCode = statusCode;
            this._errorCode = code;
        }

        public LogException(string code, string message, Exception innerException) : base(message, innerException)
        {
            this._errorCode = code;
        }

        /// <summary>
        /// Replaces the base format, so the result holds the codes and message but no stack trace
        /// or inner exception.
        /// </summary>
        public override string ToString()
        {
            String str = "StatusCode: {0}, ErrorCode: {1}, Message : {2}";
            return String.Format(str, this._statusCode, this._errorCode, this.Message);
        }

        /// <summary>
        /// Writes to the console rather than returning text. The inner exception is formatted
        /// through its ToString, and its slot is left empty when there is none.
        /// </summary>
        public void Print()
        {
            String str = "StatusCode: {0}, ErrorCode: {1}, Message : {2}     {3}";
            Console.WriteLine(String.Format(str, this._statusCode, this._errorCode, this.Message, this.InnerException));
        }
    }
}

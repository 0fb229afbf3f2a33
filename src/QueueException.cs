/*
 * Exception types that carry the text of a caught queue or general exception together with a
 * numeric code from MessageQueueExceptionType, so callers can tell read failures from write
 * failures by type and the failure source by code.
 */
using System;
using System.Messaging;
using System.Xml.Serialization;

namespace PaymentGateway.QueueReaderWriter
{
    public class QueueWriteException : Exception
    {
        private string strErrorMessage;
        private int iErrorCode;

        public QueueWriteException(string strpErrorMessage, MessageQueueExceptionType mqExceptionType)
        {
            strErrorMessage = strpErrorMessage;
            // Stores the enum's underlying value, so ErrorCode reads -1 for a queue error and -2
            // for any other exception.
            iErrorCode = (int)mqExceptionType;
        }
        public override string Message
        {
            get { return strErrorMessage; }
        }
        public int ErrorCode
        {
            get { return iErrorCode; }
        }
    }
    public class QueueReadException : Exception
    {
        private string strErrorMessage;
        private int iErrorCode;
        public QueueReadException(string strpErrorMessage, MessageQueueExceptionType mqExceptionType)
        {
            strErrorMessage = strpErrorMessage;
            iErrorCode = (int)mqExceptionType;
        }
        public override string Message
        {
            get { return strErrorMessage; }
        }
        public int ErrorCode
        {
            get { return iErrorCode; }
        }
    }
}

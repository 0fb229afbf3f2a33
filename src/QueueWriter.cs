/*
 * Send-only counterpart of the reader-writer, plus the MessageFormat and MessageQueueExceptionType
 * enums both classes use. The constructor resolves or creates the queue at the path and picks a
 * formatter; WriteMessage then sends one byte array per call through a freshly opened queue object
 * and closes it afterwards. Construction and send failures both surface as QueueWriteException.
 */
using System;
using System.Messaging;
using PaymentGateway.QueueReaderWriter;

namespace PaymentGateway.QueueReaderWriter
{
    public class QueueWriter
    {
        private MessageQueue mqWriteQueue;
        private string strWriteQueuePath = "";
        private IMessageFormatter imessageformatter;

        public QueueWriter(string strpWriteQueuePath, MessageFormat pmessageformat)
        {
            try
            {
                strWriteQueuePath = strpWriteQueuePath;
                if (MessageQueue.Exists(strWriteQueuePath))
                {
                    mqWriteQueue = new MessageQueue(strWriteQueuePath);
                }
                else
                {
                    mqWriteQueue = MessageQueue.Create(strWriteQueuePath, false);
                    mqWriteQueue.SetPermissions(@"Administrator", MessageQueueAccessRights.FullControl);
                    mqWriteQueue.SetPermissions(@"Administrators", MessageQueueAccessRights.FullControl);
                    mqWriteQueue.SetPermissions(@"System", MessageQueueAccessRights.FullControl);
                }
                if (pmessageformat == MessageFormat.XMLFormat)
                {
                    // No target types are given because this class only sends; the formatter is
                    // never asked to deserialize here.
                    imessageformatter = new XmlMessageFormatter();
                }
                else if (pmessageformat == MessageFormat.BinaryFormat)
                {
                    imessageformatter = new BinaryMessageFormatter();
                }
                else if (pmessageformat == MessageFormat.ActiveXFormat)
                {
                    imessageformatter = new ActiveXMessageFormatter();
                }
                mqWriteQueue.Formatter = imessageformatter;
            }
            catch (MessageQueueException mqException)
            {
                throw new QueueWriteException(mqException.Message, MessageQueueExceptionType.MessageQueueException);
            }
            catch (Exception genException)
            {
                throw new QueueWriteException(genException.Message, MessageQueueExceptionType.SystemException);
            }
        }
        public void WriteMessage(byte[] bapData)
        {
            try
            {
                mqWriteQueue.Close();
                // Each send reopens the queue from the stored path and reapplies the formatter, so
                // a queue closed by an earlier call or by Close does not block later writes.
                mqWriteQueue = new MessageQueue(strWriteQueuePath);
                mqWriteQueue.Formatter = imessageformatter;
                mqWriteQueue.Send(bapData);
                mqWriteQueue.Close();
            }
            catch (MessageQueueException mqException)
            {
                throw new QueueWriteException(mqException.Message, MessageQueueExceptionType.MessageQueueException);
            }
            catch (Exception genException)
            {
                throw new QueueWriteException(genException.Message, MessageQueueExceptionType.SystemException);
            }
        }

        public string Path
        {
            get
            {
                return (strWriteQueuePath);
            }
        }
        public void Close()
        {
            // Closes only the current queue object; the path and formatter are kept, so
            // WriteMessage can still be called afterwards.
            mqWriteQueue.Close();
        }
    }
    public enum MessageFormat
    {
        /// <summary>
        /// These values select the formatter in both constructors; any other value leaves the
        /// formatter unset.
        /// </summary>
        XMLFormat = 0,
        BinaryFormat = 1,
        ActiveXFormat = 2
    }
    public enum MessageQueueExceptionType
    {
        /// <summary>
        /// Negative values mark these codes, which both exception types store as ErrorCode.
        /// </summary>
        MessageQueueException = -1,
        SystemException = -2
    }
}

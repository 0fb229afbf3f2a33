/*
 * Wraps one message queue for both receiving and sending byte arrays. The constructor opens the
 * queue at the given path, creating it with full-control permissions when it is absent, and picks
 * the formatter for the requested format; later calls reuse that path and formatter. ReadToByte
 * and IsDataAvailable use the held queue object with the same wait time, while WriteMessage
 * replaces that object with a fresh one before sending. Failures are rethrown as
 * QueueReadException or QueueWriteException, carrying only the original message text and a
 * category code.
 */
using System;
using System.Messaging;
using PaymentGateway.QueueReaderWriter;

namespace PaymentGateway.QueueReaderWriter
{
    public class QueueReaderWriter
    {
        private MessageQueue mqReadQueue;
        private string QueuePath { get; set; }
        private IMessageFormatter imessageformatter;
        /// <summary>
        /// Wait time in ticks for Receive and Peek; at its default of 0, neither call waits for a
        /// message to arrive.
        /// </summary>
        private int iTimeSpan;

        public QueueReaderWriter(string strpQueuePath, MessageFormat pmessageformat)
        {
            try
            {

                QueuePath = strpQueuePath;
                if (MessageQueue.Exists(QueuePath))
                {
                    mqReadQueue = new MessageQueue(QueuePath);
                }
                else
                {
                    // The second argument false makes the created queue non-transactional.
                    mqReadQueue = MessageQueue.Create(QueuePath, false);
                    mqReadQueue.SetPermissions(@"Administrator", MessageQueueAccessRights.FullControl);
                    mqReadQueue.SetPermissions(@"Administrators", MessageQueueAccessRights.FullControl);
                    mqReadQueue.SetPermissions(@"System", MessageQueueAccessRights.FullControl);
                }
                if (pmessageformat == MessageFormat.XMLFormat)
                {
                    // The target type byte[] lets the XML formatter deserialize bodies, so
                    // ReadToByte can cast Body to byte[].
                    imessageformatter = new XmlMessageFormatter(new Type[] { typeof(byte[]) });
                }
                else if (pmessageformat == MessageFormat.BinaryFormat)
                {
                    imessageformatter = new BinaryMessageFormatter();
                }
                else if (pmessageformat == MessageFormat.ActiveXFormat)
                {
                    imessageformatter = new ActiveXMessageFormatter();
                }
                mqReadQueue.Formatter = imessageformatter;
            }
            catch (MessageQueueException mqException)
            {
                throw new QueueReadException (mqException.Message,MessageQueueExceptionType.MessageQueueException );
            }
            catch (Exception genException)
            {
                throw new QueueReadException(genException.Message, MessageQueueExceptionType.SystemException);
            }
        }

        public byte[] ReadToByte()
        {
            System.Messaging.Message myMessage;
            try
            {
                TimeSpan tspWaitTime = new TimeSpan(iTimeSpan);
                byte[] dataToRead = null;

                // With a zero wait, an empty queue makes Receive throw a MessageQueueException,
                // which the catch below turns into a QueueReadException.
                myMessage = mqReadQueue.Receive(tspWaitTime);
                dataToRead = (byte[])myMessage.Body;
                return dataToRead;
            }
            catch (MessageQueueException mqException)
            {
                throw new QueueReadException(mqException.Message, MessageQueueExceptionType.MessageQueueException);
            }
            catch (Exception genException)
            {
                throw new QueueReadException(genException.Message, MessageQueueExceptionType.SystemException);
            }
        }

        public void WriteMessage(byte[] bapData)
        {
            try
            {
                // Replaces the held queue object with a new one on the same path and formatter
                // before sending; after the final Close, ReadToByte and IsDataAvailable work on
                // this new instance.
                mqReadQueue.Close();
                mqReadQueue = new MessageQueue(QueuePath);
                mqReadQueue.Formatter = imessageformatter;
                mqReadQueue.Send(bapData);
                mqReadQueue.Close();
            }
            catch (MessageQueueException mqException)
            {
                throw new QueueWriteException (mqException.Message,MessageQueueExceptionType.MessageQueueException);
            }
            catch (Exception genException)
            {
                throw new QueueWriteException(genException.Message, MessageQueueExceptionType.SystemException);
            }
        }

        public bool IsDataAvailable
        {
            get
            {
                try
                {
                    TimeSpan tspWaitTime = new TimeSpan(iTimeSpan);
                    // Peek leaves the message in the queue; any exception, including a timeout on
                    // an empty queue, yields false.
                    mqReadQueue.Peek(tspWaitTime);
                    return true;
                }
                catch (MessageQueueException)
                {
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}

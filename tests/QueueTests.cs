/*
 * Exercises QueueWriter and QueueReaderWriter end to end on a fresh queue path per test, so no
 * test sees another's messages. The tests check read-back order and bytes in every format, that
 * IsDataAvailable leaves messages in place, and which ErrorCode each failure carries.
 */
using System;
using System.Text;
using Xunit;

namespace PaymentGateway.QueueReaderWriter.Tests
{
    public class QueueTests
    {
        private static string NewQueuePath()
        {
            // The GUID in "N" form is 32 hex digits without dashes, so each call names a new
            // queue.
            return @".\private$\test-" + Guid.NewGuid().ToString("N");
        }

        [Theory]
        [InlineData(MessageFormat.XMLFormat)]
        [InlineData(MessageFormat.BinaryFormat)]
        [InlineData(MessageFormat.ActiveXFormat)]
        public void MessagesWrittenByQueueWriterAreReadBackInOrder(MessageFormat pmessageformat)
        {
            string strQueuePath = NewQueuePath();
            QueueWriter mqWriter = new QueueWriter(strQueuePath, pmessageformat);
            mqWriter.WriteMessage(Encoding.UTF8.GetBytes("pay 10"));
            // 0xFF never occurs in UTF-8, so this body checks that each format carries raw bytes
            // rather than text.
            mqWriter.WriteMessage(new byte[] { 0, 255, 7 });
            mqWriter.Close();

            QueueReaderWriter mqReader = new QueueReaderWriter(strQueuePath, pmessageformat);
            Assert.Equal("pay 10", Encoding.UTF8.GetString(mqReader.ReadToByte()));
            Assert.Equal(new byte[] { 0, 255, 7 }, mqReader.ReadToByte());
        }

        [Fact]
        public void IsDataAvailableTellsOfAWaitingMessageWithoutTakingIt()
        {
            QueueReaderWriter mqQueue = new QueueReaderWriter(NewQueuePath(), MessageFormat.BinaryFormat);
            Assert.False(mqQueue.IsDataAvailable);
            mqQueue.WriteMessage(new byte[] { 42 });
            Assert.True(mqQueue.IsDataAvailable);
            // Asked twice in a row, so a check that consumed the message would fail here.
            Assert.True(mqQueue.IsDataAvailable);
            Assert.Equal(new byte[] { 42 }, mqQueue.ReadToByte());
            Assert.False(mqQueue.IsDataAvailable);
        }

        [Fact]
        public void ReadingAnEmptyQueueIsAQueueError()
        {
            QueueReaderWriter mqQueue = new QueueReaderWriter(NewQueuePath(), MessageFormat.XMLFormat);
            QueueReadException readException = Assert.Throws<QueueReadException>(() => mqQueue.ReadToByte());
            // Expects the MessageQueueException code, unlike the SystemException code of the
            // empty-path test below.
            Assert.Equal((int)MessageQueueExceptionType.MessageQueueException, readException.ErrorCode);
        }

        [Fact]
        public void AnEmptyPathIsASystemError()
        {
            // Both constructors fail on an empty path, each with its own exception type but the
            // same SystemException code.
            QueueWriteException writeException = Assert.Throws<QueueWriteException>(() => new QueueWriter("", MessageFormat.BinaryFormat));
            Assert.Equal((int)MessageQueueExceptionType.SystemException, writeException.ErrorCode);
            QueueReadException readException = Assert.Throws<QueueReadException>(() => new QueueReaderWriter("", MessageFormat.BinaryFormat));
            Assert.Equal((int)MessageQueueExceptionType.SystemException, readException.ErrorCode);
        }
    }
}

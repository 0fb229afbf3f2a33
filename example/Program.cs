// Writes texts to a queue, or reads every waiting message from it:
// dotnet run --project example -- <queue path> <XMLFormat|BinaryFormat|ActiveXFormat> [text ...]
using System;
using System.Text;
using PaymentGateway.QueueReaderWriter;

// Enum.TryParse matches the format name case-sensitively here, so "xmlformat" falls through to the
// usage text and exit code 2, while a numeric string such as "1" is accepted.
if (args.Length < 2 || !Enum.TryParse(args[1], out MessageFormat messageformat))
{
    Console.Error.WriteLine("usage: <queue path> <XMLFormat|BinaryFormat|ActiveXFormat> [text ...]");
    return 2;
}
try
{
    // Any text after the format switches to write mode, one message per argument; with exactly two
    // arguments the queue is drained instead.
    if (args.Length > 2)
    {
        QueueWriter mqWriter = new QueueWriter(args[0], messageformat);
        for (int iIndex = 2; iIndex < args.Length; iIndex++)
        {
            mqWriter.WriteMessage(Encoding.UTF8.GetBytes(args[iIndex]));
        }
        Console.WriteLine("Wrote " + (args.Length - 2) + " message(s) to " + mqWriter.Path);
        mqWriter.Close();
    }
    else
    {
        QueueReaderWriter mqReader = new QueueReaderWriter(args[0], messageformat);
        int iCount = 0;
        // The loop checks the queue again before each read, so it stops only once nothing is
        // waiting.
        while (mqReader.IsDataAvailable)
        {
            Console.WriteLine(Encoding.UTF8.GetString(mqReader.ReadToByte()));
            iCount++;
        }
        Console.WriteLine("Read " + iCount + " message(s)");
    }
    return 0;
}
catch (QueueWriteException writeException)
{
    // Queue failures end with exit code 1, kept apart from the usage error's 2.
    Console.WriteLine("QueueWriteException: ErrorCode " + writeException.ErrorCode + ": " + writeException.Message);
    return 1;
}
catch (QueueReadException readException)
{
    Console.WriteLine("QueueReadException: ErrorCode " + readException.ErrorCode + ": " + readException.Message);
    return 1;
}

// Stand-in for the client of Windows' Message Queuing service (System.Messaging), which Linux lacks.
// Each queue is a folder under the system temp folder, shared by every process on this machine,
// holding one file a message, taken oldest first.
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace System.Messaging
{
    public class MessageQueue
    {
        private string strFolder;

        public MessageQueue(string strpPath)
        {
            strFolder = FolderOf(strpPath);
        }

        /// <summary>
        /// Null until set in this stub, whereas System.Messaging gives a new MessageQueue an
        /// XmlMessageFormatter by default.
        /// </summary>
        public IMessageFormatter Formatter { get; set; }

        public static bool Exists(string strpPath)
        {
            return Directory.Exists(FolderOf(strpPath));
        }

        public static MessageQueue Create(string strpPath, bool bpTransactional)
        {
            if (Exists(strpPath))
            {
                throw new MessageQueueException("Queue already exists: " + strpPath);
            }
            Directory.CreateDirectory(FolderOf(strpPath));
            return new MessageQueue(strpPath);
        }

        // Nothing is enforced: every process on this machine may use every queue.
        public void SetPermissions(string strpUser, MessageQueueAccessRights mqRights)
        {
        }

        public void Send(object objBody)
        {
            long lNumber = Waiting().Select(strFile => long.Parse(Path.GetFileName(strFile))).DefaultIfEmpty().Max() + 1;
            string strTemp = Path.Combine(strFolder, Guid.NewGuid().ToString("N") + ".tmp");
            using (FileStream fsMessage = File.Create(strTemp))
            {
                Formatter.Write(fsMessage, objBody);
            }
            while (true)
            {
                string strTarget = Path.Combine(strFolder, lNumber.ToString("D19"));
                try
                {
                    File.Move(strTemp, strTarget);
                    return;
                }
                catch (IOException) when (File.Exists(strTarget))
                {
                    lNumber++;
                }
            }
        }

        public Message Receive(TimeSpan tspTimeout)
        {
            return Take(tspTimeout, true);
        }

        public Message Peek(TimeSpan tspTimeout)
        {
            return Take(tspTimeout, false);
        }

        // Holds no open handle, so the queue stays usable after it.
        public void Close()
        {
        }

        private Message Take(TimeSpan tspTimeout, bool bRemove)
        {
            DateTime dtDeadline = DateTime.UtcNow + tspTimeout;
            while (true)
            {
                foreach (string strFile in Waiting())
                {
                    try
                    {
                        string strRead = strFile;
                        if (bRemove)
                        {
                            strRead = Path.Combine(strFolder, Guid.NewGuid().ToString("N") + ".tmp");
                            File.Move(strFile, strRead);
                        }
                        Message myMessage = new Message();
                        using (FileStream fsMessage = File.OpenRead(strRead))
                        {
                            myMessage.Body = Formatter.Read(fsMessage);
                        }
                        if (bRemove)
                        {
                            File.Delete(strRead);
                        }
                        return myMessage;
                    }
                    catch (FileNotFoundException)
                    {
                        // Another reader took it first; try the next one.
                    }
                }
                if (DateTime.UtcNow >= dtDeadline)
                {
                    throw new MessageQueueException("Timeout for the requested operation has expired.");
                }
                Thread.Sleep(10);
            }
        }

        private string[] Waiting()
        {
            if (!Directory.Exists(strFolder))
            {
                throw new MessageQueueException("Queue does not exist: " + strFolder);
            }
            return Directory.GetFiles(strFolder).Where(strFile => !strFile.EndsWith(".tmp")).OrderBy(strFile => strFile, StringComparer.Ordinal).ToArray();
        }

        private static string FolderOf(string strpPath)
        {
            if (string.IsNullOrEmpty(strpPath))
            {
                throw new ArgumentException("Queue path is empty.");
            }
            return Path.Combine(Path.GetTempPath(), "msmq", Uri.EscapeDataString(strpPath.ToLowerInvariant()));
        }
    }

    public class Message
    {
        public object Body { get; set; }
    }

    public class MessageQueueException : Exception
    {
        public MessageQueueException(string strpMessage) : base(strpMessage)
        {
        }
    }

    public enum MessageQueueAccessRights
    {
        FullControl
    }

    public interface IMessageFormatter
    {
        void Write(Stream stream, object objBody);
        object Read(Stream stream);
    }

    public class XmlMessageFormatter : IMessageFormatter
    {
        private Type[] typTargetTypes = new Type[0];

        public XmlMessageFormatter()
        {
        }

        public XmlMessageFormatter(Type[] typpTargetTypes)
        {
            typTargetTypes = typpTargetTypes;
        }

        public void Write(Stream stream, object objBody)
        {
            new XmlSerializer(objBody.GetType()).Serialize(stream, objBody);
        }

        public object Read(Stream stream)
        {
            if (typTargetTypes.Length == 0)
            {
                throw new InvalidOperationException("No target types are set to read the body as.");
            }
            // This stub always reads as the first target type, whereas System.Messaging's
            // XmlMessageFormatter uses whichever of its target types can read the body.
            return new XmlSerializer(typTargetTypes[0]).Deserialize(stream);
        }
    }

    public class BinaryMessageFormatter : IMessageFormatter
    {
        public void Write(Stream stream, object objBody)
        {
            // Accepts only a byte array, written with a length prefix, whereas System.Messaging's
            // BinaryMessageFormatter serializes any serializable object with BinaryFormatter.
            byte[] baBody = (byte[])objBody;
            BinaryWriter bwBody = new BinaryWriter(stream);
            bwBody.Write(baBody.Length);
            bwBody.Write(baBody);
        }

        public object Read(Stream stream)
        {
            BinaryReader brBody = new BinaryReader(stream);
            return brBody.ReadBytes(brBody.ReadInt32());
        }
    }

    public class ActiveXMessageFormatter : IMessageFormatter
    {
        public void Write(Stream stream, object objBody)
        {
            stream.Write((byte[])objBody);
        }

        public object Read(Stream stream)
        {
            MemoryStream msBody = new MemoryStream();
            stream.CopyTo(msBody);
            return msBody.ToArray();
        }
    }
}

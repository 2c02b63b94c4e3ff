/*
 * Sends and receives objects over a TCP socket as framed, encrypted JSON: a write serializes with
 * type names, encrypts with the shared Guid Secret and sends a 4-byte length followed by the
 * payload, and a receive reverses each step. A socket must be supplied through SetTcpClient or
 * ResetTcpClient before either call. Writes and reads take separate locks, so one send and one
 * receive can overlap while concurrent sends, or concurrent receives, run one at a time.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Net.Sockets;

namespace DorreVex
{
    /// <summary>
    /// Manages a TCP connection between a client and a server by tracking the
    /// socket and all bytes returned
    /// </summary>
    public class TcpClientConnection
    {
        #region Property fields..
        private TcpClient _client;
        private Guid _secret;
        private JsonSerializerSettings _jsonSerializerSettings;
        private int _connectionPort;
        #endregion

        private Object _writeLock = new Object();
        private Object _subsLock = new Object();
        private Object _recLock = new Object();

        public TcpClientConnection(Guid secret, int connectionPort)
        {
            _connectionPort = connectionPort;
            Secret = secret;
            // TypeNameHandling.Objects writes each object's type name into the JSON, and on
            // reading MessageTypesBinder decides which type that name may resolve to.
            _jsonSerializerSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects, SerializationBinder = new MessageTypesBinder() };
        }

        public static int WaitTimeMS => 30000;

        #region Properties

        /// <summary>
        /// Client socket
        /// <see cref="TcpClient"/>.
        /// </summary>
        public TcpClient Client { get => _client; private set => _client = value; }

        public Guid Secret { get => _secret; set => _secret = value; }
        #endregion

        #region Methods
        /// <summary>
        /// Gives the best possible indication as to whether a socket is connected.
        /// </summary>
        public bool IsConnected()
        {
            try
            {
                if (Client != null)
                {
                    if (Client.Client != null)
                    {
                        if (Client.Client.Connected)
                        {
                            // Poll with a zero timeout and SelectRead is true both when data is
                            // waiting and when the peer has closed, so a one-byte peek tells them
                            // apart: zero bytes means the remote side shut down.
                            if (Client.Client.Poll(0, SelectMode.SelectRead))
                            {
                                byte[] buff = new byte[1];
                                if (Client.Client.Receive(buff, SocketFlags.Peek) == 0)
                                {
                                    return false;
                                }
                                else
                                {
                                    return true;
                                }
                            }

                            return true;
                        }
                    }
                }

                return false;
            }
            catch
            {
                // Any socket error, such as one from an already disposed socket, is reported as
                // not connected.
                return false;
            }
        }

        public void Close()
        {
            if (Client != null)
            {
                if (IsConnected())
                {
                    Client.GetStream().Close();
                }

                Client.Close();
            }
        }

        public void SetTcpClient(TcpClient client)
        {
            Client = client;
            // Keep-alive lets the operating system notice a dead peer on an idle connection;
            // client and its socket must not be null here.
            Client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
        }

        public void ResetTcpClient()
        {
            Close();
            Client = new TcpClient();
        }

        public void WriteSerializedObject(Object data)
        {

            // Serialize the object
            var serializedData = JsonConvert.SerializeObject(data, _jsonSerializerSettings);
            // The encrypted string is decoded from Base64 into the raw bytes sent on the wire; the
            // receiver re-encodes them before decrypting.
            byte[] serializedBytes = Convert.FromBase64String(EncDecHelpers.Encrypt(serializedData, Secret));
            // BitConverter uses the machine's byte order, so both ends must share endianness; a
            // 300-byte payload gives a prefix holding the Int32 300.
            byte[] lengthOfData = BitConverter.GetBytes(serializedBytes.Length);

            if(!IsConnected())
                throw new Exception("Not connected");

            // The lock keeps each length prefix directly followed by its own payload when several
            // threads write, so frames never interleave.
            lock (_writeLock)
            {
                Client.SendBufferSize = 4;
                Client.GetStream().Write(lengthOfData, 0, 4);
                Client.SendBufferSize = serializedBytes.Length;
                Client.GetStream().Write(serializedBytes, 0, serializedBytes.Length);
            }

            
        }

        /// <summary>
        /// This should be run in a thread, because it blocks while reading data from the
        /// TCP client socket stream...
        /// </summary>
        public T ReceiveDeserializedObject<T>() where T : class
        {

            lock(_recLock)
            {
                Client.ReceiveBufferSize = 4;

                // Read the data length from the stream
                byte[] lengthOfData = new byte[4];
                int lengthBytesRead = 0;
                // A read may return fewer bytes than asked, so the loop resumes where the last
                // read stopped until all four bytes arrive; a zero read means the peer closed, and
                // null is returned.
                while (lengthBytesRead < 4)
                {
                    int bytesRead = Client.GetStream().Read(lengthOfData, lengthBytesRead, 4 - lengthBytesRead);
                    if (bytesRead <= 0)
                    {
                        return null;
                    }
                    lengthBytesRead += bytesRead;
                }
                // A zero length gives an empty packet and skips the read loop; a negative length
                // makes the array allocation throw.
                int dataLength = BitConverter.ToInt32(lengthOfData, 0);
                byte[] receivedPacket = new byte[dataLength];
                int totalBytesRead = 0;

                Client.ReceiveBufferSize = dataLength;

                // Just keep reading until we get all the packet data ...
                while (totalBytesRead < dataLength)
                {
                    int bytesRead = Client.GetStream().Read(receivedPacket, totalBytesRead, dataLength - totalBytesRead);
                    if (bytesRead <= 0)
                    {
                        return null;
                    }
                    totalBytesRead += bytesRead;
                }

                // Raw bytes are re-encoded as Base64 and decrypted with the same Secret used for
                // sending.
                var decryptedPacket = EncDecHelpers.Decrypt(Convert.ToBase64String(receivedPacket), Secret);

                if (string.IsNullOrWhiteSpace(decryptedPacket))
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<T>(decryptedPacket, _jsonSerializerSettings);
            }
        }

        #endregion

        /// <summary>
        /// Lets the type names in a message name only DorreVex's own message and entity types.
        /// </summary>
        private class MessageTypesBinder : DefaultSerializationBinder
        {
            /// <summary>
            /// A type whose assembly name differs from the assembly holding DataContainer raises
            /// JsonSerializationException; otherwise the name is looked up there, and a missing
            /// type throws as well.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                var messageAssembly = typeof(DataContainer).Assembly;
                if (assemblyName != messageAssembly.GetName().Name)
                {
                    throw new JsonSerializationException($"Type '{typeName}, {assemblyName}' is not a message type");
                }
                return messageAssembly.GetType(typeName, true);
            }
        }
    }
}

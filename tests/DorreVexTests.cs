/*
 * Drives the DorreVex wire layer directly: two TcpClientConnection objects joined over a loopback
 * socket exchange typed DataContainer messages, a hand-framed packet shows how the receiver
 * handles a length split across writes, and a wrong key and an unconvertible payload each show
 * their own outcome. The other tests cover EncDecHelpers and GetDescription on their own.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DorreVex;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    public class DorreVexTests
    {
        [Fact]
        public void MessagesCrossTheConnectionOnlyUnderTheSharedKey()
        {
            var key = Guid.NewGuid();
            // Port 0 lets the system pick a free port, read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var client = new TcpClientConnection(key, port);
            client.SetTcpClient(new TcpClient("127.0.0.1", port));
            var server = new TcpClientConnection(key, port);
            server.SetTcpClient(listener.AcceptTcpClient());
            listener.Stop();

            var request = new QueryRequestData { QueryType = QueryType.Users, StartIndex = 50, IncludeUserDetails = true };
            client.WriteSerializedObject(request);
            // Reading as the base DataContainer still yields QueryRequestData, so the concrete
            // type travels with the message.
            var received = Assert.IsType<QueryRequestData>(server.ReceiveDeserializedObject<DataContainer>());
            Assert.Equal((DataType.Request, RequestType.Query, QueryType.Users, 50, true, request.CorrelationId),
                (received.Type, received.RequestType, received.QueryType, received.StartIndex, received.IncludeUserDetails, received.CorrelationId));

            server.WriteSerializedObject(new ResponseData(new EntityDetails[] { new DoorDetails(1, "Front", true, 3), new InputDetails(2, "PIR", true, 4) }, true, request.CorrelationId));
            var response = Assert.IsType<ResponseData>(client.ReceiveDeserializedObject<DataContainer>());
            Assert.Equal((DataType.Response, RequestResult.Success, true, request.CorrelationId), (response.Type, response.ResponseResult, response.MoreEntities, response.CorrelationId));
            var entities = response.Entities.ToList();
            Assert.Equal("Front", Assert.IsType<DoorDetails>(entities[0]).Name);
            Assert.True(((DoorDetails)entities[0]).Locked);
            var input = Assert.IsType<InputDetails>(entities[1]);
            Assert.True(input.IsAlarm);
            Assert.False(input.IsSealed);

            // Builds by hand a frame the receiver accepts: JSON carrying type names, encrypted
            // under the key, sent as raw bytes behind a four-byte length in BitConverter order.
            byte[] packet = Convert.FromBase64String(EncDecHelpers.Encrypt(JsonConvert.SerializeObject(request, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects }), key));
            var stream = client.Client.GetStream();
            // Only the first length byte goes out before the receive starts; the 200 ms sleep lets
            // it block mid-prefix, and its result shows it waits for the other three bytes and the
            // whole body.
            stream.Write(BitConverter.GetBytes(packet.Length), 0, 1);
            var splitReceive = Task.Run(() => server.ReceiveDeserializedObject<DataContainer>());
            Thread.Sleep(200);
            stream.Write(BitConverter.GetBytes(packet.Length), 1, 3);
            stream.Write(packet, 0, packet.Length);
            Assert.Equal(request.CorrelationId, Assert.IsType<QueryRequestData>(splitReceive.Result).CorrelationId);

            client.WriteSerializedObject(new Version(1, 2, 3, 4));
            // A payload that decrypts but cannot become the requested object throws
            // JsonSerializationException, and reads after it still work on the same stream.
            Assert.Throws<JsonSerializationException>(() => server.ReceiveDeserializedObject<object>());

            // Under a different key the receiver gives null instead of throwing.
            client.Secret = Guid.NewGuid();
            client.WriteSerializedObject(request);
            Assert.Null(server.ReceiveDeserializedObject<DataContainer>());
        }

        [Fact]
        public void DecryptRefusesTextThatIsNotAWholeMessage()
        {
            var key = Guid.NewGuid();
            string message = EncDecHelpers.Encrypt("{}", key);
            Assert.Equal("{}", EncDecHelpers.Decrypt(message, key));
            // A message missing its first byte, and eight zero bytes, both give null instead of an
            // exception.
            Assert.Null(EncDecHelpers.Decrypt(Convert.ToBase64String(Convert.FromBase64String(message).Skip(1).ToArray()), key));
            Assert.Null(EncDecHelpers.Decrypt(Convert.ToBase64String(new byte[8]), key));
        }

        [Fact]
        public void GetDescriptionGivesTheDescriptionElseTheName()
        {
            Assert.Equal("Auxiliary Pulse", ControlType.AuxPulse.GetDescription());
            Assert.Equal("Auxes", QueryType.Auxes.GetDescription());
        }
    }
}

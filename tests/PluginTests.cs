/*
 * Drives the GardeBexServerPlugin end to end over loopback TCP. Each Site fills a StandInHost with
 * records, serializes its settings into a DeviceInfo and starts the plug-in's persisted connection
 * for that device; tests then connect with TcpClientConnection under the site's secret key, send
 * requests through Ask and its Query, Single and Control wrappers, and check responses, changes to
 * the host's records, review messages and the host's log text. Disposing a Site stops its device
 * so the next test can start its own.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DorreVex;
using GardeBexServerPlugin;
using IR.Integriti.DbObjects;
using IR.Integriti.Integration.Interface;
using Xunit;

// The plug-in keeps its host and connections in static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class PluginTests
    {
        /// <summary>
        /// A device of the plug-in started as the host starts it, behind the refused licence.
        /// </summary>
        private sealed class Site : IDisposable
        {
            /// <summary>
            /// Collects all the host is given to write; it is wrapped in TextWriter.Synchronized so
            /// writes from other threads and the test's reads do not interleave.
            /// </summary>
            public readonly StringWriter Log = new StringWriter();
            public readonly StandInHost Host;
            /// <summary>
            /// Debug verbosity lets every log line through, which the log tests rely on.
            /// </summary>
            public readonly ServerConnectionDetails Settings = new ServerConnectionDetails { LogVerbosity = LogVerbosity.Debug };
            /// <summary>
            /// A new DeviceId per site keeps each site's entry apart in the plug-in's static
            /// connection table.
            /// </summary>
            public readonly DeviceInfo Device = new DeviceInfo { DeviceId = Guid.NewGuid(), DeviceFQ = "Test device" };

            public Site(Action<ServerConnectionDetails> configure = null)
            {
                Host = new StandInHost { Output = TextWriter.Synchronized(Log) };
                // Fifty-one doors is one more than a page, so the second page holds door 51 alone;
                // door 2's UnlockTime of 9 sets it apart so the timed-unlock test can see 9 s for
                // door 2 and the setting's 7 s for door 1.
                Host.Doors.AddRange(Enumerable.Range(1, 51).Select(id => new Door { ID = id, Name = $"Door {id}", UnlockTime = id == 2 ? 9 : 5 }));
                // Photo bytes that the photo test expects back only when photos are allowed and
                // asked for.
                Host.Users.Add(new User { ID = 1, Name = "Ann", Photo = new byte[] { 1, 2 } });
                Host.Controllers.Add(new Controller { ID = 1, Name = "Controller" });
                Host.Areas.Add(new Area { ID = 1, Name = "Office" });
                // An input in state On is reported with IsAlarm true.
                Host.Inputs.Add(new Input { ID = 1, Name = "PIR", State = GlobalState.On });
                Host.Auxes.Add(new Aux { ID = 1, Name = "Siren" });
                var description = new GardeBexServerPluginDescription();
                // Initialize is expected to throw; setup carries on and starts the connection
                // through the static GardeBexPersistedConnection, since
                // description.BeginPersistedConnection throws the same way in the discovery test.
                Assert.Throws<UnauthorizedAccessException>(() => description.Initialize(Host));
                // Binding port 0 and stopping at once yields a free port number to hand to the
                // plug-in in the settings.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Settings.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                // Test changes run after the port is chosen and before serialization, so they
                // override defaults and reach the device.
                configure?.Invoke(Settings);
                // The device receives its settings only through these serialized attributes; the
                // Settings object itself is never passed to the plug-in.
                Device.Attributes = description.SerializeDeviceAttributes(Device, Settings);
                description.AssignDeviceIntegritiAPI(Device, null);
                // Starts listening on Settings.Port; the listener comes up on its own thread,
                // hence Connect's retries.
                GardeBexPersistedConnection.BeginPersistedConnection(Device);
            }

            /// <summary>
            /// The listener opens on its own thread, so a client tries again for a moment.
            /// </summary>
            public TcpClientConnection Connect(int tries = 50)
            {
                // The client encrypts with the site's SecretKey, so the plug-in can read its
                // requests.
                var client = new TcpClientConnection(Settings.SecretKey, Settings.Port);
                try
                {
                    client.SetTcpClient(new TcpClient("127.0.0.1", Settings.Port));
                }
                catch (SocketException) when (tries > 1)
                {
                    Thread.Sleep(100);
                    return Connect(tries - 1);
                }
                // A five-second receive timeout bounds each blocking read on the socket.
                client.Client.ReceiveTimeout = 5000;
                return client;
            }

            public void Dispose() => GardeBexPersistedConnection.StopPersistedConnection(Device.DeviceId);
        }

        /// <summary>
        /// Reads until a message of type T arrives, dropping everything else, including null
        /// results for messages it cannot read and EventData that arrives while a response is
        /// awaited.
        /// </summary>
        private static T Next<T>(TcpClientConnection client) where T : DataContainer
        {
            while (true)
                if (client.ReceiveDeserializedObject<DataContainer>() is T data)
                    return data;
        }

        /// <summary>
        /// Matching the CorrelationId checks that the response read belongs to this request; any
        /// EventData read before it is dropped by Next.
        /// </summary>
        private static ResponseData Ask(TcpClientConnection client, RequestData request)
        {
            client.WriteSerializedObject(request);
            ResponseData response = Next<ResponseData>(client);
            Assert.Equal(request.CorrelationId, response.CorrelationId);
            return response;
        }

        /// <summary>
        /// StartIndex picks where the page begins; 0 is the first record.
        /// </summary>
        private static ResponseData Query(TcpClientConnection client, QueryType type, int startIndex = 0, bool includeUserDetails = false) =>
            Ask(client, new QueryRequestData { QueryType = type, StartIndex = startIndex, IncludeUserDetails = includeUserDetails });

        private static ResponseData Single(TcpClientConnection client, QueryType type, long id, bool includeUserDetails = false) =>
            Ask(client, new SingleEntityQueryRequestData { QueryType = type, EntityId = id, IncludeUserDetails = includeUserDetails });

        private static ResponseData Control(TcpClientConnection client, ControlType type, long id) =>
            Ask(client, new ControlRequestData { ControlType = type, EntityId = id });

        [Fact]
        public void DiscoveryGivesOneDescriptionWhoseLicenceIsRefused()
        {
            var description = Assert.IsType<GardeBexServerPluginDescription>(Assert.Single(new GardeBexServerPluginHost().GetPluginDescriptors()));
            Assert.Throws<UnauthorizedAccessException>(() => description.Initialize(new StandInHost()));
            var device = new DeviceInfo { DeviceId = Guid.NewGuid(), Attributes = description.SerializeDeviceAttributes(null, new ServerConnectionDetails()) };
            description.AssignDeviceIntegritiAPI(device, null);
            // Starting through the description throws, yet the device is already entered in the
            // static table, marked not Running.
            Assert.Throws<UnauthorizedAccessException>(() => description.BeginPersistedConnection(device));
            Assert.False(GardeBexPersistedConnection.s_activePersistedConnections[device.DeviceId].Running);
            // Cleans up the device started above, since the static table outlives the test.
            description.StopPersistedConnection(device.DeviceId);
        }

        [Fact]
        public void SettingsGoToXmlAndBackAndDefaultWhenUnreadable()
        {
            var description = new GardeBexServerPluginDescription();
            var settings = new ServerConnectionDetails { Port = 9000, SynchroniseDoors = false, EventLookback = TimeSpan.FromHours(3), LogVerbosity = LogVerbosity.Error };
            // Settings written into the device's attributes come back through
            // RetrieveAttributesForDefaultEditor with every checked field intact, the secret key
            // included.
            var read = (ServerConnectionDetails)description.RetrieveAttributesForDefaultEditor(new DeviceInfo { Attributes = description.SerializeDeviceAttributes(null, settings) });
            Assert.Equal((9000, settings.SecretKey, false, TimeSpan.FromHours(3), LogVerbosity.Error),
                (read.Port, read.SecretKey, read.SynchroniseDoors, read.EventLookback, read.LogVerbosity));
            // Both serialization entry points give the same text for the same settings, and each
            // gives null for a string or a number.
            Assert.Equal(description.SerializeDeviceAttributes(null, settings), description.SerializePluginObject(settings));
            Assert.Null(description.SerializeDeviceAttributes(null, "settings"));
            Assert.Null(description.SerializePluginObject(42));
            // Null and empty text make DeserializeItem return null at once; the unclosed tag makes
            // XmlSerializer throw InvalidOperationException, which it also turns into null; each
            // time the editor gets defaults of port 85, doors synchronised and a one-day lookback.
            foreach (string attributes in new[] { null, "", "<not settings" })
            {
                var defaults = (ServerConnectionDetails)description.RetrieveAttributesForDefaultEditor(new DeviceInfo { Attributes = attributes });
                Assert.Equal((85, true, TimeSpan.FromDays(1)), (defaults.Port, defaults.SynchroniseDoors, defaults.EventLookback));
            }
        }

        [Fact]
        public void QueriesGiveTheHostsRecordsInPages()
        {
            using (var site = new Site())
            {
                var client = site.Connect();
                ResponseData first = Query(client, QueryType.Doors);
                // Door queries come 50 to a page: the first page starts at door 1 and sets
                // MoreEntities.
                Assert.Equal((RequestResult.Success, 50, true, 1L), (first.ResponseResult, first.Entities.Count(), first.MoreEntities, first.Entities.First().Id));
                ResponseData second = Query(client, QueryType.Doors, 50);
                // Starting at index 50 gives door 51 alone with MoreEntities false; doors report
                // locked until a control unlocks them.
                Assert.Equal((51L, true, false), (Assert.IsType<DoorDetails>(Assert.Single(second.Entities)).Id, ((DoorDetails)second.Entities.First()).Locked, second.MoreEntities));
                Assert.Equal("Ann", Assert.IsType<UserDetails>(Assert.Single(Query(client, QueryType.Users).Entities)).Name);
                Assert.Equal("Controller", Assert.IsType<ControllerDetails>(Assert.Single(Query(client, QueryType.Controllers).Entities)).Name);
                // A new area reports not armed, and the input in state On reports IsAlarm.
                Assert.False(Assert.IsType<AreaDetails>(Assert.Single(Query(client, QueryType.Areas).Entities)).Armed);
                Assert.True(Assert.IsType<InputDetails>(Assert.Single(Query(client, QueryType.Inputs).Entities)).IsAlarm);
                Assert.Equal("Siren", Assert.IsType<AuxDetails>(Assert.Single(Query(client, QueryType.Auxes).Entities)).Name);

                // Single-entity queries pick the record by EntityId.
                Assert.Equal(2L, Assert.Single(Single(client, QueryType.Doors, 2).Entities).Id);
                Assert.Equal("PIR", Assert.Single(Single(client, QueryType.Inputs, 1).Entities).Name);
            }
        }

        [Fact]
        public void UserPhotosGoOnlyWhenAllowedAndAskedFor()
        {
            using (var site = new Site())
            {
                var client = site.Connect();
                // With photos allowed by default, IncludeUserDetails decides whether Photo is
                // filled, in both paged and single queries.
                Assert.Equal(new byte[] { 1, 2 }, ((UserDetails)Query(client, QueryType.Users, 0, true).Entities.Single()).Photo);
                Assert.Null(((UserDetails)Query(client, QueryType.Users).Entities.Single()).Photo);
                Assert.Equal(new byte[] { 1, 2 }, ((UserDetails)Single(client, QueryType.Users, 1, true).Entities.Single()).Photo);
            }
            // Turning SynchroniseUserPhotos off withholds Photo even when the request asks for it.
            using (var site = new Site(settings => settings.SynchroniseUserPhotos = false))
            {
                var client = site.Connect();
                Assert.Null(((UserDetails)Query(client, QueryType.Users, 0, true).Entities.Single()).Photo);
                Assert.Null(((UserDetails)Single(client, QueryType.Users, 1, true).Entities.Single()).Photo);
            }
        }

        [Fact]
        public void RequestsSwitchedOffInTheSettingsAreRefused()
        {
            using (var site = new Site(settings =>
            {
                // Every synchronise switch, commands and review messages are off, so every request
                // type meets a disabled setting.
                settings.SynchroniseDoors = settings.SynchroniseUsers = settings.SynchroniseControllers = false;
                settings.SynchroniseAreas = settings.SynchroniseInputs = settings.SynchroniseAuxes = false;
                settings.AllowCommands = settings.SendReviewMessages = false;
            }))
            {
                var client = site.Connect();
                foreach (QueryType type in Enum.GetValues(typeof(QueryType)))
                {
                    // Listing and single queries of each QueryType are refused the same way.
                    Assert.Equal(RequestResult.DisabledInSettings, Query(client, type).ResponseResult);
                    Assert.Equal(RequestResult.DisabledInSettings, Single(client, type, 1).ResponseResult);
                }
                Assert.Equal(RequestResult.DisabledInSettings, Control(client, ControlType.UnlockDoor, 1).ResponseResult);
                // The refused unlock leaves door 1 locked.
                Assert.True(site.Host.Doors[0].Locked);
                // Starting events is refused when review messages are off.
                Assert.Equal(RequestResult.DisabledInSettings, Ask(client, new RequestData(RequestType.StartSendEvents)).ResponseResult);
            }
        }

        [Fact]
        public void ControlsChangeTheHostsRecords()
        {
            // DefaultDoorUnlockTime 7 is the time reported for door 1, whose own UnlockTime is 5;
            // door 2 reports its own 9.
            using (var site = new Site(settings => settings.DefaultDoorUnlockTime = 7))
            {
                var client = site.Connect();
                Assert.Equal(RequestResult.Success, Control(client, ControlType.TimedUnlockDoor, 1).ResponseResult);
                Assert.False(site.Host.Doors[0].Locked);
                Control(client, ControlType.TimedUnlockDoor, 2);
                Control(client, ControlType.LockDoor, 1);
                Assert.True(site.Host.Doors[0].Locked);
                Control(client, ControlType.UnlockDoor, 1);
                Control(client, ControlType.ArmArea, 1);
                Assert.True(site.Host.Areas[0].Armed);
                Control(client, ControlType.DisarmArea, 1);
                Control(client, ControlType.AuxOn, 1);
                Assert.True(site.Host.Auxes[0].On);
                Control(client, ControlType.AuxOff, 1);
                Control(client, ControlType.AuxPulse, 1);
                Control(client, ControlType.RestoreInput, 1);
                Assert.Equal(GlobalState.Off, site.Host.Inputs[0].State);
                Control(client, ControlType.AlarmInput, 1);
                // Each control adds one review to the host, in order; the pulse shows as
                // SingleAuxChange, and restoring an input sets it Off with GlobalStateSealed.
                Assert.Equal(new[] { "DoorTimedUnlock", "DoorTimedUnlock", "DoorLock", "DoorUnlock", "AreaArmed", "AreaDisArmed", "AuxStateOn", "AuxStateOff", "SingleAuxChange", "GlobalStateSealed", "GlobalStateAlarm" },
                    site.Host.Review.Select(review => review.Transition.ToString()));
                Assert.EndsWith("unlocked for 7 s", site.Host.Review[0].Message);
                Assert.EndsWith("unlocked for 9 s", site.Host.Review[1].Message);

                // An unknown door id and a tamper control on an input both give Error.
                Assert.Equal(RequestResult.Error, Control(client, ControlType.LockDoor, 99).ResponseResult);
                Assert.Equal(RequestResult.Error, Control(client, ControlType.TamperInput, 1).ResponseResult);
            }
        }

        [Fact]
        public void ReviewOfMonitoredTransitionsFlowsToTheClient()
        {
            // Only the two transitions named in this comma-separated list are sent to the client.
            using (var site = new Site(settings => settings.ReviewTransitionsToMonitor = "DoorTimedUnlock,AreaArmed"))
            {
                // A review added before any client connects is still delivered once events start.
                site.Host.AddReview(new Review { Transition = ReviewBase.Transitions.AreaArmed, AreaID = 1, Message = "missed" });
                var client = site.Connect();
                Assert.Equal(RequestResult.Success, Ask(client, new RequestData(RequestType.StartSendEvents)).ResponseResult);
                // The event has to arrive after the start's response, since Ask's Next would drop
                // an EventData read first.
                ReviewDetails missed = Assert.Single(Next<EventData>(client).Review);
                Assert.Equal((ReviewType.AreaArmed, 1L, "missed"), (missed.ReviewType, missed.AreaId, missed.Message));
                // A second start on the same session is answered DisabledInSettings.
                Assert.Equal(RequestResult.DisabledInSettings, Ask(client, new RequestData(RequestType.StartSendEvents)).ResponseResult);

                // AuxStateOn is not monitored, so the next event holds only the door's timed
                // unlock.
                site.Host.AddReview(new Review { Transition = ReviewBase.Transitions.AuxStateOn, AuxID = 1 });
                Control(client, ControlType.TimedUnlockDoor, 3);
                ReviewDetails unlock = Assert.Single(Next<EventData>(client).Review);
                Assert.Equal((ReviewType.DoorTimedUnlock, 3L), (unlock.ReviewType, unlock.DoorId));
            }
        }

        [Fact]
        public void ASessionIgnoresAnotherKeyAndTheNextClientIsServed()
        {
            using (var site = new Site())
            {
                var client = site.Connect();
                // A request under a foreign key draws nothing the client can read, and the session
                // still answers the next query under the right key.
                client.Secret = Guid.NewGuid();
                client.WriteSerializedObject(new QueryRequestData());
                client.Secret = site.Settings.SecretKey;
                Assert.Equal(RequestResult.Success, Query(client, QueryType.Areas).ResponseResult);
                // After closing, the plug-in logs the disconnect and accepts a second client on
                // the same port.
                client.Close();

                Assert.Equal(RequestResult.Success, Query(site.Connect(), QueryType.Areas).ResponseResult);
                Assert.Contains("Client disconnected", site.Log.ToString());
                // One line containing connected to device is logged per client, two in all.
                Assert.Equal(2, site.Log.ToString().Split('\n').Count(line => line.Contains("connected to device")));
            }
        }

        [Fact]
        public void StopClosesThePortAndUnknownDevicesAreRefusedOrIgnored()
        {
            // Not in a using block, because Dispose must run before the port is checked.
            var site = new Site();
            site.Connect().Close();
            site.Dispose();
            // With one try there is no retry, so a closed port throws straight away.
            Assert.ThrowsAny<SocketException>(() => site.Connect(1));
            // Stopping an unknown device id does not throw, while starting a device unknown to the
            // plug-in does.
            GardeBexPersistedConnection.StopPersistedConnection(Guid.NewGuid());
            Assert.ThrowsAny<Exception>(() => GardeBexPersistedConnection.BeginPersistedConnection(new DeviceInfo { DeviceId = Guid.NewGuid() }));
        }

        [Fact]
        public void LinesBelowTheDevicesLogVerbosityAreLeftOut()
        {
            // Two sites run at once on their own ports; the Warning site's log stays empty through
            // a connect and a query, while the Debug site logs the received request.
            using (var quiet = new Site(settings => settings.LogVerbosity = LogVerbosity.Warning))
            using (var verbose = new Site())
            {
                Query(quiet.Connect(), QueryType.Areas);
                Query(verbose.Connect(), QueryType.Areas);
                Assert.Contains("[Debug] SW: Received request type Query", verbose.Log.ToString());
                Assert.Equal("", quiet.Log.ToString());
            }
        }
    }
}

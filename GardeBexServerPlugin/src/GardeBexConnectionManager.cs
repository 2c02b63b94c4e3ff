/*
 * Runs one device's TCP server loop. It accepts one client at a time, reads request containers and
 * answers each with a response built from the database manager, subject to per-category settings.
 * ClientListenerThread starts the listener, blocks in WaitForConnection until a client attaches,
 * then loops receiving DataContainer objects and passes requests through HandleCommand.
 * HandleCommand picks the query, single-entity, control or send-events handler and writes the
 * response back on the same connection. All state lives in the GardeBexConnectionDetails passed to
 * each static method: Running ends the loop, Connected decides whether a drop is reported, and
 * SendingEvents gates review pushes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IR.Integriti.DbObjects;
using IR.Integriti.Integration.Interface.InterfaceTypes;
using IR.Integriti.Util;
using DorreVex;
using static GardeBexServerPlugin.GardeBexPersistedConnection;
using Transitions = IR.Integriti.DbObjects.ReviewBase.Transitions;

namespace GardeBexServerPlugin
{
    /// <summary>
    /// Holds no state of its own; every method is static and works only through the connection
    /// details it is given.
    /// </summary>
    public class GardeBexConnectionManager
    {
        /// <summary>
        /// Blocks while listening for the client to talk to the server.
        /// </summary>
        public static void ClientListenerThread(object obj)
        {
            // The object parameter lets this method serve as a thread start routine; anything
            // other than connection details is logged and the thread ends at once.
            if (!(obj is GardeBexConnectionDetails details))
            {
                Log.Error(nameof(GardeBexConnectionManager), "details == null");
                return;
            }
            try
            {
                // The listener must be started before WaitForConnection calls AcceptTcpClient on
                // it.
                details.Listener.Start();

                // One connection object is created per thread and reused across reconnects;
                // WaitForConnection only swaps the underlying TcpClient into it.
                details.ClientConnection = new TcpClientConnection(details.ServerDetails.SecretKey, details.ServerDetails.Port);

                // Blocks until the first client attaches, so the receive loop never runs without a
                // client.
                WaitForConnection(details);
                while (details.Running)
                {
                    try
                    {
                        // Checked at the top of each pass. The disconnect is reported only if
                        // Connected was true, so it is logged once per drop. SendingEvents is
                        // cleared so review batches stop until the next client sends
                        // StartSendEvents again.
                        if (!details.ClientConnection.IsConnected())
                        {
                            if (details.Connected)
                            {
                                details.LoggingOracle.ClientDisconnected(details.DeviceId);
                            }
                            details.Connected = false;
                            details.SendingEvents = false;
                            WaitForConnection(details);
                        }

                        // A null container is skipped and the loop goes back to the connection
                        // check and the next receive.
                        var data = details.ClientConnection.ReceiveDeserializedObject<DataContainer>();
                        if (data == null)
                        {
                            continue;
                        }
                        // Only request containers are handled; any other container type is read
                        // and dropped.
                        if (data.Type == DataType.Request)
                        {
                            // Runs on this thread, so requests are answered in arrival order and
                            // the next receive waits until this response has been written.
                            HandleCommand(details, (data as RequestData)); //send this out for processing
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // Resetting the abort hands the decision back to the loop: while Running
                        // is still true the thread keeps serving; only a stopped connection exits
                        // here.
                        Thread.ResetAbort();
                        if (!details.Running)
                        {
                            return;
                        }
                        continue;
                    }
                    catch (Exception ex)
                    {
                        // Error 10004 with Running false is the normal way a blocked call ends
                        // during shutdown. Any other exception is logged and the loop carries on
                        // to the next pass instead of ending the thread.
                        if (ex is SocketException socException)
                        {
                            if (!details.Running && socException.ErrorCode == 10004) //WSACancelBlockingCall = 10004 //WaitOne was interupted by cancellation
                            {
                                return; //expected while aborting
                            }
                        }
                        //unexpected
                        OperationLogger.LogLine(details.LoggingOracle, $"There was a receiving the request from {details.DeviceId}", ex);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // An abort outside the inner loop, for example during Start or the first
                // WaitForConnection, ends the thread without logging.
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                if (ex is SocketException socketException)
                {
                    if (!details.Running && socketException.ErrorCode == 10004) //WSACancelBlockingCall = 10004 //WaitOne was interupted by cancellation
                    {
                        return; //expected while aborting
                    }
                }
                //unexpected
                OperationLogger.LogLine(details.LoggingOracle, $"There was an error opening the socket and listening for connections on {details.DeviceId}", ex);
                // Failures during setup or the first wait mark the device as ERROR with the
                // exception message, and the thread then ends.
                details.LoggingOracle.UpdateDeviceState(details.DeviceId, DeviceState.ERROR, ex.Message);
            }
        }

        /// <summary>
        /// Accepts clients until the connection reports connected, handing each accepted TcpClient
        /// to the connection. It then reports the remote endpoint and sets Connected. If the
        /// connection already reports connected, no accept happens but the connect is still
        /// reported.
        /// </summary>
        private static void WaitForConnection(GardeBexConnectionDetails details)
        {
            while (!details.ClientConnection.IsConnected())
            {
                details.ClientConnection.SetTcpClient(details.Listener.AcceptTcpClient());
            }
            details.LoggingOracle.ClientConnected(details.DeviceId, details.ClientConnection.Client.Client.RemoteEndPoint.ToString());
            details.Connected = true;
        }

        /// <summary>
        /// Parse the incoming RequestData and respond with a <see cref="ResponseData"/> accordingly
        /// </summary>
        /// <param name="details">Which connection id we are serving</param>
        /// <param name="requestData">Data to process and return </param>
        public static void HandleCommand(GardeBexConnectionDetails details, RequestData requestData)
        {
            // Every branch of the switch assigns this, so a response is always written below.
            ResponseData responseData;
            switch (requestData.RequestType)
            {
                case RequestType.Query:
                    responseData = HandleQueryCommand(requestData as QueryRequestData, details);
                    break;
                case RequestType.SingleEntityQuery:
                    responseData = HandleSingleEntityQueryCommand(requestData as SingleEntityQueryRequestData, details);
                    break;
                case RequestType.Control:
                    responseData = HandleControlCommand(requestData as ControlRequestData, details);
                    break;
                case RequestType.StartSendEvents:
                    responseData = HandleSendEventsCommand(requestData, details);
                    break;
                default:
                    // Unknown request types still get a reply, an Error carrying the same
                    // CorrelationId, so the client is not left waiting.
                    responseData = new ResponseData($"No action for RequestType '{requestData.RequestType}'", RequestResult.Error, requestData.CorrelationId);
                    break;
            }

            //write the result back and continue listening
            OperationLogger.Debug(details.LoggingOracle, $"Request {requestData.RequestType} responded with '{(responseData.ResponseResult == RequestResult.Success ? "Success" : Convert.ToString(responseData.Result))}' with {(responseData.Entities != null ? responseData.Entities.Count() : 0)} entities and MoreEntities = {responseData.MoreEntities}");
            // The response goes back on the same connection the request arrived on, after the
            // handler has finished.
            details.ClientConnection.WriteSerializedObject(responseData);
        }

        /// <summary>
        /// Returns one page of a category. StartIndex comes from the client and moreEntities tells
        /// it whether to ask for another page. Each category is gated by its own Synchronise
        /// setting: a disabled category breaks out of the switch to the DisabledInSettings reply at
        /// the end, while an unrecognised QueryType returns Error at once.
        /// </summary>
        private static ResponseData HandleQueryCommand(QueryRequestData requestData, GardeBexConnectionDetails details)
        {
            OperationLogger.Debug(details.LoggingOracle, $"Received request type Query '{requestData.QueryType.GetDescription()}' from {requestData.StartIndex}");
            bool moreEntities;
            switch (requestData.QueryType)
            {
                case QueryType.Doors:
                    {
                        if (details.ServerDetails.SynchroniseDoors)
                            return new ResponseData(details.DatabaseManager.GetDoors(requestData.StartIndex, out moreEntities), moreEntities, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Users:
                    {
                        // Photos are included only when both the SynchroniseUserPhotos setting and
                        // the request's IncludeUserDetails are true; with the setting on and the
                        // flag false, users come back without photos.
                        if (details.ServerDetails.SynchroniseUsers)
                            return new ResponseData(details.DatabaseManager.GetUsers(details.ServerDetails.SynchroniseUserPhotos && requestData.IncludeUserDetails, requestData.StartIndex, out moreEntities), moreEntities, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Controllers:
                    {
                        if (details.ServerDetails.SynchroniseControllers)
                            return new ResponseData(details.DatabaseManager.GetControllers(requestData.StartIndex, out moreEntities), moreEntities, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Areas:
                    {
                        if (details.ServerDetails.SynchroniseAreas)
                            return new ResponseData(details.DatabaseManager.GetAreas(requestData.StartIndex, out moreEntities), moreEntities, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Auxes:
                    {
                        if (details.ServerDetails.SynchroniseAuxes)
                            return new ResponseData(details.DatabaseManager.GetControllerAuxOutputs(requestData.StartIndex, out moreEntities), moreEntities, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Inputs:
                    {
                        if (details.ServerDetails.SynchroniseInputs)
                            return new ResponseData(details.DatabaseManager.GetControllerInputs(requestData.StartIndex, out moreEntities), moreEntities, requestData.CorrelationId);
                    }
                    break;
                default:
                    return new ResponseData($"Unknown request '{requestData.QueryType}'", RequestResult.Error, requestData.CorrelationId);
            }

            // Reached only through a break, that is, when the requested category's Synchronise
            // setting is off.
            return new ResponseData($"Request '{requestData.QueryType}' was not authorised", RequestResult.DisabledInSettings, requestData.CorrelationId);
        }

        /// <summary>
        /// Follows the same gating as HandleQueryCommand but looks up one entity by EntityId. The
        /// result is wrapped in a one-element list with MoreEntities false, so the client never
        /// pages.
        /// </summary>
        private static ResponseData HandleSingleEntityQueryCommand(SingleEntityQueryRequestData requestData, GardeBexConnectionDetails details)
        {
            OperationLogger.Debug(details.LoggingOracle, $"Received request type SingleEntityQuery '{requestData.QueryType.GetDescription()}' for {requestData.EntityId}");
            switch (requestData.QueryType)
            {
                case QueryType.Doors:
                    {
                        if (details.ServerDetails.SynchroniseDoors)
                            return new ResponseData(new List<DoorDetails>() { details.DatabaseManager.GetDoor(requestData.EntityId) }, false, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Users:
                    {
                        if (details.ServerDetails.SynchroniseUsers)
                            return new ResponseData(new List<UserDetails>() { details.DatabaseManager.GetUser(requestData.EntityId, details.ServerDetails.SynchroniseUserPhotos && requestData.IncludeUserDetails) }, false, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Controllers:
                    {
                        if (details.ServerDetails.SynchroniseControllers)
                            return new ResponseData(new List<ControllerDetails>() { details.DatabaseManager.GetController(requestData.EntityId) }, false, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Areas:
                    {
                        if (details.ServerDetails.SynchroniseAreas)
                            return new ResponseData(new List<AreaDetails>() { details.DatabaseManager.GetArea(requestData.EntityId) }, false, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Auxes:
                    {
                        if (details.ServerDetails.SynchroniseAuxes)
                            return new ResponseData(new List<AuxDetails>() { details.DatabaseManager.GetControllerAux(requestData.EntityId) }, false, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Inputs:
                    {
                        if (details.ServerDetails.SynchroniseInputs)
                            return new ResponseData(new List<InputDetails>() { details.DatabaseManager.GetControllerInput(requestData.EntityId) }, false, requestData.CorrelationId);
                    }
                    break;
                default:
                    return new ResponseData($"Unknown request '{requestData.QueryType}'", RequestResult.Error, requestData.CorrelationId);
            }

            return new ResponseData($"Request '{requestData.QueryType}' was not authorised", RequestResult.DisabledInSettings, requestData.CorrelationId);
        }

        /// <summary>
        /// AllowCommands is checked before the switch, so turning it off disables every control
        /// type at once. Each database call returns a bool: false becomes an Error naming the
        /// control type, true becomes Success. An unknown control type returns Error without
        /// touching the database.
        /// </summary>
        private static ResponseData HandleControlCommand(ControlRequestData requestData, GardeBexConnectionDetails details)
        {
            OperationLogger.Debug(details.LoggingOracle, $"Received request type Control '{requestData.ControlType.GetDescription()}' for {requestData.EntityId}");
            if (!details.ServerDetails.AllowCommands)
            {
                return new ResponseData("Request was not authorised", RequestResult.DisabledInSettings, requestData.CorrelationId);
            }

            var result = false;
            switch (requestData.ControlType)
            {
                case ControlType.AuxPulse:
                    result = details.DatabaseManager.AuxPulse(requestData.EntityId);
                    break;
                case ControlType.AuxOn:
                    result = details.DatabaseManager.AuxActive(requestData.EntityId);
                    break;
                case ControlType.AuxOff:
                    result = details.DatabaseManager.AuxInactive(requestData.EntityId);
                    break;
                case ControlType.LockDoor:
                    result = details.DatabaseManager.DoorLock(requestData.EntityId);
                    break;
                // TimedUnlockDoor maps to DoorUnlock, while UnlockDoor maps to DoorUnlockLatched.
                case ControlType.TimedUnlockDoor:
                    result = details.DatabaseManager.DoorUnlock(requestData.EntityId);
                    break;
                case ControlType.UnlockDoor:
                    result = details.DatabaseManager.DoorUnlockLatched(requestData.EntityId);
                    break;
                case ControlType.ArmArea:
                    result = details.DatabaseManager.AreaArm(requestData.EntityId);
                    break;
                case ControlType.DisarmArea:
                    result = details.DatabaseManager.AreaDisarm(requestData.EntityId);
                    break;
                // Input restore and alarm both go through AuxSetGlobalState, with Off for restore
                // and On for alarm.
                case ControlType.RestoreInput:
                    result = details.DatabaseManager.AuxSetGlobalState(requestData.EntityId, GlobalState.Off);
                    break;
                case ControlType.AlarmInput:
                    result = details.DatabaseManager.AuxSetGlobalState(requestData.EntityId, GlobalState.On);
                    break;
                default:
                    return new ResponseData($"Unknown requestType '{requestData.ControlType}'", RequestResult.Error, requestData.CorrelationId);
            }

            if (!result)
            {
                return new ResponseData($"Request '{requestData.ControlType}' failed", RequestResult.Error, requestData.CorrelationId);
            }

            return ResponseData.Success(requestData.CorrelationId);
        }

        /// <summary>
        /// A second StartSendEvents while events are already flowing gets the same
        /// DisabledInSettings reply as a disabled SendReviewMessages setting. Otherwise the review
        /// is reset and restarted before the flag is set.
        /// </summary>
        private static ResponseData HandleSendEventsCommand(RequestData requestData, GardeBexConnectionDetails details)
        {
            if (details.SendingEvents || !details.ServerDetails.SendReviewMessages)
            {
                return new ResponseData("No linked Milestone client", RequestResult.DisabledInSettings, requestData.CorrelationId);
            }

            // The reset comes before the start, so the review begins from a fresh state on each
            // accepted request.
            details.DatabaseManager.ResetReview();
            details.DatabaseManager.StartReview();
            // DatabaseManager_ReviewReceived checks this flag, so batches reach the client only
            // from this point on.
            details.SendingEvents = true;
            OperationLogger.LogLine(details.LoggingOracle, $"Connection #{details.DeviceId} sending events.");

            return ResponseData.Success(requestData.CorrelationId);
        }

        /// <summary>
        /// Only clears the flag; the database manager's review is not stopped here, and later
        /// batches are simply dropped by DatabaseManager_ReviewReceived.
        /// </summary>
        public static void StopSendingEvents(GardeBexConnectionDetails details)
        {
            details.SendingEvents = false;
        }

        /// <summary>
        /// Pushes a review batch to the client while SendingEvents is true. Batches that arrive
        /// while the flag is off, that are empty, or that find no connected client are discarded
        /// rather than kept for later. Write errors are logged and not rethrown.
        /// </summary>
        public static void DatabaseManager_ReviewReceived(GardeBexConnectionDetails details, IEnumerable<ReviewDetails> review)
        {
            if (!details.SendingEvents)
            {
                return;
            }

            try
            {
                // The sequence is enumerated here, again by ToDataContainer and again by Count for
                // the log line.
                if (review.Any())
                {
                    //if we have a channel open
                    if (details.ClientConnection != null)
                    {
                        if (details.ClientConnection.IsConnected())
                        {
                            //write the review out on the channel
                            details.ClientConnection.WriteSerializedObject(review.ToDataContainer());
                            OperationLogger.Debug(details.LoggingOracle, $"DatabaseManager_ReviewReceived({review.Count()}) -> connId #{details.DeviceId}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OperationLogger.LogLine(details.LoggingOracle, $"An error occured sending data from the server {details.DeviceId}", ex);
            }
        }


        /// <summary>
        /// Maps by member name: transition.ToString() is parsed as a ReviewType, so a Transitions
        /// member X becomes the ReviewType member named X. A name with no match throws rather than
        /// returning a default.
        /// </summary>
        public static ReviewType ReviewTransitionToEventType(Transitions transition)
        {
            if (!Enum.TryParse(transition.ToString(), out ReviewType reviewType))
            {
                throw new Exception("Unknown review type received from Iridium instance");
            }

            return reviewType;
        }
    }
}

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
    public class GardeBexConnectionManager
    {
        /// <summary>
        /// Blocks while listening for the client to talk to the server.
        /// </summary>
        public static void ClientListenerThread(object obj)
        {
            if (!(obj is GardeBexConnectionDetails details))
            {
                Log.Error(nameof(GardeBexConnectionManager), "details == null");
                return;
            }
            try
            {
                details.TcpListener.Start();

                details.LocalEndPoint = new IPEndPoint(details.Settings.ServerIp, details.Settings.ServerPort);

                WaitForConnection(details);
                while (details.Enabled)
                {
                    try
                    {
                        if (!details.TcpClient.Connected)
                        {
                            if (details.Connected)
                            {
                                details.GardeBexPluginHost.ClientDisconnected(details.Id);
                            }
                            details.Connected = false;
                            details.SendEvents = false;
                            WaitForConnection(details);
                        }

                        var data = details.TcpClient.ReceiveDeserializedObject<DataContainer>();
                        if (data == null)
                        {
                            continue;
                        }
                        if (data.Type == DataType.RequestData)
                        {
                            HandleCommand(details, (data as RequestData)); //send this out for processing
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        Thread.ResetAbort();
                        if (!details.Enabled)
                        {
                            return;
                        }
                        continue;
                    }
                    catch (Exception ex)
                    {
                        if (ex is SocketException socException)
                        {
                            if (!details.Enabled && socException.ErrorCode == 10004) //WSACancelBlockingCall = 10004 //WaitOne was interupted by cancellation
                            {
                                return; //expected while aborting
                            }
                        }
                        //unexpected
                        OperationLogger.LogLine(details.GardeBexPluginHost, $"There was a receiving the request from {details.Id}", ex);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                if (ex is SocketException socketException)
                {
                    if (!details.Enabled && socketException.ErrorCode == 10004) //WSACancelBlockingCall = 10004 //WaitOne was interupted by cancellation
                    {
                        return; //expected while aborting
                    }
                }
                //unexpected
                OperationLogger.LogLine(details.GardeBexPluginHost, $"There was an error opening the socket and listening for connections on {details.Id}", ex);
                details.GardeBexPluginHost.UpdateDeviceState(details.DeviceId, DeviceState.ERROR, ex.Message);
            }
        }

        private static void WaitForConnection(GardeBexConnectionDetails details)
        {
            while (!details.TcpClient.Connected)
            {
                details.TcpClient.TcpClient = details.TcpListener.AcceptTcpClient();
            }
            details.GardeBexPluginHost.ClientConnected(details.Id, details.TcpClient.TcpClient.Client.RemoteEndPoint.ToString());
            details.Connected = true;
        }

        /// <summary>
        /// Parse the incoming RequestData and respond with a <see cref="ResponseData"/> accordingly
        /// </summary>
        /// <param name="details">Which connection id we are serving</param>
        /// <param name="requestData">Data to process and return </param>
        public static void HandleCommand(GardeBexConnectionDetails details, RequestData requestData)
        {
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
                case RequestType.SendEvents:
                    responseData = HandleSendEventsCommand(requestData, details);
                    break;
                default:
                    responseData = new ResponseData($"No action for RequestType '{requestData.RequestType}'", RequestResult.Error, requestData.CorrelationId);
                    break;
            }

            //write the result back and continue listening
            OperationLogger.Debug(details.GardeBexPluginHost, $"Request {requestData.RequestType} responded with '{(responseData.ResponseResult == RequestResult.Success ? "Success" : Convert.ToString(responseData.Result))}' with {(responseData.Entities != null ? responseData.Entities.Count() : 0)} entities and MoreEntities = {responseData.MoreEntities}");
            details.TcpClient.Send(responseData);
        }

        private static ResponseData HandleQueryCommand(QueryRequestData requestData, GardeBexConnectionDetails details)
        {
            OperationLogger.Debug(details.GardeBexPluginHost, $"Received request type Query '{requestData.QueryType.GetDescription()}' from {requestData.StartIndex}");
            bool moreEntities;
            switch (requestData.QueryType)
            {
                case QueryType.Doors:
                    {
                        if (details.Settings.CanListDoors)
                            return new ResponseData(details.DatabaseManager.GetDoors(requestData.StartIndex, out moreEntities), moreEntities, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Users:
                    {
                        if (details.Settings.CanListUsers)
                            return new ResponseData(details.DatabaseManager.GetUsers(details.Settings.AllowUserDetails && requestData.IncludeUserDetails, requestData.StartIndex, out moreEntities), moreEntities, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Controllers:
                    {
                        if (details.Settings.CanListControllers)
                            return new ResponseData(details.DatabaseManager.GetControllers(requestData.StartIndex, out moreEntities), moreEntities, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Areas:
                    {
                        if (details.Settings.CanListAreas)
                            return new ResponseData(details.DatabaseManager.GetAreas(requestData.StartIndex, out moreEntities), moreEntities, requestData.CorrelationId);
                    }
                    break;
                case QueryType.AuxOutputs:
                    {
                        if (details.Settings.CanListAuxOutputs)
                            return new ResponseData(details.DatabaseManager.GetControllerAuxOutputs(requestData.StartIndex, out moreEntities), moreEntities, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Inputs:
                    {
                        if (details.Settings.CanListInputs)
                            return new ResponseData(details.DatabaseManager.GetControllerInputs(requestData.StartIndex, out moreEntities), moreEntities, requestData.CorrelationId);
                    }
                    break;
                default:
                    return new ResponseData($"Unknown request '{requestData.QueryType}'", RequestResult.Error, requestData.CorrelationId);
            }

            return new ResponseData($"Request '{requestData.QueryType}' was not authorised", RequestResult.NotAuthorized, requestData.CorrelationId);
        }

        private static ResponseData HandleSingleEntityQueryCommand(SingleEntityQueryRequestData requestData, GardeBexConnectionDetails details)
        {
            OperationLogger.Debug(details.GardeBexPluginHost, $"Received request type SingleEntityQuery '{requestData.QueryType.GetDescription()}' for {requestData.EntityId}");
            switch (requestData.QueryType)
            {
                case QueryType.Doors:
                    {
                        if (details.Settings.CanListDoors)
                            return new ResponseData(new List<DoorDetails>() { details.DatabaseManager.GetDoor(requestData.EntityId) }, false, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Users:
                    {
                        if (details.Settings.CanListUsers)
                            return new ResponseData(new List<UserDetails>() { details.DatabaseManager.GetUser(requestData.EntityId, details.Settings.AllowUserDetails && requestData.IncludeUserDetails) }, false, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Controllers:
                    {
                        if (details.Settings.CanListControllers)
                            return new ResponseData(new List<ControllerDetails>() { details.DatabaseManager.GetController(requestData.EntityId) }, false, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Areas:
                    {
                        if (details.Settings.CanListAreas)
                            return new ResponseData(new List<AreaDetails>() { details.DatabaseManager.GetArea(requestData.EntityId) }, false, requestData.CorrelationId);
                    }
                    break;
                case QueryType.AuxOutputs:
                    {
                        if (details.Settings.CanListAuxOutputs)
                            return new ResponseData(new List<AuxDetails>() { details.DatabaseManager.GetControllerAux(requestData.EntityId) }, false, requestData.CorrelationId);
                    }
                    break;
                case QueryType.Inputs:
                    {
                        if (details.Settings.CanListInputs)
                            return new ResponseData(new List<InputDetails>() { details.DatabaseManager.GetControllerInput(requestData.EntityId) }, false, requestData.CorrelationId);
                    }
                    break;
                default:
                    return new ResponseData($"Unknown request '{requestData.QueryType}'", RequestResult.Error, requestData.CorrelationId);
            }

            return new ResponseData($"Request '{requestData.QueryType}' was not authorised", RequestResult.NotAuthorized, requestData.CorrelationId);
        }

        private static ResponseData HandleControlCommand(ControlRequestData requestData, GardeBexConnectionDetails details)
        {
            OperationLogger.Debug(details.GardeBexPluginHost, $"Received request type Control '{requestData.ControlType.GetDescription()}' for {requestData.EntityId}");
            if (!details.Settings.CanControl)
            {
                return new ResponseData("Request was not authorised", RequestResult.NotAuthorized, requestData.CorrelationId);
            }

            var result = false;
            switch (requestData.ControlType)
            {
                case ControlType.Pulse:
                    result = details.DatabaseManager.AuxPulse(requestData.EntityId);
                    break;
                case ControlType.On:
                    result = details.DatabaseManager.AuxActive(requestData.EntityId);
                    break;
                case ControlType.Off:
                    result = details.DatabaseManager.AuxInactive(requestData.EntityId);
                    break;
                case ControlType.Lock:
                    result = details.DatabaseManager.DoorLock(requestData.EntityId);
                    break;
                case ControlType.Unlock:
                    result = details.DatabaseManager.DoorUnlock(requestData.EntityId);
                    break;
                case ControlType.UnlockLatched:
                    result = details.DatabaseManager.DoorUnlockLatched(requestData.EntityId);
                    break;
                case ControlType.Arm:
                    result = details.DatabaseManager.AreaArm(requestData.EntityId);
                    break;
                case ControlType.Disarm:
                    result = details.DatabaseManager.AreaDisarm(requestData.EntityId);
                    break;
                case ControlType.GlobalState1:
                    result = details.DatabaseManager.AuxSetGlobalState(requestData.EntityId, GlobalState.Off);
                    break;
                case ControlType.GlobalState8:
                    result = details.DatabaseManager.AuxSetGlobalState(requestData.EntityId, GlobalState.On);
                    break;
                default:
                    return new ResponseData($"Unknown requestType '{requestData.ControlType}'", RequestResult.Error, requestData.CorrelationId);
            }

            if (!result)
            {
                return new ResponseData($"Request '{requestData.ControlType}' failed", RequestResult.ServerError, requestData.CorrelationId);
            }

            return ResponseData.Success(requestData.CorrelationId);
        }

        private static ResponseData HandleSendEventsCommand(RequestData requestData, GardeBexConnectionDetails details)
        {
            if (details.SendEvents || !details.Settings.CanSendEvents)
            {
                return new ResponseData("No linked Milestone client", RequestResult.NotAuthorized, requestData.CorrelationId);
            }

            details.DatabaseManager.ResetReview();
            details.DatabaseManager.StartReview();
            details.SendEvents = true;
            OperationLogger.LogLine(details.GardeBexPluginHost, $"Connection #{details.Id} sending events.");

            return ResponseData.Success(requestData.CorrelationId);
        }

        public static void StopSendingEvents(GardeBexConnectionDetails details)
        {
            details.SendEvents = false;
        }

        public static void DatabaseManager_ReviewReceived(GardeBexConnectionDetails details, IEnumerable<ReviewDetails> review)
        {
            if (!details.SendEvents)
            {
                return;
            }

            try
            {
                if (review.Any())
                {
                    //if we have a channel open
                    if (details.TcpClient != null)
                    {
                        if (details.TcpClient.Connected)
                        {
                            //write the review out on the channel
                            details.TcpClient.Send(review.ToDataContainer());
                            OperationLogger.Debug(details.GardeBexPluginHost, $"DatabaseManager_ReviewReceived({review.Count()}) -> connId #{details.Id}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OperationLogger.LogLine(details.GardeBexPluginHost, $"An error occured sending data from the server {details.Id}", ex);
            }
        }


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

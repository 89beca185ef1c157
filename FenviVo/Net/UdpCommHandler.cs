/*
 * Sends and receives UDP datagrams over one UdpClient, using a transmitter thread and a receiver
 * thread started through the base class. Init binds the client and starts the threads. Send and
 * SendTo only queue a message; the transmitter thread later takes it off _transmitterThreadQueue
 * and sends it. The receiver thread blocks on the client, copies each datagram and dispatches it
 * as a NetEventArgs with its sender. Both threads share _socket, _reportErrors and the
 * last-activity time, and UnInit closes the socket before stopping the threads so the blocked
 * receive ends.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;

using FenviVo.Generic;
using FenviVo.Events;
using FenviVo.Threading;

namespace FenviVo.Net
{
    /// <summary>
    /// Extended UdpClient that provides access to Socket
    /// </summary>
    public class UdpClientEx : UdpClient
    {
        public UdpClientEx(IPEndPoint remoteEP) : base(remoteEP) { }
        public UdpClientEx(ushort localPort) : base(localPort) { }
        public UdpClientEx() : base() { }

        /// <summary>
        /// Exposes the Socket that UdpClient keeps in its protected Client property, giving code
        /// outside the subclass direct access to it.
        /// </summary>
        public Socket Socket
        {
            get { return base.Client; }
        }
    }

    // Handles UDP related communication for a particular UDP connection.
    // Uses a UDP client on given port.

    public class UdpCommHandler : CommHandler
    {
        /// <summary>
        /// Udp Client object used by this instance to send/receive
        /// </summary>
        private UdpClientEx _socket = null;

        #region Constructors

        /// <summary>
        /// These only pass settings to the base class; no socket exists until Init is called.
        /// </summary>
        public UdpCommHandler(ushort localPort) : base(localPort) { }
        public UdpCommHandler(ushort localPort, IPEndPoint remoteEP) : base(localPort, remoteEP) { }
        public UdpCommHandler(IPEndPoint remoteEP) : base(remoteEP) { }

        #endregion

        /// <summary>
        /// Transmitter thread procedure
        /// </summary>
        override protected void TransmitterThreadProc()
        {
            // Queued messages are handled one at a time until Dequeue returns false; a message
            // whose ID is not TM_SEND is taken off the queue and ignored.
            ThreadMessage msg = null;
            while (_transmitterThreadQueue.Dequeue(out msg))
            {
                switch (msg.ID)
                {
                    case CommThreadMessage.TM_SEND:
                            try
                            {
                                byte[] msgBytes = (msg as CommThreadMessage).Message;
                                IPEndPoint remoteEP = (msg as CommThreadMessage).RemoteEP;
                                // The destination comes from the queued message rather than
                                // _remoteEP, which is how SendTo reaches endpoints other than the
                                // configured one.
                                _socket.Send(msgBytes, msgBytes.Length, remoteEP);  // blocking
                                // Recorded only after a send that did not throw, so it marks the
                                // last successful send or receive.
                                this._lastSendReceiveOccurredAt = DateTime.Now;
                            }
                            catch (Exception e)
                            {
                                // The exception is caught so the thread keeps serving the queue;
                                // once UnInit clears _reportErrors, send failures are dropped
                                // without logging or notification.
                                if (_reportErrors)
                                {
                                    Logger.WriteLog(this.ToString() + e.Message, Logger.LL_ERROR);
                                    Logger.WriteLog(this.ToString() + e.StackTrace, Logger.LL_ERROR);
                                    //-- notify handlers
                                    NotifyErrorEventListeners(new ErrorEventArgs(ErrorEventArgs.eType.tUdpSocketError, e.Message));
                                }
                            }
                            break;
                }
            }
        }

        /// <summary>
        /// Receiver thread procedure
        /// </summary>
        protected override void ReceiverThreadProc()
        {
            Logger.WriteLog(this.ToString() + "started...", Logger.LL_NET_RECEIVED);
            // After a receive error, the inner loop is entered again while _socket is still set;
            // once UnInit sets it to null, both loops end.
            while (_socket != null)
            {
                try
                {
                    while (_socket != null)
                    {
                        IPEndPoint remoteEP = null;
                        // Receive blocks until a datagram arrives and fills remoteEP with its
                        // sender; closing the socket from UnInit makes it throw, which ends the
                        // wait.
                        byte[] temp = _socket.Receive(ref remoteEP);  // blocking
                        if (temp != null && temp.Length >= 0)
                        {
                            // The datagram is copied into a fresh array before dispatch, so
                            // listeners get an array separate from the one Receive returned.
                            byte[] msgBytes = new byte[temp.Length];
                            Util.CopyArray(temp, 0, msgBytes, 0, temp.Length);
                            DispatchEvent(new NetEventArgs(msgBytes, remoteEP));
                            this._lastSendReceiveOccurredAt = DateTime.Now;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (_reportErrors)
                    {
                        Logger.WriteLog(this.ToString() + e.Message, Logger.LL_ERROR);
                        Logger.WriteLog(this.ToString() + e.StackTrace, Logger.LL_ERROR);
                    }
                    // Any receive failure marks the handler inactive, including the one caused by
                    // closing the socket.
                    _isActive = false;
                }
            }
        }

        /// <summary>
        /// Should be called before use.
        /// </summary>
        public override bool Init()
        {
            bool status = false;

            // Reporting is enabled before the socket and threads exist, so failures from the first
            // send on are logged and passed to error listeners.
            _reportErrors = true;
            try
            {
                // A local port of 0 binds the client to a port the system picks, so the receiver
                // can wait on it before the first send; otherwise it is bound to that port.
                _socket = (_localPort == 0
                            ? new UdpClientEx(new IPEndPoint(IPAddress.Any, 0))
                            : new UdpClientEx(_localPort));
                status = StartThreads();
            }
            catch (Exception e)
            {
                Logger.WriteLog(this.ToString() + e.Message, Logger.LL_ERROR);
                Logger.WriteLog(this.ToString() + e.StackTrace, Logger.LL_ERROR);
                //-- cleanup
                if (_socket != null)
                {
                    try
                    {
                        // A client created before StartThreads failed is closed and cleared, so a
                        // failed Init keeps no bound port and returns false.
                        _socket.Close();
                        _socket = null;
                    }
                    catch (Exception) { _socket = null; }
                }
            }
            return status;
        }

        /// <summary>
        /// Should be called when done using UdpCommHandler.
        /// </summary>
        public override bool UnInit()
        {
            bool status = false;
            // Reporting is turned off first so the expected exception from the receiver's
            // interrupted Receive is not logged as an error.
            _reportErrors = false;
            try
            {
                // First close socket
                if (_socket != null)
                {
                    // The socket is closed and cleared before StopThreads so the receiver thread,
                    // blocked in Receive, is released and its loop then sees _socket as null.
                    _socket.Close();
                    _socket = null;
                }
                // Stop our threads
                status = StopThreads();
            }
            catch (Exception e)
            {
                Logger.WriteLog(this.ToString() + e.Message, Logger.LL_ERROR);
                Logger.WriteLog(this.ToString() + e.StackTrace, Logger.LL_ERROR);
            }
            return status;
        }

        /// <summary>
        /// Sends bytes to pre-configured destination.
        /// </summary>
        public override bool Send(byte[] msg)
        {
            // True means the message was queued, not sent; a failure while sending is reported
            // later on the transmitter thread through the error listeners. Without a configured
            // remote endpoint nothing is queued and false is returned.
            bool status = false;
            if (_remoteEP != null)
            {
                _transmitterThreadQueue.Enqueue(new CommThreadMessage(CommThreadMessage.TM_SEND,
                    msg, _remoteEP));
                status = true;
            }
            else Logger.WriteLog(this.ToString() + "UdpCommHandler.Send: unknown remote endpoint.");
            return status;
        }

        /// <summary>
        /// Sends bytes to given destination.
        /// </summary>
        public override bool SendTo(byte[] msg, IPEndPoint remoteEP)
        {
            // Queues the same way as Send but with a per-call destination; a null endpoint is
            // logged and rejected with false.
            bool status = false;
            if (remoteEP != null)
            {
                _transmitterThreadQueue.Enqueue(new CommThreadMessage(CommThreadMessage.TM_SEND,
                    msg, remoteEP));
                status = true;
            }
            else Logger.WriteLog(this.ToString() + "UdpCommHandler.SendTo: invalid remote endpoint.");
            return status;
        }

        public override string ToString()
        {
            // Every log line in this class starts with this text, hence the trailing space; for
            // local port 5000 and no remote endpoint it gives "<UDP client (local port 5000) for
            // any destination> ".
            return string.Format("<UDP client (local port {0}) for {1}> ", this._localPort,
                (_remoteEP != null ? _remoteEP.ToString() : "any destination"));
        }

        #region IP Multicast stuff

        /// <summary>
        /// Adds UdpClient to a multicast group.
        /// </summary>
        public override bool JoinMulticastGroup(IPAddress multicastAddr)
        {
            // Each multicast method calls straight into the client, so it needs a successful Init;
            // before that or after UnInit, _socket is null, and the resulting exception is caught
            // and logged, and the join methods return false.
            bool status = false;
            try
            {
                _socket.JoinMulticastGroup(multicastAddr);
                status = true;
            }
            catch (Exception e)
            {
                Logger.WriteLog(this.ToString() + e.Message, Logger.LL_ERROR);
                Logger.WriteLog(this.ToString() + e.StackTrace, Logger.LL_ERROR);
            }
            return status;
        }

        public override bool JoinMulticastGroup(int ifindex, IPAddress multicastAddr)
        {
            bool status = false;
            try
            {
                // ifindex picks, by its index, the local network interface on which the group is
                // joined.
                _socket.JoinMulticastGroup(ifindex, multicastAddr);
                status = true;
            }
            catch (Exception e)
            {
                Logger.WriteLog(this.ToString() + e.Message, Logger.LL_ERROR);
                Logger.WriteLog(this.ToString() + e.StackTrace, Logger.LL_ERROR);
            }
            return status;

        }

        public override bool JoinMulticastGroup(IPAddress multicastAddr, int timeToLive)
        {
            bool status = false;
            try
            {
                // timeToLive also sets the multicast time-to-live the client uses for outgoing
                // datagrams.
                _socket.JoinMulticastGroup(multicastAddr, timeToLive);
                status = true;
            }
            catch (Exception e)
            {
                Logger.WriteLog(this.ToString() + e.Message, Logger.LL_ERROR);
                Logger.WriteLog(this.ToString() + e.StackTrace, Logger.LL_ERROR);
            }
            return status;
        }

        public override void DropMulticastGroup(IPAddress multicastAddr)
        {
            try
            {
                // Dropping returns nothing to the caller; any failure is only logged.
                _socket.DropMulticastGroup(multicastAddr);
            }
            catch (Exception e)
            {
                Logger.WriteLog(this.ToString() + e.Message, Logger.LL_ERROR);
                Logger.WriteLog(this.ToString() + e.StackTrace, Logger.LL_ERROR);
            }
        }

        public override void DropMulticastGroup(IPAddress multicastAddr, int ifindex)
        {
            try
            {
                // Leaves the group on the interface given by ifindex; the arguments come in the
                // reverse order of the joining overload.
                _socket.DropMulticastGroup(multicastAddr, ifindex);
            }
            catch (Exception e)
            {
                Logger.WriteLog(this.ToString() + e.Message, Logger.LL_ERROR);
                Logger.WriteLog(this.ToString() + e.StackTrace, Logger.LL_ERROR);
            }
        }

        #endregion
    }
}

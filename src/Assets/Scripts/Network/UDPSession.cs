/*
 * Runs a UDP endpoint that binds to the first free port in a range, receives datagrams that each
 * hold one packet, and sends queued packets one at a time to a single destination. Like the TCP
 * session, its socket callbacks only add NxUDPNetEvent records to a locked queue, and
 * ProcessNetwork raises PacketEvent or SocketErrorEvent from them on the caller's thread. Only
 * RecvPacket and SocketError records are produced here. Bind starts the receive loop, and
 * SetSendEndPoint must run before SendPacket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// One queued network event. Which fields are filled depends on evtType: szMsg is used for errors,
/// packet for received data, and RemoteEP for connects.
/// </summary>
public class NxUDPNetEvent {
	public EvtType evtType;

	public string szMsg;

	public IPEndPoint RemoteEP;

    public NxPacket  packet;

	public enum EvtType {
		Connect,
		ConnectFailed,
		LocalDisconnected,
		RemoteDisconnected,
		RecvPacket,
		SocketError,
	}
}

class UDPSession : IDisposable {
    public delegate void OnPacket(NxPacket packet);
    public delegate void OnSocketError(string errMsg);
    
    public event OnPacket          PacketEvent              = null;
    public event OnSocketError     SocketErrorEvent         = null;

    Socket _socket          = null;
    EndPoint _sendEndPoint  = null;
    EndPoint _recvEndPoint  = null;

    byte[] m_RecvBuffer     = new byte[NxPacket.PACKETBUFFERSIZE];

    List<ArraySegment<byte>>    m_SendQueue     = new List<ArraySegment<byte>>();
    List<NxUDPNetEvent>         m_NetEventQueue = new List<NxUDPNetEvent>();

    public UDPSession() {
        _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
    }

    public bool Bind(UInt16 nDefaltPort) {
        // Tries up to 100 ports in a row. For example, with 5000 and 5001 taken, Bind(5000) binds
        // 5002. Every failure is swallowed, and false means the whole range failed.
        for (int i = 0; i < 100; ++nDefaltPort, i++) {
            IPEndPoint ep = new IPEndPoint(IPAddress.Any, nDefaltPort);
            _recvEndPoint = ep;

            try {
                _socket.Bind(_recvEndPoint);
                // Receiving starts only after a successful bind, and it keeps itself going from
                // _OnReceiveCallBack.
                _WaitForRecv();
                return true;
            }
            catch {

            }
        }

        return false;
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public virtual void Dispose(bool disposing) {
        if (disposing) {
            // Cleanup managed objects
            if (_socket != null) {
                _socket.Close();
            }
        }
        // Cleanup unmanaged object
    }

    public void SetSendEndPoint(IPEndPoint ep) {
        _sendEndPoint = ep;
    }

    public void SendPacket(NxPacket packet) {
        try {
            lock (m_SendQueue) {
                byte[] buffer = new byte[packet.GetPacketSize()];
                Array.Copy(packet.GetPacketBuffer(), buffer, packet.GetPacketSize());
                m_SendQueue.Add(new ArraySegment<byte>(buffer, 0, packet.GetPacketSize()));

                // A count of 1 means nothing is in flight, so this packet is sent now. Later
                // packets are started from _OnSendCallBack.
                if (m_SendQueue.Count == 1) {
                    ArraySegment<byte> segment = m_SendQueue[0];
                    try {
                        _socket.BeginSendTo(segment.Array, segment.Offset, segment.Count, SocketFlags.None, _sendEndPoint, _OnSendCallBack, null);
                    }
                    catch {
                        // If the send cannot start, the packet is taken off the queue so it does
                        // not block later sends. It is then rethrown, so a SocketException becomes
                        // a SocketError event.
                        m_SendQueue.RemoveAt(0);
                        throw;
                    }
                }
            }
        }
        catch (SocketException se) {
            lock (m_NetEventQueue) {
                NxUDPNetEvent evt = new NxUDPNetEvent();
                evt.evtType = NxUDPNetEvent.EvtType.SocketError;
                evt.szMsg = se.ToString();

                m_NetEventQueue.Add(evt);
            }
        }
    }

    void _OnReceiveCallBack(IAsyncResult IAR) {
        try {
            Socket s = (Socket)IAR.AsyncState;
            // EndReceiveFrom overwrites _recvEndPoint with the sender's address. That field is
            // also what the next BeginReceiveFrom passes by ref.
            int received = s.EndReceiveFrom(IAR, ref _recvEndPoint);

            if (received > 0) {
                NxPacket packet = new NxPacket();
                packet.CopyToBuffer(m_RecvBuffer, (UInt16)received);

                // A datagram that is not a valid packet, or that is shorter than its declared
                // size, is dropped without an event. Unlike TCP, these bytes are not decrypted.
                if (packet.IsValidPacket() && (UInt16)received >= packet.GetPacketSize()) {
                    DispatchPacket(packet);
                }
            }

            _WaitForRecv();
        }
        catch (SocketException se) {
            lock (m_NetEventQueue) {
                NxUDPNetEvent evt = new NxUDPNetEvent();
                evt.evtType = NxUDPNetEvent.EvtType.SocketError;
                evt.szMsg = se.ToString();

                m_NetEventQueue.Add(evt);
            }

            // The loop is restarted after an error so that one bad datagram does not stop
            // receiving. If the socket has been closed, the resulting ObjectDisposedException ends
            // the loop quietly.
            try {
                _WaitForRecv();
            }
            catch (SocketException) {
            }
            catch (ObjectDisposedException) {
            }
        }
        catch (ObjectDisposedException) {
        }
    }

    void _OnSendCallBack(IAsyncResult IAR) {
        string errMsg = null;
        int sentbyte = -1;

        // 1. EndSend()
        try {
            sentbyte = _socket.EndSendTo(IAR);
        }
        catch (SocketException se) {
            errMsg = se.ToString();
        }
        catch (ObjectDisposedException) {
            return;
        }

        // 2. Issue next send
        lock (m_SendQueue) {
            // A failed EndSendTo leaves sentbyte at -1 and skips the length check. A short send
            // only records an error, and the packet is not resent.
            if (sentbyte >= 0 && m_SendQueue[0].Count != sentbyte) {
                errMsg = "_OnSendCallBack Sentbyte missmatch";
            }

            // Remove sent packet from queue
            m_SendQueue.RemoveAt(0);

            // Issue next send
            while (m_SendQueue.Count > 0) {
                try {
                    ArraySegment<byte> segment = m_SendQueue[0];
                    _socket.BeginSendTo(segment.Array, segment.Offset, segment.Count, SocketFlags.None, _sendEndPoint, _OnSendCallBack, null);
                    break;
                }
                catch (SocketException se) {
                    errMsg = se.ToString();
                    m_SendQueue.RemoveAt(0);
                }
                catch (ObjectDisposedException) {
                    break;
                }
            }
        }

        // At most one SocketError event is queued per callback, and it is queued outside the
        // send-queue lock.
        if (errMsg != null) {
            lock (m_NetEventQueue) {
                NxUDPNetEvent evt = new NxUDPNetEvent();
                evt.evtType = NxUDPNetEvent.EvtType.SocketError;
                evt.szMsg = errMsg;

                m_NetEventQueue.Add(evt);
            }
        }
    }

    public void _WaitForRecv() {
        if (_socket != null) {
            _socket.BeginReceiveFrom(m_RecvBuffer, 0, NxPacket.PACKETBUFFERSIZE, SocketFlags.None, ref _recvEndPoint, _OnReceiveCallBack, _socket);
        }
    }

    public void DispatchPacket(NxPacket packet) {
        lock (m_NetEventQueue) {
            NxUDPNetEvent evt = new NxUDPNetEvent();
            evt.evtType = NxUDPNetEvent.EvtType.RecvPacket;
            evt.packet = packet;
            m_NetEventQueue.Add(evt);
        }
    }

    /// <summary>
    /// Drains the queue in order and raises the events on the calling thread while holding the
    /// queue lock.
    /// </summary>
    public void ProcessNetwork() {
        lock (m_NetEventQueue) {
            while (m_NetEventQueue.Count > 0) {
                NxUDPNetEvent evt = m_NetEventQueue[0];
                m_NetEventQueue.RemoveAt(0);

                switch (evt.evtType) {
                    case NxUDPNetEvent.EvtType.RecvPacket:
                        FirePacketEvent(evt.packet);
                        break;
                    case NxUDPNetEvent.EvtType.SocketError:
                        FireSocketErrorEvent(evt.szMsg);
                        break;
                    default:
                        break;
                }
            }
        }
    }

    void FirePacketEvent(NxPacket packet) {
        if (PacketEvent != null) {
            PacketEvent(packet);
        }
    }

    void FireSocketErrorEvent(string errMsg) {
        if (SocketErrorEvent != null) {
            SocketErrorEvent(errMsg);
        }
    }

    /// <summary>
    /// Removes both subscribers. The socket and any queued events are left as they are.
    /// </summary>
    public void Clear() {
        PacketEvent = null;
        SocketErrorEvent = null;
    }
}

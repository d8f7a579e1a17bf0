/*
 * Runs a TCP client whose socket callbacks, which come from background threads, only add event
 * records to a locked queue. ProcessNetwork drains that queue and raises the public events, so
 * handlers run on whichever thread calls it. Outgoing packets are encrypted with a running
 * sequence byte, copied and queued, and only one BeginSend is outstanding at a time. Incoming
 * bytes build up in a reassembly buffer until at least one whole valid packet can be cut off,
 * decrypted and queued. ConnectTo must succeed before sends or receives do anything.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

class TCPSession : IDisposable {
    public delegate void OnConnected(IPEndPoint address);
    public delegate void OnConnectFailed(string errMsg);
    public delegate void OnLocalDisconnected();
    public delegate void OnRemoteDisconnected(string errMsg);
    public delegate void OnPacket(NxPacket packet);
    public delegate void OnSocketError(string errMsg);

    public event OnConnected       ConnectedEvent           = null;
    public event OnConnectFailed   ConnectFailedEvent       = null; 
    public event OnLocalDisconnected LocalDisconnectedEvent = null;
    public event OnRemoteDisconnected RemoteDisconnectedEvent = null;
	public event OnPacket          PacketEvent              = null;
    public event OnSocketError     SocketErrorEvent         = null;

	Socket	_socket = null;

    /// <summary>
    /// m_RecvBuffer takes each raw read. Those bytes are then appended to m_PacketBuffer, which
    /// holds m_nReceivedSize bytes not yet framed, and m_TempBuffer is scratch space for moving
    /// leftover bytes to the front.
    /// </summary>
    byte[] m_RecvBuffer     = new byte[NxPacket.PACKETBUFFERSIZE];
    byte[] m_PacketBuffer   = new byte[NxPacket.PACKETBUFFERSIZE];
    byte[] m_TempBuffer     = new byte[NxPacket.PACKETBUFFERSIZE];
    int    m_nReceivedSize  = 0;

    /// <summary>
    /// Each entry is a private copy of an encrypted packet, and the head entry is the one currently
    /// being sent. It is guarded by its own lock, separate from the event queue.
    /// </summary>
    List<ArraySegment<byte>> _sendQueue = new List<ArraySegment<byte>>( );

    List<NxTCPNetEvent>      _netEventQueue   = new List<NxTCPNetEvent>( );

    /// <summary>
    /// Passed to Encrypt and bumped once for each packet queued, so packets are numbered in send
    /// order.
    /// </summary>
    byte   m_cSeq           = 0;

	public TCPSession( AddressFamily addrFam ) {
		_socket = new Socket( addrFam, SocketType.Stream, ProtocolType.Tcp );
		// Disables Nagle batching, so small packets go out without waiting to be merged.
		_socket.NoDelay = true;
	}

	public void Dispose( ) {
		Dispose( true );
		GC.SuppressFinalize( this );
	}

	public virtual void Dispose( bool disposing ) {
		if( disposing ) {
			// Cleanup managed objects

		}
		// Cleanup unmanaged object
	}

    /// <summary>
    /// The connect finishes in _OnConnectCallBack. Only a synchronous SocketException is turned
    /// into a ConnectFailed event here; other exception types reach the caller.
    /// </summary>
    public void ConnectTo( IPAddress address, ushort port ) { 
        try {
	        IPEndPoint endPoint = new IPEndPoint( address, port );
	        _socket.BeginConnect( endPoint, _OnConnectCallBack, _socket );
        }
        catch( SocketException se ) {
            lock( _netEventQueue ) {
                NxTCPNetEvent evt = new NxTCPNetEvent( );
                evt.evtType = NxTCPNetEvent.EvtType.ConnectFailed;
                evt.szMsg   = se.ToString( );
                
                _netEventQueue.Add( evt );
            }
        }
    }

	public void Disconnect( ) {
		// Does nothing on a socket that is not connected. Any exception from Shutdown or Close is
		// swallowed, and in that case no LocalDisconnected event is queued.
		if( _socket.Connected ) {
		    try {
                _socket.Shutdown( SocketShutdown.Both );
                _socket.Close( );

                if( false == _socket.Connected ) {
                    lock( _netEventQueue ) {
                        NxTCPNetEvent evt = new NxTCPNetEvent( );
                        evt.evtType = NxTCPNetEvent.EvtType.LocalDisconnected;
                        _netEventQueue.Add( evt );
                    }
                }
            }
			catch{ }
		}
	}

	public void SendPacket( NxPacket packet ) {
		if( false == _socket.Connected ) {
			return;
		}

        try {
            lock( _sendQueue ) {
                // Encryption happens before the copy, so the queued bytes are the encrypted form,
                // and m_cSeq moves only when a packet is actually queued.
                packet.Encrypt( m_cSeq );

                byte[] buffer = new byte[packet.GetPacketSize( )];
                Array.Copy( packet.GetPacketBuffer( ), buffer, packet.GetPacketSize( ) );
                _sendQueue.Add( new ArraySegment<byte>( buffer, 0, packet.GetPacketSize( ) ) );

                ++m_cSeq; 

                // A count of 1 means the queue was empty before this packet, so no send is in
                // flight and this one starts the chain. Otherwise _OnSendCallBack will start it
                // once the earlier entries finish.
                if( 1 == _sendQueue.Count ) {
                    ArraySegment<byte> segment = _sendQueue[0];
                    _socket.BeginSend( segment.Array, segment.Offset, segment.Count, SocketFlags.None, _OnSendCallBack, null );
                }
            }
        }
        catch( SocketException se ) {
            lock( _netEventQueue ) {
                NxTCPNetEvent evt = new NxTCPNetEvent( );
                evt.evtType = NxTCPNetEvent.EvtType.SocketError;
                evt.szMsg   = se.ToString( );

                _netEventQueue.Add( evt );
            }
        }
	}

    void _OnConnectCallBack( IAsyncResult IAR ) { 
        try {
	        Socket s = (Socket)IAR.AsyncState;
            // The remote endpoint is read before EndConnect and stored in the Connect event.
            IPEndPoint ep = (IPEndPoint) s.RemoteEndPoint;

            s.EndConnect( IAR );
            // Receiving is started before the Connect event is queued, so packets may already be
            // arriving by the time handlers see the connection.
            _WaitForRecv( );

	        lock( _netEventQueue ) {
                NxTCPNetEvent evt = new NxTCPNetEvent( );
                evt.evtType = NxTCPNetEvent.EvtType.Connect;
                evt.RemoteEP = ep;

                _netEventQueue.Add( evt );
            }
        }
        catch( SocketException se ) { 
            // Only these three error codes produce ConnectFailed. Other socket errors during
            // connect queue no event.
            if( se.SocketErrorCode == SocketError.NotConnected || se.SocketErrorCode == SocketError.ConnectionRefused || se.SocketErrorCode == SocketError.TimedOut ) {
                lock( _netEventQueue ) {
                    NxTCPNetEvent evt = new NxTCPNetEvent( );
                    evt.evtType = NxTCPNetEvent.EvtType.ConnectFailed;
                    evt.szMsg = se.ToString( );
                    _netEventQueue.Add( evt );
                }        
            }
        }
    }

    void _OnReceiveCallBack( IAsyncResult IAR ) { 
        try {
            Socket s = (Socket)IAR.AsyncState;
            int received = s.EndReceive( IAR );

            // A read of zero bytes means the peer closed the stream. In that case the else branch
            // queues RemoteDisconnected and does not start another receive.
            if( received > 0 ) {
                Array.Copy( m_RecvBuffer, 0, m_PacketBuffer, m_nReceivedSize, received );
                m_nReceivedSize += received;

                // Cuts as many complete packets as the buffer holds. For example, with 10 bytes
                // buffered and a 6-byte packet at the front, one packet is dispatched, 4 bytes
                // move to offset 0, and the loop tries again on those 4.
                while( m_nReceivedSize > 0 ) {
                    //new PacketBuffer 
                    NxPacket packet = new NxPacket( );

                    packet.CopyToBuffer( m_PacketBuffer, (UInt16)m_nReceivedSize );
                    // Either an invalid header or fewer bytes than the declared size ends the
                    // loop. The bytes stay buffered until the next read adds more.
                    if( packet.IsValidPacket( ) && (UInt16)m_nReceivedSize >= packet.GetPacketSize( ) ) {
                        UInt16 packetSize = packet.GetPacketSize( );
                        m_nReceivedSize -= packetSize;
                        if( m_nReceivedSize > 0 ) {
                            // The leftover tail goes through m_TempBuffer, then back to the start
                            // of m_PacketBuffer, so the next packet always begins at offset 0.
                            Array.Clear( m_TempBuffer, 0, m_TempBuffer.Length );
                            Array.Copy( m_PacketBuffer, packetSize, m_TempBuffer, 0, m_nReceivedSize );

                            Array.Clear( m_PacketBuffer, 0, m_PacketBuffer.Length );
                            Array.Copy( m_TempBuffer, 0, m_PacketBuffer, 0, m_nReceivedSize );
                        }

                        packet.Decrypt( );
                        DispatchPacket( packet );
                    }
                    else {
                        break;
                    }
                }
        
                _WaitForRecv( );
            }
            else { 
                lock( _netEventQueue ) {
                    NxTCPNetEvent evt = new NxTCPNetEvent();
                    evt.evtType = NxTCPNetEvent.EvtType.RemoteDisconnected;
                    _netEventQueue.Add( evt );
                }
            }
        }
        catch( SocketException se ) {
            // A reset connection is reported as a remote disconnect. Any other socket error
            // becomes a SocketError event, and in both cases receiving stops.
            if( se.SocketErrorCode == SocketError.ConnectionReset ) {
                lock( _netEventQueue ) {
                    NxTCPNetEvent evt = new NxTCPNetEvent();
                    evt.evtType = NxTCPNetEvent.EvtType.RemoteDisconnected;
                    evt.szMsg = se.ToString( );
                    _netEventQueue.Add( evt );
                }
            }
            else { 
                lock( _netEventQueue ) { 
                    NxTCPNetEvent evt = new NxTCPNetEvent();
                    evt.evtType = NxTCPNetEvent.EvtType.SocketError;
                    evt.szMsg = se.ToString( );
                    _netEventQueue.Add( evt );
                }
            }
        }
    }

    void _OnSendCallBack( IAsyncResult IAR ) {
        // 1. EndSend()
        int sentbyte = _socket.EndSend( IAR );

        // 2. Issue next send
        lock( _sendQueue ) {
            // The head entry is removed only when every byte of it was sent, and then the next
            // entry is started. A partial send throws instead, and this runs on the socket's
            // callback thread.
            if( _sendQueue[0].Count == sentbyte ) {
                // Remove sent packet from queue
                _sendQueue.RemoveAt( 0 );

                // Issue next send
                if( _sendQueue.Count > 0 ) {
                    ArraySegment<byte> segment = _sendQueue[0];
                    _socket.BeginSend( segment.Array, segment.Offset, segment.Count, SocketFlags.None, _OnSendCallBack, null );
                }
            }
            else {
                throw new ArgumentException( "_OnSendCallBack Sentbyte missmatch" );
            }
        }
    }

    public void _WaitForRecv( ) {
		if( _socket.Connected ) {
            // The read length is capped at the free space left in m_PacketBuffer, so appending the
            // received bytes at m_nReceivedSize cannot run past its end.
            _socket.BeginReceive( m_RecvBuffer, 0, NxPacket.PACKETBUFFERSIZE - m_nReceivedSize, SocketFlags.None, _OnReceiveCallBack, _socket );
        }
    }

    public void DispatchPacket( NxPacket packet ) { 
        lock( _netEventQueue ) { 
            NxTCPNetEvent evt = new NxTCPNetEvent();
            evt.evtType = NxTCPNetEvent.EvtType.RecvPacket;
            evt.packet = packet;
            _netEventQueue.Add( evt );
        }
    }

    /// <summary>
    /// Call this regularly from the thread that should run the handlers. Events fire in the order
    /// they were queued. Handlers run while the queue lock is held, so socket callbacks that try to
    /// queue events wait until this returns.
    /// </summary>
    public void ProcessNetwork( ) {
		lock( _netEventQueue ) { 
			while( _netEventQueue.Count > 0 ) {
				NxTCPNetEvent evt = _netEventQueue[0];
				_netEventQueue.RemoveAt( 0 );
				
				switch( evt.evtType ) {
					case NxTCPNetEvent.EvtType.Connect:
					    FireConnectedEvent( evt.RemoteEP );
						break;
					case NxTCPNetEvent.EvtType.ConnectFailed:
						FireConnectFailedEvent( evt.szMsg );
						break;
					case NxTCPNetEvent.EvtType.LocalDisconnected:
						FireLocalDisconnectedEvent( );
						break;
					case NxTCPNetEvent.EvtType.RemoteDisconnected:
						FireRemoteDisconnectedEvent( evt.szMsg );
						break;
					case NxTCPNetEvent.EvtType.RecvPacket:
						FirePacketEvent( evt.packet );
						break;
                    case NxTCPNetEvent.EvtType.SocketError:
                        FireSocketErrorEvent( evt.szMsg );
                        break;
					default:
						break;
				}
            }
        }
    }

    void FireConnectedEvent( IPEndPoint address ) { 
        if( null != ConnectedEvent ) {
            ConnectedEvent( address );
        }
    }

    void FireConnectFailedEvent( string errMsg ) {
        if( ConnectFailedEvent != null ) {
            ConnectFailedEvent( errMsg );
        }
    }

    void FireLocalDisconnectedEvent( ) {
        if( null != LocalDisconnectedEvent ) {
            LocalDisconnectedEvent( );
        }
    }

    void FireRemoteDisconnectedEvent( string errMsg ) {
        if( RemoteDisconnectedEvent != null ) {
            RemoteDisconnectedEvent( errMsg );
        }
    }

    void FirePacketEvent( NxPacket packet ) {
        if( PacketEvent != null ) {
            PacketEvent( packet );
        }        
    }

    void FireSocketErrorEvent( string errMsg ) {
        if( SocketErrorEvent != null ) { 
            SocketErrorEvent( errMsg );
        }
    }

    /// <summary>
    /// Removes every subscriber. Events queued afterwards are still drained by ProcessNetwork but
    /// reach no handler.
    /// </summary>
    public void Clear( ) {
        ConnectedEvent           = null;
        ConnectFailedEvent       = null;
        LocalDisconnectedEvent   = null;
        RemoteDisconnectedEvent  = null;
        PacketEvent              = null;
        SocketErrorEvent         = null;
    }
}

// Stand-in for the game's PvP server: NxPacket frames over TCP on loopback; pairs two players of a map (or one with the AI), starts the match and relays the in-game packets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class PvPServer
{
	// In-game requests and the answer each is relayed as: the sender's charId, then the request's own fields.
	static readonly Dictionary<eCSPacketId, GCProtocol> Relays = new Dictionary<eCSPacketId, GCProtocol>
	{
		{ eCSPacketId.CG_PLAYER_STATE_REQ, GCProtocol.GC_PLAYER_STATE_NOTI },
		{ eCSPacketId.CG_PLAYER_SWAP_REQ, GCProtocol.GC_PLAYER_SWAP_NOTI },
		{ eCSPacketId.CG_PLAYER_CLICK_REQ, GCProtocol.GC_PLAYER_CLICK_NOTI },
		{ eCSPacketId.CG_SHUFFLE_BOARD_REQ, GCProtocol.GC_SHUFFLE_BOARD_NOTI },
		{ eCSPacketId.CG_BREAK_SINGLE_ITEM_REQ, GCProtocol.GC_BREAK_SINGLE_ITEM_NOTI },
		{ eCSPacketId.CG_CREATE_ABILITY_REQ, GCProtocol.GC_CREATE_ABILITY_NOTI },
		{ eCSPacketId.CG_POWERUP_ATTACK_REQ, GCProtocol.GC_POWERUP_ATTACK_NOTI },
		{ eCSPacketId.CG_GAME_CHAT_REQ, GCProtocol.GC_GAME_CHAT_NOTI },
		{ eCSPacketId.CG_CREATURE_KILL_REQ, GCProtocol.GC_CREATURE_KILL_NOTI },
		{ eCSPacketId.CG_PLAYER_WIN_REQ, GCProtocol.GC_PLAYER_WIN_NOTI },
	};

	class Session
	{
		public Socket socket;
		public byte seq;
		public string accountSN = string.Empty, userName = string.Empty;
		public ushort charId;
		public int medal;
		public bool loaded;
		public Room room;
		public List<KeyValuePair<string, ushort>> creatures = new List<KeyValuePair<string, ushort>>();
	}

	class Room
	{
		public long index;
		public int mapId;
		public bool withAI, started;
		public List<Session> players = new List<Session>();
	}

	TcpListener _listener;
	readonly object _lock = new object();
	readonly List<Room> _rooms = new List<Room>();
	readonly List<Session> _sessions = new List<Session>();
	long _lastRoomIndex;

	public int Port { get; private set; }

	// Listens on 127.0.0.1:port (0 = a free port, then read Port).
	public void Start(int port)
	{
		_listener = new TcpListener(IPAddress.Loopback, port);
		_listener.Start();
		Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
		new Thread(Accept) { IsBackground = true, Name = "PvPServer" }.Start();
	}

	public void Stop()
	{
		_listener.Stop();
		lock (_lock)
			foreach (Session s in _sessions.ToArray())
				s.socket.Close();
	}

	void Accept()
	{
		while (true)
		{
			Socket socket;
			try
			{
				socket = _listener.AcceptSocket();
			}
			catch (Exception)
			{
				return;
			}
			socket.NoDelay = true;
			Session s = new Session { socket = socket };
			lock (_lock)
				_sessions.Add(s);
			new Thread(() => Serve(s)) { IsBackground = true, Name = "PvPSession" }.Start();
		}
	}

	void Serve(Session s)
	{
		try
		{
			// The client queues its connect event after posting its first receive: a hello sent at once could be handled before it knows it is connected.
			Thread.Sleep(100);
			Send(s, GCProtocol.GC_HELLO_NOTI, p => { });
			byte[] frame;
			while ((frame = ReadFrame(s.socket)) != null)
			{
				NxPacket packet = new NxPacket();
				packet.CopyToBuffer(frame, frame.Length);
				packet.Decrypt();
				lock (_lock)
					Handle(s, packet, frame.Length);
			}
		}
		catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
		{
		}
		s.socket.Close();
		lock (_lock)
		{
			_sessions.Remove(s);
			Leave(s);
		}
	}

	static byte[] ReadFrame(Socket socket)
	{
		byte[] header = new byte[NxPacket.PACKETHEADERSIZE];
		if (!ReadAll(socket, header, 0, header.Length))
			return null;
		byte[] frame = new byte[header.Length + BitConverter.ToUInt16(header, 0)];
		Array.Copy(header, frame, header.Length);
		return ReadAll(socket, frame, header.Length, frame.Length - header.Length) ? frame : null;
	}

	static bool ReadAll(Socket socket, byte[] buffer, int offset, int count)
	{
		while (count > 0)
		{
			int n = socket.Receive(buffer, offset, count, SocketFlags.None);
			if (n <= 0)
				return false;
			offset += n;
			count -= n;
		}
		return true;
	}

	void Send(Session to, GCProtocol id, Action<NxPacket> write)
	{
		NxPacket packet = new NxPacket((ushort)id);
		write(packet);
		lock (to)
		{
			packet.Encrypt(to.seq++);
			try
			{
				to.socket.Send(packet.GetPacketBuffer(), packet.GetPacketSize(), SocketFlags.None);
			}
			catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
			{
			}
		}
	}

	void SendRoom(Room room, GCProtocol id, Action<NxPacket> write)
	{
		foreach (Session s in room.players)
			Send(s, id, write);
	}

	void Handle(Session s, NxPacket packet, int size)
	{
		eCSPacketId id = (eCSPacketId)packet.GetId();
		GCProtocol relay;
		if (s.room != null && s.room.started && Relays.TryGetValue(id, out relay))
		{
			byte[] body = new byte[size - NxPacket.PACKETHEADERSIZE];
			Array.Copy(packet.GetPacketBuffer(), NxPacket.PACKETHEADERSIZE, body, 0, body.Length);
			SendRoom(s.room, relay, p =>
			{
				p.Write(s.charId);
				p.WriteData(body, body.Length);
			});
			return;
		}
		switch (id)
		{
			case eCSPacketId.CG_CHECK_AUTH_REQ:
				{
					string guid = null;
					packet.Read(ref guid);
					packet.Read(ref s.accountSN);
					packet.Read(ref s.userName);
					Send(s, GCProtocol.GC_CHECK_AUTH_RES, p =>
					{
						p.Write(ReturnCode.CC_RETURN_SIGNIN);
						p.Write(string.Empty);
					});
					break;
				}
			case eCSPacketId.CG_JOINGAME_REQ:
				{
					int mapId = 0;
					packet.Read(ref mapId);
					Leave(s);
					Room room = _rooms.FirstOrDefault(r => r.mapId == mapId && !r.withAI && r.players.Count == 1);
					if (room == null)
					{
						room = new Room { index = ++_lastRoomIndex, mapId = mapId };
						_rooms.Add(room);
					}
					room.players.Add(s);
					s.room = room;
					s.loaded = false;
					s.charId = (ushort)room.players.Count;
					Send(s, GCProtocol.GC_JOIN_GAME_RES, p =>
					{
						p.Write(true);
						p.Write(mapId);
						p.Write(room.index);
					});
					if (room.players.Count == 2)
					{
						SendRoom(room, GCProtocol.GC_USER_LIST_NOTI, p =>
						{
							p.Write(room.players.Count);
							foreach (Session player in room.players)
							{
								p.Write(player.accountSN);
								p.Write(player.userName);
							}
						});
						SendRoom(room, GCProtocol.GC_START_MAPLOAD_REQ, p => { });
					}
					break;
				}
			case eCSPacketId.CG_FORCE_START_GAME_REQ:
				if (s.room != null && s.room.players.Count == 1 && !s.room.withAI)
				{
					s.room.withAI = true;
					Send(s, GCProtocol.GC_START_MAPLOAD_REQ, p => { });
				}
				break;
			case eCSPacketId.CG_GAME_LOAD_COMPLETE_REQ:
				{
					ushort n = 0;
					packet.Read(ref s.medal);
					packet.Read(ref n);
					s.creatures.Clear();
					for (int i = 0; i < n; i++)
					{
						string name = null;
						ushort level = 0;
						packet.Read(ref name);
						packet.Read(ref level);
						s.creatures.Add(new KeyValuePair<string, ushort>(name, level));
					}
					s.loaded = true;
					if (s.room != null)
						TryStart(s.room);
					break;
				}
			case eCSPacketId.CG_SYNC_BOARD_REQ:
				if (s.room != null && s.room.started)
				{
					// the request carries 2-byte chars, the answer 1-byte items
					List<byte> items = ReadChars(packet), hps = ReadChars(packet);
					int tick = Environment.TickCount & int.MaxValue;
					SendRoom(s.room, GCProtocol.GC_SYNC_BOARD_NOTI, p =>
					{
						p.Write(s.charId);
						p.Write(tick);
						foreach (List<byte> list in new[] { items, hps })
						{
							p.Write((ushort)list.Count);
							foreach (byte b in list)
								p.WriteData(new[] { b }, 1);
						}
					});
				}
				break;
		}
	}

	static List<byte> ReadChars(NxPacket packet)
	{
		ushort n = 0;
		packet.Read(ref n);
		List<byte> list = new List<byte>();
		for (int i = 0; i < n; i++)
		{
			char c = '\0';
			packet.Read(ref c);
			list.Add((byte)c);
		}
		return list;
	}

	// When every player of the room has loaded: the start tick, the players (and the AI), and the 81 gems of board_standard9x9 (all random gems).
	void TryStart(Room room)
	{
		if (room.started || room.players.Count == 0 || room.players.Any(x => !x.loaded) || (room.players.Count < 2 && !room.withAI))
			return;
		room.started = true;
		int tick = Environment.TickCount & int.MaxValue;
		System.Random random = new System.Random(tick);
		Session first = room.players[0];
		Session ai = new Session { accountSN = "PVP", userName = "AI", charId = SproutCharacter.AI_CHAR_ID, medal = Math.Max(0, first.medal + random.Next(-30, 31)), creatures = first.creatures };
		List<Session> chars = new List<Session>(room.players);
		if (room.withAI)
			chars.Add(ai);
		int[] gems = Enumerable.Range(0, 81).Select(i => random.Next(0, 6)).ToArray();
		SendRoom(room, GCProtocol.GC_GAME_START_NOTI, p =>
		{
			p.Write(tick);
			p.Write((ushort)chars.Count);
			foreach (Session c in chars)
			{
				p.Write(c.accountSN);
				p.Write(c.userName);
				p.Write(c.charId);
				p.Write(c.medal);
				p.Write((ushort)c.creatures.Count);
				foreach (KeyValuePair<string, ushort> creature in c.creatures)
				{
					p.Write(creature.Key);
					p.Write(creature.Value);
				}
			}
			p.Write((ushort)gems.Length);
			foreach (int gem in gems)
				p.Write(gem);
		});
	}

	// A player who leaves: the one left behind plays on against the AI (before the start) or is told he is alone (GC_USER_LIST_NOTI of one).
	void Leave(Session s)
	{
		Room room = s.room;
		if (room == null)
			return;
		s.room = null;
		room.players.Remove(s);
		if (room.players.Count == 0)
		{
			_rooms.Remove(room);
			return;
		}
		room.withAI = true;
		if (room.started)
			SendRoom(room, GCProtocol.GC_USER_LIST_NOTI, p =>
			{
				p.Write(1);
				p.Write(room.players[0].accountSN);
				p.Write(room.players[0].userName);
			});
		else
			TryStart(room);
	}
}

/*
 * Drives the game's own client code against a PvPServer started for each test. The constructor
 * loads the tables, points AuthConfig at the server, subscribes so every packet the game receives
 * lands in _got, and signs in; tests then wait on _got through RunUntil, which steps the player
 * loop. The relay test adds a raw socket as a second player, framing and encrypting NxPackets by
 * hand.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// The PvP server stand-in, through the game's own NetworkManager and NetworkSender: a match against the AI, and a packet relayed to the other player of a room.
// They drive the one player loop, so they run alone, after the tests that run in parallel.
[CollectionDefinition("PvPServer", DisableParallelization = true)]
public class PvPServerCollection
{
}

[Collection("PvPServer")]
public class PvPServerTests : IDisposable
{
	readonly PvPServer _server = new PvPServer();
	/// <summary>
	/// Every packet the OnPacket event delivers, in arrival order; tests pick the first of a type,
	/// so an earlier packet of that type wins.
	/// </summary>
	readonly List<SCPacket> _got = new List<SCPacket>();
	/// <summary>
	/// The team sent at load complete; the AI test expects it back as the first character's
	/// creatures.
	/// </summary>
	readonly List<UserCreature> _team = new List<UserCreature> { new UserCreature("creature_llama", 1, 2) };

	public PvPServerTests()
	{
		World.Setup();
		// the tables GC_GAME_START_NOTI reads for the AI's creatures
		CreatureData.Init(Resources.Load<TextAsset>("Data/creatures"));
		CreatureUnlockData.Init(Resources.Load<TextAsset>("Data/creature_unlock"));
		HPData.Init(Resources.Load<TextAsset>("Data/hp"));
		PvPData.Init(Resources.Load<TextAsset>("Data/pvp"));
		PvPData.Current = PvPData.Get(0);

		_server.Start(0);
		AuthConfig.USE_LOCAL_SERVER = true;
		AuthConfig.DEFAULT_GAME_SRV_ADDR = "127.0.0.1";
		AuthConfig.DEFAULT_GAME_SRV_PORT = (ushort)_server.Port;
		AuthConfig.PACKET_GUID = "sprouts";
		// Subscribed before InitNetwork, so the GC_CheckAuthRes checked below is captured.
		UnityEventManager.StartListeningPacketEvent("OnPacket", _got.Add);

		// connect and sign in as the lobby does, as a player the API has signed in
		NetworkManager.Instance.OnLocalDisconnected();
		// Touching the instance makes the singleton exist before CurrentUser is read.
		Singleton<AccountManager>.Instance.GetHashCode();
		AccountManager.CurrentUser.UserName = "Tester";
		bool authed = false;
		Singleton<AccountManager>.Instance.InitNetwork(ok => authed = ok);
		RunUntil(() => authed);
		// Single also proves the sign-in answered exactly once.
		Assert.Equal(ReturnCode.CC_RETURN_SIGNIN, _got.OfType<GC_CheckAuthRes>().Single().kReturnCode);
	}

	public void Dispose()
	{
		// The same method group is passed, and equal delegates compare equal, so the handler is
		// removed.
		UnityEventManager.StopListeningPacketEvent("OnPacket", _got.Add);
		NetworkManager.Instance.OnLocalDisconnected();
		_server.Stop();
	}

	[Fact]
	public void AlonePlayerGetsTheAIOnForceStart()
	{
		NetworkSender.SendJoinGame(1000);
		Assert.True(RunUntil(() => _got.OfType<GC_JoinGameRes>().FirstOrDefault()).bResult);
		// With one player in room 1000, a forced start fills the second seat with the AI checked
		// below.
		NetworkSender.SendForceStart();
		RunUntil(() => _got.OfType<GC_StartMapLoadReq>().FirstOrDefault());
		NetworkSender.SendLoadComplete(_team);

		GC_StartGameNoti start = RunUntil(() => _got.OfType<GC_StartGameNoti>().FirstOrDefault());
		Assert.Equal(AccountManager.CurrentUser.AccountSN, start.chars[0].userId);
		Assert.Equal("creature_llama", start.chars[0].userCreatures.Single().name);
		Assert.Equal(SproutCharacter.AI_CHAR_ID, start.chars[1].charId);
		Assert.Equal(3, start.chars[1].userCreatures.Count);
		Assert.Equal(81, start.boardItems.Count);
		Assert.All(start.boardItems, x => Assert.InRange(x, ITEM_TYPE.GEM_WIND, ITEM_TYPE.GEM_EARTH));
	}

	[Fact]
	public void RelaysToTheOtherPlayerOfTheRoom()
	{
		NetworkSender.SendJoinGame(2000);
		RunUntil(() => _got.OfType<GC_JoinGameRes>().FirstOrDefault());

		// the rival: a plain socket client speaking NxPacket
		Socket rival = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = 10000 };
		rival.Connect(IPAddress.Loopback, _server.Port);
		Next(rival, GCProtocol.GC_HELLO_NOTI);
		Send(rival, eCSPacketId.CG_CHECK_AUTH_REQ, p => { p.Write("sprouts"); p.Write("rival"); p.Write("Rival"); p.Write(0L); });
		Next(rival, GCProtocol.GC_CHECK_AUTH_RES);
		Send(rival, eCSPacketId.CG_JOINGAME_REQ, p => p.Write(2000));
		// The rival joining the game's room 2000 makes the server ask for map loading.
		Next(rival, GCProtocol.GC_START_MAPLOAD_REQ);

		Assert.Equal("Rival", RunUntil(() => _got.OfType<GC_UserListNoti>().FirstOrDefault()).userList[1].userName);
		RunUntil(() => _got.OfType<GC_StartMapLoadReq>().FirstOrDefault());
		NetworkSender.SendLoadComplete(_team);
		Send(rival, eCSPacketId.CG_GAME_LOAD_COMPLETE_REQ, p => { p.Write(1000); p.Write((ushort)0); });
		GC_StartGameNoti start = RunUntil(() => _got.OfType<GC_StartGameNoti>().FirstOrDefault());
		int rivalId = start.chars.Single(x => x.userId == "rival").charId;
		Assert.NotEqual(SproutCharacter.AI_CHAR_ID, rivalId);

		// the rival's swap reaches the game; the game's board sync reaches the rival with 1-byte items
		Send(rival, eCSPacketId.CG_PLAYER_SWAP_REQ, p => { p.Write((ushort)3); p.Write((ushort)4); p.Write((ushort)SWAP_DIRECTION.RIGHT); });
		GC_PlayerSwapNoti swap = RunUntil(() => _got.OfType<GC_PlayerSwapNoti>().FirstOrDefault());
		Assert.Equal(rivalId, swap.charId);
		Assert.Equal(new[] { 3, 4 }, new[] { swap.i, swap.j });
		Assert.Equal(SWAP_DIRECTION.RIGHT, swap.dir);

		// The items go out as chars; the rival reads 3 back as GEM_WIND and 8 as GEM_EARTH.
		NetworkSender.SendSyncBoard(new List<char> { (char)3, (char)8 }, new List<char> { (char)40 });
		GC_SyncBoardNoti sync = new GC_SyncBoardNoti();
		sync.FromStream(Next(rival, GCProtocol.GC_SYNC_BOARD_NOTI));
		Assert.Equal(start.chars.Single(x => x.userId != "rival").charId, sync.charId);
		Assert.Equal(new[] { ITEM_TYPE.GEM_WIND, ITEM_TYPE.GEM_EARTH }, sync.items);
		Assert.Equal(new[] { 40 }, sync.hpIndexes);
		rival.Close();
	}

	static void Send(Socket socket, eCSPacketId id, Action<NxPacket> write)
	{
		NxPacket packet = new NxPacket((ushort)id);
		write(packet);
		packet.Encrypt(0);
		socket.Send(packet.GetPacketBuffer(), packet.GetPacketSize(), SocketFlags.None);
	}

	// The next packet of that id (skipping others), decrypted and ready to read.
	static NxPacket Next(Socket socket, GCProtocol id)
	{
		while (true)
		{
			byte[] frame = new byte[NxPacket.PACKETHEADERSIZE];
			Receive(socket, frame, 0, frame.Length);
			// The header's first two bytes give the body length; for a body of 10 bytes the frame
			// grows to the header size plus 10, and the rest is read after the header.
			Array.Resize(ref frame, frame.Length + BitConverter.ToUInt16(frame, 0));
			Receive(socket, frame, NxPacket.PACKETHEADERSIZE, frame.Length - NxPacket.PACKETHEADERSIZE);
			NxPacket packet = new NxPacket();
			packet.CopyToBuffer(frame, frame.Length);
			packet.Decrypt();
			// Packets of other ids are read in full and dropped, so the stream stays aligned on
			// frame boundaries.
			if (packet.GetId() == (ushort)id)
				return packet;
		}
	}

	static void Receive(Socket socket, byte[] buffer, int offset, int count)
	{
		// Receive may return fewer bytes than asked, so the loop repeats until count is met; 0
		// means the peer closed and fails the test, and a stall throws after the 10 s
		// ReceiveTimeout.
		for (int n; count > 0; offset += n, count -= n)
			Assert.True((n = socket.Receive(buffer, offset, count, SocketFlags.None)) > 0);
	}

	static void RunUntil(Func<bool> done)
	{
		// Maps true to a non-null string, so the bool wait reuses the generic loop and its
		// timeout.
		RunUntil(() => done() ? "" : null);
	}

	static T RunUntil<T>(Func<T> found) where T : class
	{
		var clock = Stopwatch.StartNew();
		T result;
		// Checks before each frame, so a result already in _got returns without stepping; gives up
		// after 10 s and fails on null.
		while ((result = found()) == null && clock.Elapsed.TotalSeconds < 10)
		{
			Player.RunFrame();
			Thread.Sleep(10);
		}
		Assert.NotNull(result);
		return result;
	}
}

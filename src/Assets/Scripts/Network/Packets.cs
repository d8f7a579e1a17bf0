/*
 * Builds and parses a length-prefixed binary packet format and turns received packets into typed
 * game messages. NxPacket owns a MemoryStream laid out as a 5-byte header followed by a payload.
 * The header holds the data-field size, the id and a sequence byte. Typed Write overloads append
 * to the payload and keep the size field current, while Read overloads consume it through a
 * separate read cursor. Incoming bytes enter through CopyToBuffer, IsValidPacket checks whether
 * the whole packet has arrived, and Decrypt picks its key from the header's sequence byte. Each
 * SCPacket subclass then pulls its fields in a fixed order in FromStream, so that order has to
 * mirror the sender's.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using UnityEngine;
using System.Runtime.Serialization;

#region CommonPacket

/// <summary>
/// Thrown by NxPacket when a copy, write or read would pass PACKETBUFFERSIZE, or when a string
/// length prefix is negative or too large.
/// </summary>
[Serializable()]
public class NxPacketException : System.Exception
{
    public NxPacketException() { }
    public NxPacketException(string message) : base(message) { }
    public NxPacketException(string message, System.Exception inner) : base(message, inner) { }
    protected NxPacketException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) { }
}

public class NxPacket : IDisposable
{
    /// <summary>
    /// Header layout: bytes 0-1 hold the payload size, bytes 2-3 the packet id and byte 4 the
    /// sequence byte that selects the cipher key; the payload starts at offset 5.
    /// </summary>
    public static readonly ushort PACKETHEADERSIZE = 5;
    /// <summary>
    /// Upper bound for received copies and for both payload cursors; the size field itself is only
    /// 16 bits wide.
    /// </summary>
    public static readonly ushort PACKETBUFFERSIZE = 16384; // 16K

    /// <summary>
    /// Only stored and reported through the two accessors below; nothing in this class acts on it.
    /// </summary>
    private bool m_bSelfDispose = false;

    private MemoryStream m_Buffer;

    private int m_nReceivedSize;		// 실제 연결된 데이터의 사이즈.
    /// <summary>
    /// Both cursors count from the payload start (offset 5), not from the stream start.
    /// </summary>
    private int m_nReadPosition;		// PacketStruct 에서 읽어들일 위치
    private int m_nWritePosition;		// PacketStruct 에 쓰여질 위치

    public bool GetSelfDispose() { return m_bSelfDispose; }
    public void SetSelfDispose() { m_bSelfDispose = true; }

    public NxPacket()
    {
        Clear();
    }
    /// <summary>
    /// Leaves the stream at length 4, with the size and id written; the sequence byte is only added
    /// later by SetSeq or Encrypt.
    /// </summary>
    public NxPacket(ushort id)
    {
        Clear();
        SetId(id);
    }

    /// <summary>
    /// The stream is released here, so the packet must not be used afterwards.
    /// </summary>
    public void Dispose()
    {
        m_Buffer.Dispose();
        GC.SuppressFinalize(this);
    }
    public virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
        }
    }

    /// <summary>
    /// Resets both cursors and the received count and swaps in a fresh stream. The capacity is only
    /// a hint, since MemoryStream grows past it, for example for a 16384-byte CopyToBuffer. Writing
    /// the zero size field leaves the position at 2, which SetId relies on.
    /// </summary>
    public void Clear(int nBufferSize = 8192)
    {
        m_nReceivedSize = 0;
        m_nReadPosition = 0;
        m_nWritePosition = 0;
        m_Buffer = new MemoryStream(nBufferSize);

        ushort nullheader = (ushort)0;
        m_Buffer.Write(BitConverter.GetBytes(nullheader), 0, 2);
    }
    public ushort GetId()
    {
        // Reads the raw buffer instead of the stream, so it ignores the stream position and
        // returns 0 from the zeroed buffer before any id is written.
        ushort id = BitConverter.ToUInt16(m_Buffer.GetBuffer(), 2);
        return id;
    }
    public byte GetSeq()
    {
        // Seeks to offset 4 and consumes one byte, so the stream must already be at least 5 bytes
        // long.
        m_Buffer.Seek(PACKETHEADERSIZE - 1, SeekOrigin.Begin);
        byte seq = Convert.ToByte(m_Buffer.ReadByte());
        return seq;
    }
    public void SetSeq(byte cSeq)
    {
        m_Buffer.Seek(PACKETHEADERSIZE - 1, SeekOrigin.Begin);
        m_Buffer.WriteByte(cSeq);
    }
    public void SetId(ushort id)
    {
        // Writes at the current stream position, not at a fixed offset, so the id lands in bytes
        // 2-3 only when this is called straight after Clear, as the id constructor does.
        m_Buffer.Write(BitConverter.GetBytes(id), 0, 2);
    }
    public bool IsValidHeader()
    {
        // The sum is cast to 16 bits, so this is false only when a size field of 65531 or more
        // wraps around; for example 65535 + 5 becomes 4.
        if (GetPacketSize() >= PACKETHEADERSIZE)
            return true;
        else
            return false;
    }
    /// <summary>
    /// True once the bytes handed to CopyToBuffer cover the whole packet the header announces; for
    /// example, a size field of 10 needs at least 15 received bytes.
    /// </summary>
    public bool IsValidPacket()
    {
        if (IsValidHeader() == false)
        {
            return false;
        }
        if (m_nReceivedSize < PACKETHEADERSIZE)
        {
            return false;
        }
        if (m_nReceivedSize < GetPacketSize())
        {
            return false;
        }
        return true;
    }
    public ushort GetDataFieldSize()
    {
        ushort node = BitConverter.ToUInt16(m_Buffer.GetBuffer(), 0);
        return node;
    }
    public ushort GetPacketSize()
    {
        // Total on-wire length: the payload size plus the 5-byte header, truncated to ushort.
        ushort node = (ushort)(GetDataFieldSize() + PACKETHEADERSIZE);
        return node;
    }
    public int GetReceivedSize() { return m_nReceivedSize; }

    /// <summary>
    /// Replaces the contents with received bytes. Clear resets the cursors and the count, then the
    /// data overwrites the stream from offset 0, so its own header replaces the zero size field.
    /// The received count therefore equals nSize after each call rather than a running total.
    /// </summary>
    public void CopyToBuffer(byte[] data, int nSize)
    {
        if (nSize > PACKETBUFFERSIZE)
            throw new NxPacketException("NxPacket CopyToBuffer out of range");

        Clear();
        m_Buffer.Seek(0, SeekOrigin.Begin);
        m_Buffer.Write(data, 0, nSize);
        m_nReceivedSize += nSize;
    }
    public byte[] GetPacketBuffer()
    {
        // Returns the stream's internal array, which can be longer than the written data, at least
        // the Clear capacity; GetPacketSize tells how many bytes are meaningful.
        return m_Buffer.GetBuffer();
    }

    /// <summary>
    /// Appends a payload chunk by raising the size field first and then writing the bytes at 5 +
    /// the write cursor. If the header was never completed, seeking past the end makes MemoryStream
    /// zero-fill the gap. Example: an int written to an empty packet moves the size field from 0 to
    /// 4, fills offsets 5-8 and gives a packet size of 9.
    /// </summary>
    public void WriteData(byte[] data, int size)
    {
        if (m_nWritePosition + size > PACKETBUFFERSIZE)
            throw new NxPacketException("NxPacket WriteData out of range");

        ushort currDataFieldSize = GetDataFieldSize();
        ushort newDataFieldSize = (ushort)(currDataFieldSize + size);
        m_Buffer.Seek(0, SeekOrigin.Begin);
        m_Buffer.Write(BitConverter.GetBytes(newDataFieldSize), 0, 2);

        m_Buffer.Seek(PACKETHEADERSIZE + m_nWritePosition, SeekOrigin.Begin);
        m_Buffer.Write(data, 0, size);
        m_nWritePosition += size;
    }
    /// <summary>
    /// Peek: copies the next size payload bytes without moving the read cursor, and puts the stream
    /// position back as well.
    /// </summary>
    public void ViewData(ref byte[] data, int size)
    {
        if (m_nReadPosition + size > PACKETBUFFERSIZE)
            throw new NxPacketException("NxPacket ReadData out of range");

        m_Buffer.Seek(PACKETHEADERSIZE + m_nReadPosition, SeekOrigin.Begin);
        m_Buffer.Read(data, 0, size);
        m_Buffer.Seek(PACKETHEADERSIZE + m_nReadPosition, SeekOrigin.Begin);
    }
    /// <summary>
    /// Consumes size payload bytes starting at 5 + the read cursor and advances the cursor; every
    /// typed Read goes through here.
    /// </summary>
    public void ReadData(ref byte[] data, int size)
    {
        if (m_nReadPosition + size > PACKETBUFFERSIZE)
            throw new NxPacketException("NxPacket ReadData out of range");

        m_Buffer.Seek(PACKETHEADERSIZE + m_nReadPosition, SeekOrigin.Begin);
        m_Buffer.Read(data, 0, size);
        m_nReadPosition += size;
    }

    /// <summary>
    /// The key byte is stored in the header before the ToArray copy is taken, so the written-back
    /// bytes carry the sequence that Decrypt later reads with GetSeq to get the same key. The
    /// transformed copy overwrites the stream from offset 0.
    /// </summary>
    public void Encrypt(byte cKey)
    {
        SetSeq(cKey);
        byte[] bytes = m_Buffer.ToArray();
        NxCrypt.Encrypt(ref bytes, PACKETHEADERSIZE, GetPacketSize(), NxCrypt.GetKey(cKey));
        m_Buffer.Seek(0, SeekOrigin.Begin);
        m_Buffer.Write(bytes, 0, bytes.Length);
    }
    /// <summary>
    /// Mirror of Encrypt: takes the key from the received sequence byte and runs NxCrypt.Decrypt
    /// over the same offset and length before writing the result back.
    /// </summary>
    public void Decrypt()
    {
        byte cRecvSeq = GetSeq();
        byte[] bytes = m_Buffer.ToArray();
        NxCrypt.Decrypt(ref bytes, PACKETHEADERSIZE, GetPacketSize(), NxCrypt.GetKey(cRecvSeq));
        m_Buffer.Seek(0, SeekOrigin.Begin);
        m_Buffer.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Each numeric Read calls GetBytes on the current value only to get an array of the right
    /// width. It then overwrites that array from the stream and converts it in the byte order
    /// BitConverter uses on the platform.
    /// </summary>
    public void Read(ref int arg)
    {
        byte[] data = BitConverter.GetBytes(arg);
        ReadData(ref data, 4);
        arg = BitConverter.ToInt32(data, 0);
    }
    public void Read(ref uint arg)
    {
        byte[] data = BitConverter.GetBytes(arg);
        ReadData(ref data, 4);
        arg = BitConverter.ToUInt32(data, 0);
    }
    public void Read(ref ushort arg)
    {
        byte[] data = BitConverter.GetBytes(arg);
        ReadData(ref data, 2);
        arg = BitConverter.ToUInt16(data, 0);
    }
    public void Read(ref short arg)
    {
        byte[] data = BitConverter.GetBytes(arg);
        ReadData(ref data, 2);
        arg = BitConverter.ToInt16(data, 0);
    }
    public void Read(ref double arg)
    {
        byte[] data = BitConverter.GetBytes(arg);
        ReadData(ref data, 8);
        arg = BitConverter.ToDouble(data, 0);
    }
	public void Read(ref bool arg)
    {
        byte[] data = BitConverter.GetBytes(arg);
		ReadData(ref data, 1);
		arg = BitConverter.ToBoolean(data, 0);
    }
    /// <summary>
    /// A 2-byte scratch array is used so that ToChar can read it. The wire byte fills index 0 and
    /// index 1 stays zero because the short came from a byte, so on little-endian platforms the
    /// result is the wire byte.
    /// </summary>
    public void Read(ref byte arg)
    {
        byte[] data = BitConverter.GetBytes((short)arg);
        ReadData(ref data, 1);
        arg = (byte)(BitConverter.ToChar(data, 0));
    }
    public void Read(ref char arg)
    {
        byte[] data = BitConverter.GetBytes(arg);
        ReadData(ref data, 2);
        arg = BitConverter.ToChar(data, 0);
    }
	public void Read(ref long arg)
	{
		byte[] data = BitConverter.GetBytes(arg);
		ReadData(ref data, 8);
		arg = (long)(BitConverter.ToInt64(data, 0));
	}
    public void Read(ref float arg)
    {
        byte[] data = BitConverter.GetBytes(arg);
        ReadData(ref data, 4);
        arg = (float)(BitConverter.ToSingle(data, 0));
    }
    /// <summary>
    /// Wire format is an Int32 byte count followed by that many UTF-16LE bytes. The bound is
    /// checked after the count is consumed, so it compares against the room left after those 4
    /// bytes. A negative or oversize count throws before any allocation.
    /// </summary>
    public void Read(ref string arg)
    {
        int stringByteLength = 0;
        Read(ref stringByteLength);

        if (stringByteLength < 0 || stringByteLength > PACKETBUFFERSIZE - m_nReadPosition)
            throw new NxPacketException("NxPacket ReadData out of range");

        byte[] data = new byte[stringByteLength];
        ReadData(ref data, stringByteLength);

        arg = Encoding.Unicode.GetString(data);
    }
	/// <summary>
	/// Counterpart of Read(string): the prefix counts bytes, not chars, so "AB" writes a prefix of
	/// 4 and then 4 bytes.
	/// </summary>
	public void Write(string arg)
	{
		byte[] stringByte = System.Text.Encoding.Unicode.GetBytes(arg);
        int byteLength = stringByte.Length;
		Write(byteLength);
		WriteData(stringByte, byteLength);
	}
    public void Write(int arg)
	{
		byte[] data = BitConverter.GetBytes(arg);
		WriteData(data, 4);
	}
	public void Write(ushort arg)
    {
        byte[] data = BitConverter.GetBytes(arg);
		WriteData(data, 2);
	}
    public void Write(short arg)
    {
        byte[] data = BitConverter.GetBytes(arg);
        WriteData(data, 2);
    }
    public void Write(double arg)
    {
        byte[] data = BitConverter.GetBytes(arg);
        WriteData(data, 8);
    }
	/// <summary>
	/// A bool takes one byte on the wire and a char two, as one UTF-16 code unit.
	/// </summary>
	public void Write(bool arg)
    {
        byte[] data = BitConverter.GetBytes(arg);
        WriteData(data, 1);
    }
    public void Write(char arg)
    {
        byte[] data = BitConverter.GetBytes(arg);
        WriteData(data, 2);
    }
	public void Write(long arg)
	{
		byte[] data = BitConverter.GetBytes(arg);
		WriteData(data, 8);
	}
	public void Write(float arg)
	{
		byte[] data = BitConverter.GetBytes(arg);
		WriteData(data, 4);
	}
}

/// <summary>
/// Base for server-to-client messages. Subclasses set proto in their constructor and override
/// FromStream to read their fields in wire order. proto is never read from the packet, and the base
/// FromStream reads nothing.
/// </summary>
public class SCPacket
{
    public ushort proto;

    public SCPacket() { }
    public virtual void FromStream(NxPacket packet) { }
}

#endregion


#region GamePacket

/// <summary>
/// Carries no payload, so FromStream consumes nothing after the header.
/// </summary>
public class GC_HelloNoti : SCPacket
{
	public GC_HelloNoti():base()
	{
		proto = 1002;
	}

	public override void FromStream(NxPacket packet)
	{
		base.FromStream(packet);
	}
}

public class GC_CheckAuthRes : SCPacket
{
	public int kReturnCode;
	public string szSvrMsg;
	public GC_CheckAuthRes():base()
	{
		proto = 1007;
		szSvrMsg = string.Empty;
	}

	/// <summary>
	/// Reads the return code first, then the server message.
	/// </summary>
	public override void FromStream(NxPacket packet)
	{
		base.FromStream(packet);
		packet.Read(ref kReturnCode);
		packet.Read(ref szSvrMsg);
	}
}

public class GC_JoinGameRes : SCPacket
{
	public bool bResult;
	public int  nMapId;
	public long nRoomIdx;
	public GC_JoinGameRes():base()
	{
		proto = 1009;
	}

	public override void FromStream(NxPacket packet)
	{
		base.FromStream(packet);
		// Field widths are a 1-byte bool, a 4-byte int and an 8-byte long.
		packet.Read(ref bResult);
		packet.Read(ref nMapId);
		packet.Read(ref nRoomIdx);
	}
}

public class GC_LeaveGameRes : SCPacket
{
	public GC_LeaveGameRes():base()
	{
		proto = 1011;
	}

	public override void FromStream(NxPacket packet)
	{
		base.FromStream(packet);
	}
}
	
public class GC_UserListNoti : SCPacket
	{
	/// <summary>
	/// Entries are appended, so calling FromStream twice on one instance keeps the earlier entries.
	/// </summary>
	public List<UserListInfo> userList = new List<UserListInfo>();
		public GC_UserListNoti():base()
		{
			proto = 1012;
		}
		
		public override void FromStream(NxPacket packet)
		{
			base.FromStream(packet);
		int listcount = 0;
		// The count is an Int32; zero or a negative value reads no entries.
		packet.Read (ref listcount);

		for (int i = 0; i < listcount; i++) {
			UserListInfo userListData;
			userListData = new UserListInfo();
		packet.Read (ref userListData.accountSN);
		packet.Read (ref userListData.userName);
		userList.Add (userListData);
		}
		}
	}
	
public class GC_StartMapLoadReq : SCPacket
	{
		public GC_StartMapLoadReq():base()
		{
		proto = 2001;
		}
		
		public override void FromStream(NxPacket packet)
		{
			base.FromStream(packet);
		}
	}
	
public class GC_StartGameNoti : SCPacket
	{
	public int startTick;
	public List<SproutCharacter> chars = new List<SproutCharacter>();
    public List<ITEM_TYPE> boardItems = new List<ITEM_TYPE>();

		public GC_StartGameNoti():base()
		{
			proto = 2003;
		}
		
		/// <summary>
		/// Reads the start tick and a ushort character count. For each character it reads the id,
		/// name, ushort char id, medal and a ushort-counted creature list. It ends with a
		/// ushort-counted list of Int32 board items.
		/// </summary>
		public override void FromStream(NxPacket packet)
		{
			base.FromStream(packet);
		packet.Read (ref startTick);

		ushort charCnt = 0;
		packet.Read (ref charCnt);

		for (ushort i = 0; i < charCnt; i++) {
			SproutCharacter br = new SproutCharacter ();
			packet.Read (ref br.userId);
			packet.Read (ref br.userName);
			// id is reused for each creature's id below, after charId has already been copied out
			// of it.
			ushort id = 0;
			packet.Read (ref id);
			br.charId = (int)id;
            packet.Read (ref br.medal);
			ushort n = 0;
			packet.Read (ref n);
			// Creature entries are always consumed from the stream, even when the branch below
			// discards them, so the later fields stay aligned.
			for (ushort j = 0; j < n; j++) {
				string name = string.Empty;
				packet.Read (ref name);
				packet.Read (ref id);
				UserCreature creature = new UserCreature (name, 1, (int)id);
				br.userCreatures.Add (creature);
			}
			// For a remote character with charId 999 in PVP mode, the sent creatures are replaced
			// by three generated ones. Their names are the first three entries of the unlock list
			// for the configured stage, so that list needs at least three entries.
			if (!AccountManager.IsLocalPlayer (br.userId) && br.charId == 999 && PlayManager.CurrentMode == PLAY_TYPE.PVP) {
				List<string> dataList = CreatureUnlockData.GetAvailableCreatures (PvPData.Current.ai_creature_stage);

				int ailvMin = PvPData.Current.ai_level_min;
				int ailvMax = PvPData.Current.ai_level_max;

				int winCount = AccountManager.CurrentUser.consecutiveWin;
				int lossCount = AccountManager.CurrentUser.consecutiveLoss;

				int lv = 0;
				int rand = 0;

				br.userCreatures.Clear ();
				for (int k = 0; k < 3; k++) {
					// Unity's integer Random.Range excludes the max, so the base level is
					// min..max-1. A win streak adds 0..wins-1 and clamps to max; otherwise a loss
					// streak subtracts 0..losses-1 and clamps to min. Example: min 5, max 10, 3
					// wins, base 9 plus 2 gives 11, clamped to 10.
					lv = UnityEngine.Random.Range (ailvMin, ailvMax);
					if (winCount > 0) {
						rand = UnityEngine.Random.Range (0, winCount);
						lv += rand;
						if (lv > ailvMax)
							lv = ailvMax;
					} else if (lossCount > 0) {
						rand = UnityEngine.Random.Range (0, lossCount);
						lv -= rand;
						if (lv < ailvMin)
							lv = ailvMin;
					}
					Debug.LogFormat ("Creature[{0}] LV[{1}]", k, lv);
					UserCreature creature = new UserCreature(dataList[k], 1, lv);
					br.userCreatures.Add(creature);
				}
			}

			br.Reload ();
			chars.Add (br);
		}


        ushort itemCnt = 0;
        packet.Read(ref itemCnt);
        for (ushort i = 0; i < itemCnt; i++)
        {
            int t = 0;
            packet.Read(ref t);

            // The wire value is shifted by 3 before the cast, so 0 becomes ITEM_TYPE value 3.
            boardItems.Add((ITEM_TYPE)(t + 3));
        }
    }
}
	
	public class GC_GameRoomListRes : SCPacket
	{
		public GC_GameRoomListRes():base()
		{
			proto = 1015;
		}
		
		public override void FromStream(NxPacket packet)
		{
			base.FromStream(packet);
		}
	}
	
	public class GC_IntrudeGameRes : SCPacket
	{
		public GC_IntrudeGameRes():base()
		{
			proto = 1017;
		}
		
		public override void FromStream(NxPacket packet)
		{
			base.FromStream(packet);
		}
	}
	
	public class GC_SyncGameNoti : SCPacket
	{
		public GC_SyncGameNoti():base()
		{
			proto = 1018;
		}
		
		public override void FromStream(NxPacket packet)
		{
			base.FromStream(packet);
		}
	}
	
	public class GC_ChatNoti : SCPacket
	{
		public GC_ChatNoti():base()
		{
			proto = 1019;
		}
		
		public override void FromStream(NxPacket packet)
		{
			base.FromStream(packet);
		}
	}

	/// <summary>
	/// 2005
	/// </summary>
	public class GC_PlayerStateNoti : SCPacket
	{
		public ushort charId;
		public int nScore;
		public int nMoves;
		public int nDamage;
		
		public GC_PlayerStateNoti() : base()
		{
			proto = 2005;
		}
		public override void FromStream(NxPacket packet)
		{
			base.FromStream(packet);
			// The char id is a ushort and the score an Int32; moves and damage are ushorts widened
			// to int through one shared scratch variable.
			packet.Read(ref charId);

			int score = 0;
			packet.Read(ref score);
			nScore = (int)score;

			ushort value = 0;
			packet.Read(ref value);
			nMoves = (int)value;

			packet.Read(ref value);
			nDamage = (int)value;
		}
		
	}

    /// <summary>
    /// 2007
    /// </summary>
    public class GC_PlayerSwapNoti : SCPacket
    {
        public ushort charId;
        public int i;
        public int j;
        public SWAP_DIRECTION dir;
        
        public GC_PlayerSwapNoti() : base()
        {
            proto = 2007;
        }
        public override void FromStream(NxPacket packet)
        {
            base.FromStream(packet);

            packet.Read(ref charId);

            // All three values are ushorts; the direction is cast straight to SWAP_DIRECTION, so
            // an unknown value passes through as it is.
            ushort value = 0;
            packet.Read(ref value);
            i = (int)value;
            packet.Read(ref value);
            j = (int)value;
            packet.Read(ref value);
            dir = (SWAP_DIRECTION)value;
        }
    }

    /// <summary>
    /// 2009
    /// </summary>
    public class GC_PlayerClickNoti : SCPacket
    {
        public ushort charId;
        public int i;
        public int j;

        public GC_PlayerClickNoti() : base()
        {
            proto = 2009;
        }
        public override void FromStream(NxPacket packet)
        {
            base.FromStream(packet);

            packet.Read(ref charId);

            // Board coordinates arrive as ushorts and are widened to int.
            ushort value = 0;
            packet.Read(ref value);
            i = (int)value;
            packet.Read(ref value);
            j = (int)value;
        }
    }

    /// <summary>
    /// 2011
    /// </summary>
    public class GC_ShuffleBoardNoti : SCPacket
    {
        public ushort charId;

        public GC_ShuffleBoardNoti() : base()
        {
            proto = 2011;
        }
        public override void FromStream(NxPacket packet)
        {
            base.FromStream(packet);

            packet.Read(ref charId);
        }

    }

    /// <summary>
    /// 2013
    /// </summary>
    public class GC_BreakSingleItemNoti : SCPacket
    {
        public ushort charId;
        public int i;
        public int j;

        public GC_BreakSingleItemNoti() : base()
        {
            proto = 2013;
        }
        public override void FromStream(NxPacket packet)
        {
            base.FromStream(packet);

            packet.Read(ref charId);

            ushort value = 0;
            packet.Read(ref value);
            i = (int)value;
            packet.Read(ref value);
            j = (int)value;
        }
    }

    /// <summary>
    /// 2015
    /// </summary>
    public class GC_CreateAbilityNoti : SCPacket
    {
        public ushort charId;
        public ushort index;
        public ushort color;
        
        public GC_CreateAbilityNoti() : base()
        {
            proto = 2015;
        }
        public override void FromStream(NxPacket packet)
        {
            base.FromStream(packet);

            // Three ushorts read in this order, with no widening.
            packet.Read(ref charId);
            packet.Read(ref index);
            packet.Read(ref color);
        }
    }

    /// <summary>
    /// 2017
    /// </summary>
    public class GC_PowerUpAttackNoti : SCPacket
    {
        public ushort charId;
        public int nPowerUp;
        public int nColor;
        public int nValue;

        public GC_PowerUpAttackNoti() : base()
        {
            proto = 2017;
        }
        public override void FromStream(NxPacket packet)
        {
            base.FromStream(packet);

            packet.Read(ref charId);

            // Each value is a ushort widened to int, read in the order power-up, color, value.
            ushort value = 0;
            packet.Read(ref value);
            nPowerUp = (int)value;

            packet.Read(ref value);
            nColor = (int)value;

            packet.Read(ref value);
            nValue = (int)value;
        }
    }

    /// <summary>
    /// 2019
    /// </summary>
    public class GC_GameChatNoti : SCPacket
    {
        public ushort charId;
        public ushort nChatType;

        public GC_GameChatNoti() : base()
        {
            proto = 2019;
        }
        public override void FromStream(NxPacket packet)
        {
            base.FromStream(packet);

            packet.Read(ref charId);
            packet.Read(ref nChatType);

        }
    }

    /// <summary>
    /// 2021
    /// </summary>
    public class GC_CreatureKillNoti : SCPacket
    {
        public ushort charId;
        public ushort creatureIndex;

        public GC_CreatureKillNoti() : base()
        {
            proto = 2021;
        }
        public override void FromStream(NxPacket packet)
        {
            base.FromStream(packet);

            packet.Read(ref charId);
            packet.Read(ref creatureIndex);
        }
    }

    /// <summary>
    /// 2023
    /// </summary>
    public class GC_SyncBoardNoti : SCPacket
    {
        public ushort charId;
        public int startTick;
        public List<ITEM_TYPE> items = new List<ITEM_TYPE>();
        public List<int> hpIndexes = new List<int>();

        public GC_SyncBoardNoti() : base()
        {
            proto = 2023;
        }
        public override void FromStream(NxPacket packet)
        {
            base.FromStream(packet);

            // Layout: ushort charId, Int32 tick, a ushort item count with one byte per item, then
            // a second ushort count, read into the same num, with one byte per HP index.
            packet.Read(ref charId);
            packet.Read(ref startTick);
            ushort num = 0;
            packet.Read(ref num);
            // Both lists are appended to, so a reused instance accumulates entries.
            for (int i = 0; i < num; i++)
            {
                byte itemType = 0;
                packet.Read(ref itemType);
                items.Add((ITEM_TYPE)itemType);
            }
            packet.Read(ref num);
            for (int i = 0; i < num; i++)
            {
                byte hpIndex = 0;
                packet.Read(ref hpIndex);
                hpIndexes.Add((int)hpIndex);
            }
        }
    }

    /// <summary>
    /// 2025
    /// </summary>
    public class GC_PlayerWinNoti : SCPacket
    {
        public ushort charId;
        public int nType;

        public GC_PlayerWinNoti() : base()
        {
            proto = 2025;
        }
        public override void FromStream(NxPacket packet)
        {
            base.FromStream(packet);

            packet.Read(ref charId);
            // nType is read as a 4-byte Int32, unlike the ushort fields of the neighbouring
            // messages.
            packet.Read(ref nType);

        }
    }

    public class GC_GameEndNoti : SCPacket
    {
        public GC_GameEndNoti():base()
        {
            proto = 2026;
        }
        
        public override void FromStream(NxPacket packet)
        {
            base.FromStream(packet);
        }
    }

    public class GC_ServerNotice : SCPacket
    {
        public string msg;

        public GC_ServerNotice() : base()
        {
            proto = 3000;
        }

        public override void FromStream(NxPacket packet)
        {
            base.FromStream(packet);
            // msg starts as null and is set only by this read.
            packet.Read(ref msg);
        }
    }

    public class GC_RestartGameRes : SCPacket
    {
        public GC_RestartGameRes():base()
        {
            proto = 1021;
        }
        
        public override void FromStream(NxPacket packet)
        {
            base.FromStream(packet);
        }
    }

    #endregion


    #region NetPacketEvent
    /// <summary>
    /// Bundles a network event kind with a packet, a remote endpoint and message text; nothing here
    /// ties any field to a particular kind.
    /// </summary>
    public class NxTCPNetEvent
{
    public enum EvtType
    {
        Connect,			
        ConnectFailed,		
        LocalDisconnected,	
        RemoteDisconnected,	
        RecvPacket,
		SocketError,
    };

    public EvtType evtType;
    public NxPacket packet;
    public System.Net.IPEndPoint RemoteEP;
    public string szMsg;
}
#endregion

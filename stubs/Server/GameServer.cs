// Stands in for the game's server: TCP on 127.0.0.1 in the client's own wire format.
// Players, names, skills, ranking and finding an opponent are here; the match rules are in Match.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public sealed partial class GameServer : IDisposable
{
	static readonly SkillLimit[] skillTable =
	{
		Skill("score1", 4, 1), Skill("dyeing", 2, 1), Skill("score2", 3, 2), Skill("discolor", 2, 3), Skill("boom", 2, 4),
		Skill("dispel", 2, 5), Skill("double", 1, 6), Skill("score3", 2, 8), Skill("rehand", 1, 0),
	};

	readonly object sync = new object(); // one lock for all server state
	readonly List<Conn> conns = new List<Conn>();
	internal readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
	readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
	readonly Random random = new Random();
	TcpListener listener;
	NameCheck nameCheck;
	Conn waiting;
	bool disposed;

	public static GameServer Start(int port = Config.serverPort, int nameCheckPort = 2334)
	{
		var server = new GameServer { listener = new TcpListener(IPAddress.Loopback, port) };
		server.listener.Start();
		server.nameCheck = NameCheck.Start(nameCheckPort);
		new Thread(server.Accept) { IsBackground = true }.Start();
		return server;
	}

	public void Dispose()
	{
		lock (sync)
		{
			if (disposed) return;
			disposed = true;
			listener.Stop();
			nameCheck.Dispose();
			foreach (var c in conns) c.client.Close();
		}
	}

	void Accept()
	{
		while (true)
		{
			TcpClient client;
			try { client = listener.AcceptTcpClient(); }
			catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { return; }
			var c = new Conn(client);
			lock (sync)
			{
				if (disposed) { client.Close(); return; }
				conns.Add(c);
			}
			new Thread(() => Serve(c)) { IsBackground = true }.Start();
		}
	}

	void Serve(Conn c)
	{
		try
		{
			var reader = new BinaryReader(c.client.GetStream());
			while (true)
			{
				int length = reader.ReadInt32();
				if (length <= 0 || length > 1 << 20) break;
				byte[] buffer = reader.ReadBytes(length);
				if (buffer.Length < length) break;
				lock (sync)
				{
					object msg = null;
					try { msg = c.converter.Parse(c.encryptor.Decrypt(buffer)); }
					catch (Exception) { }
					string error = msg == null ? "无法识别的消息" : Handle(c, msg);
					if (error != null) c.Send(new SeverError { error = error });
				}
			}
		}
		catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
		catch (Exception e) { Console.Error.WriteLine(e); }
		finally
		{
			lock (sync) Drop(c);
			c.client.Close();
		}
	}

	/// <summary>Returns the error to answer with, or null when the request was taken.</summary>
	string Handle(Conn c, object msg)
	{
		string type = msg.GetType().FullName;
		if (type == "PlayerInfoMgr+RequirePlayerInfo") return SignIn(c, Get<string>(msg, "id"));
		if (c.player == null) return "尚未登录";
		Room room = c.room;
		switch (type)
		{
			case "PlayerInfoMgr+RequireRename":
				c.player.name = Get<string>(msg, "name") ?? "";
				c.Send(new PlayerInfoMgr.Renamed { name = c.player.name });
				return null;
			case "SkillMgr+RequireSkillSetting":
				c.Send(Make("SkillMgr+SkillSettingInfo", ("settings", c.player.settings), ("limits", skillTable)));
				return null;
			case "SkillMgr+SaveSkillSetting":
				c.player.settings = Get<SkillSetting[]>(msg, "settings") ?? new SkillSetting[0];
				return null;
			case "RankMgr+RequireRank":
				SendRank(c, Get<int>(msg, "page"));
				return null;
			case "MatchMgr+FindMatch":
				if (Busy(c)) return "已在匹配或房间中";
				if (waiting == null) waiting = c;
				else { StartMatch(waiting, c, true); waiting = null; }
				return null;
			case "MatchMgr+InitMatchOK":
			case "MatchMgr+PlayCard":
			case "MatchMgr+Discard":
			case "MatchMgr+SelectEffect":
			case "MatchMgr+Surrender":
				return c.match == null ? "不在比赛中" : c.match.Handle(c, type, msg);
			case "FriendMatchMgr+StartHost":
				if (Busy(c)) return "已在匹配或房间中";
				string code;
				do code = random.Next(1000000).ToString("D6"); while (rooms.ContainsKey(code));
				c.room = rooms[code] = new Room { code = code, host = c };
				c.Send(new FriendMatchMgr.Hosting { roomCode = code });
				return null;
			case "FriendMatchMgr+JoinRoom":
				if (!rooms.TryGetValue(Get<string>(msg, "roomCode") ?? "", out room) || room.guest != null || room.host == c)
				{
					c.Send(new FriendMatchMgr.RoomNoFound());
					return null;
				}
				if (Busy(c)) return "已在匹配或房间中";
				room.guest = c;
				c.room = room;
				room.host.Send(new FriendMatchMgr.Already { opponentName = c.player.name });
				c.Send(new FriendMatchMgr.Already { opponentName = room.host.player.name });
				return null;
			case "FriendMatchMgr+NotYou":
				if (room == null || room.guest == null) return "房间里没有对手";
				LeaveRoom(room.guest);
				return null;
			case "FriendMatchMgr+EndHost":
				if (room == null || room.host != c) return "你没有开房间";
				CloseRoom(room);
				room.guest?.Send(new FriendMatchMgr.LeaveRoom());
				return null;
			case "FriendMatchMgr+StartMatch":
				if (room == null || room.host != c || room.guest == null) return "房间还没有对手";
				CloseRoom(room);
				StartMatch(room.host, room.guest, false);
				return null;
		}
		return "未知请求";
	}

	string SignIn(Conn c, string id)
	{
		if (string.IsNullOrEmpty(id)) return "无效的账号";
		if (!players.TryGetValue(id, out c.player))
			players[id] = c.player = new Player { id = id, name = "玩家" + id.Substring(0, Math.Min(4, id.Length)), order = players.Count };
		var p = c.player;
		c.Send(new PlayerInfoMgr.Data { id = p.id, name = p.name, level = p.level, star = p.star, maxStar = p.maxStar, bought = new string[0] });
		c.Send(Make("Launch+OK"));
		return null;
	}

	void SendRank(Conn c, int page)
	{
		var ranked = players.Values.OrderByDescending(p => p.level).ThenByDescending(p => p.star).ThenBy(p => p.order).ToList();
		int total = Math.Max(1, (ranked.Count + 9) / 10);
		page = Math.Clamp(page, 0, total - 1);
		c.Send(new RankMgr.RankPage
		{
			page = page,
			totalPage = total,
			players = ranked.Skip(page * 10).Take(10)
				.Select((p, i) => new PlayerRankInfo { rank = page * 10 + i + 1, name = p.name, level = p.level, star = p.star }).ToArray(),
		});
	}

	bool Busy(Conn c) => c == waiting || c.room != null || c.match != null;

	void StartMatch(Conn seat1, Conn seat2, bool ranked)
	{
		seat1.Send(new MatchMgr.StartMatch { enemyName = seat2.player.name });
		seat2.Send(new MatchMgr.StartMatch { enemyName = seat1.player.name });
		new Match(seat1, seat2, ranked);
	}

	void CloseRoom(Room room)
	{
		rooms.Remove(room.code);
		room.host.room = null;
		if (room.guest != null) room.guest.room = null;
	}

	/// <summary>The guest leaves the room; both sides are told.</summary>
	void LeaveRoom(Conn guest)
	{
		Room room = guest.room;
		room.guest = null;
		guest.room = null;
		room.host.Send(new FriendMatchMgr.LeaveRoom());
		guest.Send(new FriendMatchMgr.LeaveRoom());
	}

	void Drop(Conn c)
	{
		conns.Remove(c);
		if (waiting == c) waiting = null;
		Room room = c.room;
		if (room?.host == c)
		{
			CloseRoom(room);
			room.guest?.Send(new FriendMatchMgr.LeaveRoom());
		}
		else if (room != null) LeaveRoom(c);
		c.match?.Surrender(c);
	}

	static SkillLimit Skill(string name, int maxCount, int lockLevel) => new SkillLimit { name = name, maxCount = maxCount, lockLevel = lockLevel };

	/// <summary>Builds a message of a (possibly private) client class by its full name.</summary>
	static object Make(string type, params (string name, object value)[] fields)
	{
		object msg = Activator.CreateInstance(typeof(Launch).Assembly.GetType(type), true);
		foreach (var (name, value) in fields) msg.GetType().GetField(name).SetValue(msg, value);
		return msg;
	}

	static T Get<T>(object msg, string field) => (T)msg.GetType().GetField(field).GetValue(msg);

	internal sealed class Player
	{
		public string id, name;
		public int level = 1, star, maxStar = 3, order;
		public SkillSetting[] settings = new SkillSetting[0];

		/// <summary>Stars after a ranked match.</summary>
		public PlayerInfoMgr.UpdateLevel Rate(bool win)
		{
			int old = level;
			if (win && ++star >= maxStar)
			{
				level++;
				star = 0;
			}
			else if (!win) star = level >= 15 ? 0 : Math.Max(0, star - 1);
			maxStar = level < 10 ? 3 : 5;
			return new PlayerInfoMgr.UpdateLevel { level = level, star = star, maxStar = maxStar, newSkill = level > old && skillTable.Any(s => s.lockLevel == level) };
		}
	}

	sealed class Room
	{
		public string code;
		public Conn host, guest;
	}

	sealed class Conn
	{
		public readonly TcpClient client;
		public readonly MsgBufferConverter converter = new MsgBufferConverter();
		public readonly MsgEncryptor encryptor = new MsgEncryptor();
		readonly BinaryWriter writer;
		public Player player;
		public Room room;
		public Match match;

		public Conn(TcpClient _client)
		{
			client = _client;
			writer = new BinaryWriter(client.GetStream());
		}

		public void Send(object msg)
		{
			byte[] buffer = encryptor.Encrypt(converter.Convert(msg));
			try
			{
				writer.Write(buffer.Length);
				writer.Write(buffer);
				writer.Flush();
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { }
		}
	}
}

/// <summary>
/// Requests one page of the ranking and exposes the server's RankPage reply as an event; Require
/// asks for page 0 by default.
/// </summary>
public class RankMgr
{
	public static RankMgr sington { get { return Sington<RankMgr>.instance; } }

	#region ToServer Message

	[C2SMessage]
	class RequireRank
	{
		public int page;
	}

	#endregion

	#region ToClient Message

	[S2CMessage]
	public class RankPage
	{
		public int page;
		public int totalPage;
		public PlayerRankInfo[] players;
	}

	#endregion

	public void Require(int _page = 0)
	{
		Network.sington.SendMsg(new RequireRank{ page = _page });
	}

	public ValEvent<RankPage> onGetRank { get { return Network.sington.OnGetMsg<RankPage>(); } }
}

/// <summary>
/// Marked as a message type because RankPage entries are decoded through Parse, which rejects
/// unmarked types.
/// </summary>
[C2SMessage]
public class PlayerRankInfo
{
	public int rank, level, star;
	public string name;
}

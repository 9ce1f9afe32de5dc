/*
 * Client side of a match protocol. The Query methods wrap their arguments in private C2S message
 * classes and send them through the Network singleton. The public S2C classes describe server
 * replies, and each on-property hands out the Network event for one of them. Callers subscribe to
 * those events to follow rounds, draws, plays and the result, and answer with the Query calls.
 * Messages travel by full type name and field names, so renaming a message class or one of its
 * fields changes what is sent.
 */
using System;

public class MatchMgr
{
	public static MatchMgr sington { get { return Sington<MatchMgr>.instance; } }

	#region Client Send Message

	/// <summary>
	/// Client messages are private and nested, so only the Query methods below can build them, and
	/// their wire names include the outer class, as MatchMgr+FindMatch.
	/// </summary>
	[C2SMessage]
	class FindMatch { }
	[C2SMessage]
	class InitMatchOK { }
	[C2SMessage]
	class PlayCard {
		public int sessionId;
		public int cardId;
		public int targetField;
	}
	[C2SMessage]
	class Discard {
		public int sessionId;
		public int[] cardId;
	}
	[C2SMessage]
	class SelectEffect {
		public int sessionId;
		public int targetId;
	}
	[C2SMessage]
	class Surrender { }

	#endregion

	public void QueryFindMatch()
	{
		Network.sington.SendMsg<FindMatch>();
	}

	public void QueryImOK()
	{
		Network.sington.SendMsg<InitMatchOK>();
	}

	public void QueryPlayCard(int _session, int _card, int _target)
	{
		Network.sington.SendMsg(new PlayCard
		{
			sessionId = _session,
			cardId = _card,
			targetField = _target
		});
	}

	/// <summary>
	/// Called with no card arguments, params yields an empty array, which is sent as a zero-length
	/// array rather than null.
	/// </summary>
	public void QueryDiscard(int _session, params int[] _card)
	{
		Network.sington.SendMsg(new Discard
		{
			sessionId = _session,
			cardId = _card
		});
	}

	public void QuerySelectEffect(int _session, int _target)
	{
		Network.sington.SendMsg(new SelectEffect
		{
			sessionId = _session,
			targetId = _target
		});
	}

	/// <summary>
	/// Of the match requests here, only this one hands a completion callback to the SendMsg
	/// overload that takes one.
	/// </summary>
	public void QuerySurrender(Action _done)
	{
		Network.sington.SendMsg(new Surrender(), _done);
	}

	#region Server Return Message

	/// <summary>
	/// Server messages are public so listeners can read their fields; a field missing from a
	/// received buffer keeps its default value, because Parse only sets the fields it finds.
	/// </summary>
	[S2CMessage]
	public class StartMatch
	{
		public string enemyName;
	}
	[S2CMessage]
	public class StartIppon { }
	[S2CMessage]
	public class Ippon
	{
		public bool myIppon;
		public bool defensive;
		public int idOffset;
	}
	[S2CMessage]
	public class GameFinish
	{
		public bool win;
		public bool bySurrender;
	}
	[S2CMessage]
	public class StartRound
	{
		public bool myRound;
		public float thinkTime;
	}
	[S2CMessage]
	public class MyDrawCard
	{
		public CardInfo[] card;
	}
	[S2CMessage]
	public class EnemyDrawCard
	{
		public int count;
	}
	[S2CMessage]
	public class PlayCardHappened
	{
		public CardInfo card;
		public int targetField;
		public bool byMe;
	}
	[S2CMessage]
	public class DiscardHappened
	{
		public CardInfo[] card;
		public bool byMe;
	}
	[S2CMessage]
	public class MyCanPlay
	{
		public int sessionId;
		public int remainDrawCount;
		public CardCanPlay[] canPlay;
	}
	[S2CMessage]
	public class Boomed
	{
		public int[] cardId;
	}

	[S2CMessage]
	public class TriggerEffect
	{
		public int sessionId;
		public CardInfo trigger;
		public int[] targetId;
	}

	[S2CMessage]
	public class MyRehand
	{
		public CardInfo[] card;
	}

	[S2CMessage]
	public class EnemyRehand
	{ }

	#endregion
	/// <summary>
	/// Each getter calls OnGetMsg on every access rather than storing an event here, so subscribers
	/// attach to whatever OnGetMsg returns for that message type.
	/// </summary>
	public ValEvent<StartMatch> onStartMatch { get { return Network.sington.OnGetMsg<StartMatch>(); } }
	
	public ValEvent<StartIppon> onStartIppon { get { return Network.sington.OnGetMsg<StartIppon>(); } }

	public ValEvent<Ippon> onIppon { get { return Network.sington.OnGetMsg<Ippon>(); } }

	public ValEvent<GameFinish> onFinish { get { return Network.sington.OnGetMsg<GameFinish>(); } }

	public ValEvent<StartRound> onStartRound { get { return Network.sington.OnGetMsg<StartRound>(); } }

	public ValEvent<MyDrawCard> onMyDrawCard { get { return Network.sington.OnGetMsg<MyDrawCard>(); } }

	public ValEvent<EnemyDrawCard> onEnemyDrawCard { get { return Network.sington.OnGetMsg<EnemyDrawCard>(); } }

	public ValEvent<PlayCardHappened> onPlayedCard { get { return Network.sington.OnGetMsg<PlayCardHappened>(); } }

	public ValEvent<DiscardHappened> onDiscard { get { return Network.sington.OnGetMsg<DiscardHappened>(); } }

	public ValEvent<MyCanPlay> onMyCanPlay { get { return Network.sington.OnGetMsg<MyCanPlay>(); } }

	public ValEvent<Boomed> onBoomed { get { return Network.sington.OnGetMsg<Boomed>(); } }

	public ValEvent<TriggerEffect> onSkillEffect { get { return Network.sington.OnGetMsg<TriggerEffect>(); } }

	public ValEvent<MyRehand> onMyRehand { get { return Network.sington.OnGetMsg<MyRehand>(); } }

	public ValEvent<EnemyRehand> onEnemyRehand { get { return Network.sington.OnGetMsg<EnemyRehand>(); } }
}

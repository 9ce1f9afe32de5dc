// Stands in for the game's server: the rules of one match.
using System;
using System.Collections.Generic;
using System.Linq;

public sealed partial class GameServer
{
	sealed class Match
	{
		sealed class Seat
		{
			public Conn conn;
			public CardInfo[] deck;
			public int drawn, draws, ippon;
			public bool ready;
			public List<CardInfo> hand = new List<CardInfo>();
		}

		sealed class Field
		{
			public int baseColor, color;
			public List<CardInfo> cards = new List<CardInfo>();
		}

		readonly Seat[] seats;
		readonly Field[] fields = Enumerable.Range(0, 3).Select(i => new Field { baseColor = i, color = i }).ToArray();
		readonly bool ranked;
		int point, first, turn = -1; // seat indexes (seat number - 1); turn -1 between points
		int session, lastSession;
		CardInfo effect; // the boom or dispel card waiting for SelectEffect
		int[] effectTargets;

		public Match(Conn seat1, Conn seat2, bool _ranked)
		{
			ranked = _ranked;
			seats = new[] { seat1, seat2 }.Select((c, i) => new Seat { conn = c, deck = Deck(i + 1, c.player.settings) }).ToArray();
			seat1.match = seat2.match = this;
		}

		static CardInfo[] Deck(int seatNo, SkillSetting[] settings)
		{
			var skills = settings.SelectMany(s => Enumerable.Repeat(s.name ?? "", Math.Clamp(s.count, 0, 40))).Take(40).ToList();
			return Enumerable.Range(1, 40).Select(n => new CardInfo
			{
				id = seatNo * 1000 + n, color = (n - 1) % 3, number = (n - 1) % 9 + 1, skill = n <= skills.Count ? skills[n - 1] : "",
			}).ToArray();
		}

		public string Handle(Conn c, string type, object msg)
		{
			Seat me = seats.First(s => s.conn == c);
			if (type == "MatchMgr+Surrender")
			{
				Surrender(c);
				return null;
			}
			if (type == "MatchMgr+InitMatchOK")
			{
				if (turn >= 0 || me.ready) return turn >= 0 ? "这一局已经开始" : "已经准备好了";
				me.ready = true;
				if (seats.All(s => s.ready)) StartPoint();
				return null;
			}
			if (turn < 0 || seats[turn] != me || Get<int>(msg, "sessionId") != session) return "操作已失效";
			switch (type)
			{
				case "MatchMgr+PlayCard": return effect != null ? "请先选择效果目标" : Play(me, Get<int>(msg, "cardId"), Get<int>(msg, "targetField"));
				case "MatchMgr+Discard": return effect != null ? "请先选择效果目标" : Discard(me, Get<int[]>(msg, "cardId") ?? new int[0]);
				default: return effect == null ? "没有待选的效果" : SelectEffect(Get<int>(msg, "targetId"));
			}
		}

		void StartPoint()
		{
			foreach (var f in fields)
			{
				f.color = f.baseColor;
				f.cards.Clear();
			}
			foreach (var s in seats)
			{
				s.ready = false;
				s.draws = 3;
				s.conn.Send(new MatchMgr.StartIppon());
			}
			foreach (var s in seats) Draw(s, 5);
			first = point++ % 2;
			StartTurn(first);
		}

		void StartTurn(int seat)
		{
			turn = seat;
			foreach (var s in seats) s.conn.Send(new MatchMgr.StartRound { myRound = s == seats[seat], thinkTime = 300 });
			Seat me = seats[seat];
			me.conn.Send(new MatchMgr.MyCanPlay
			{
				sessionId = session = ++lastSession,
				remainDrawCount = me.draws,
				canPlay = me.hand.Select(c => new CardCanPlay { cardId = c.id, validField = Allowed(c).ToArray() }).ToArray(),
			});
		}

		IEnumerable<int> Allowed(CardInfo card) =>
			Enumerable.Range(0, 3).Where(f => card.skill == "dyeing" || card.skill == "discolor" || fields[f].color == card.color);

		CardInfo[] Take(Seat s, int count)
		{
			var cards = s.deck.Skip(s.drawn).Take(count).ToArray();
			s.drawn += cards.Length;
			s.hand.AddRange(cards);
			return cards;
		}

		void Draw(Seat s, int count)
		{
			var cards = Take(s, count);
			if (cards.Length == 0) return;
			s.conn.Send(new MatchMgr.MyDrawCard { card = cards });
			Other(s).conn.Send(new MatchMgr.EnemyDrawCard { count = cards.Length });
		}

		Seat Other(Seat s) => s == seats[0] ? seats[1] : seats[0];

		void ToBoth(Seat actor, Func<bool, object> make)
		{
			foreach (var s in seats) s.conn.Send(make(s == actor));
		}

		string Play(Seat me, int cardId, int target)
		{
			CardInfo card = me.hand.Find(c => c.id == cardId);
			if (card == null) return "手牌中没有这张牌";
			if (!Allowed(card).Contains(target)) return "这张牌不能打到这里";
			me.hand.Remove(card);
			fields[target].cards.Add(card);
			if (card.skill == "dyeing") fields[target].color = card.color;
			ToBoth(me, byMe => new MatchMgr.PlayCardHappened { card = card, targetField = target, byMe = byMe });
			var targets = Enumerable.Range(0, 3).Where(f => fields[f].cards.Count > 0).ToArray();
			if ((card.skill == "boom" || card.skill == "dispel") && targets.Length > 0)
			{
				effect = card;
				effectTargets = targets;
				me.conn.Send(new MatchMgr.TriggerEffect { sessionId = session = ++lastSession, trigger = card, targetId = targets });
				return null;
			}
			if (card.skill == "rehand" && me.hand.Count > 0)
			{
				int count = me.hand.Count;
				me.hand.Clear();
				me.conn.Send(new MatchMgr.MyRehand { card = Take(me, count) });
				Other(me).conn.Send(new MatchMgr.EnemyRehand());
			}
			EndTurn();
			return null;
		}

		string SelectEffect(int target)
		{
			if (target != -1 && !effectTargets.Contains(target)) return "无效的目标";
			if (target >= 0)
			{
				Field f = fields[target];
				var gone = effect.skill == "boom" ? f.cards.ToList() : new List<CardInfo> { f.cards.Last() };
				f.cards.RemoveAll(gone.Contains);
				if (f.cards.Count == 0) f.color = f.baseColor;
				foreach (var s in seats) s.conn.Send(new MatchMgr.Boomed { cardId = gone.Select(c => c.id).ToArray() });
			}
			EndTurn();
			return null;
		}

		string Discard(Seat me, int[] cardIds)
		{
			var cards = cardIds.Distinct().Select(id => me.hand.Find(c => c.id == id)).Where(c => c != null).ToArray();
			if (cards.Length != cardIds.Length || !(cards.Length == 1 || cards.Length == 2 && me.draws > 0)) return "不能这样弃牌";
			me.hand.RemoveAll(cards.Contains);
			ToBoth(me, byMe => new MatchMgr.DiscardHappened { card = cards, byMe = byMe });
			if (cards.Length == 2)
			{
				me.draws--;
				Draw(me, 1);
			}
			EndTurn();
			return null;
		}

		void EndTurn()
		{
			effect = null;
			int next = 1 - turn;
			if (fields.Any(f => f.cards.Count >= 6) || seats[next].hand.Count == 0) EndPoint();
			else StartTurn(next);
		}

		void EndPoint()
		{
			turn = -1;
			int defensive = 1 - first;
			int winner = Score(first) > Score(defensive) + 0.5 ? first : defensive;
			foreach (var s in seats)
			{
				if (s.hand.Count == 0) continue;
				var hand = s.hand.ToArray();
				s.hand.Clear();
				ToBoth(s, byMe => new MatchMgr.DiscardHappened { card = hand, byMe = byMe });
			}
			Finish(winner, ++seats[winner].ippon >= 2, false);
		}

		int Score(int seat) => fields.Sum(f =>
		{
			var own = f.cards.Where(c => c.id / 1000 == seat + 1).ToList();
			int score = own.Count + own.Sum(c => c.skill == "score1" ? 1 : c.skill == "score2" ? 2 : c.skill == "score3" ? 3 : 0);
			return own.Count > 0 && own.Last() == f.cards.Last() && f.cards.Last().skill == "double" ? score * 2 : score;
		});

		public void Surrender(Conn c)
		{
			turn = -1;
			effect = null;
			Finish(seats[0].conn == c ? 1 : 0, true, true);
		}

		void Finish(int winner, bool over, bool bySurrender)
		{
			for (int i = 0; i < 2; i++)
			{
				Conn c = seats[i].conn;
				if (over)
				{
					c.match = null;
					c.Send(new MatchMgr.GameFinish { win = i == winner, bySurrender = bySurrender });
					if (ranked) c.Send(c.player.Rate(i == winner));
				}
				c.Send(new MatchMgr.Ippon { myIppon = i == winner, defensive = i != first, idOffset = i + 1 });
			}
		}
	}
}

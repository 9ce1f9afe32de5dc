/*
 * Plays matches between two game processes through their screens, and also runs the match window
 * inside the test process by feeding it messages. Play, Turn and Act make a move: both screens
 * must agree whose turn it is, then a hand card is clicked and one of its actions is chosen.
 * SeeResult and Breakdown read the score window of a finished point. The in-process tests start a
 * Scene, hand messages straight to the network handlers with Arrive, and let frames pass before
 * each check; Details reads the visible texts of one score part.
 */
using System.Linq;
using System.Threading;
using Xunit;

/// <summary>A match, from the first point to its end.</summary>
public class MatchTests
{
	/// <summary>
	/// The quotes match the way a screen dump writes a node's text.
	/// </summary>
	const string myTurn = "WhoRound \"你的回合\"", theirTurn = "WhoRound \"对手回合\"";

	/// <summary>Waits for the player's turn, opens a hand card's detail by its number and takes one of its actions.</summary>
	static void Play(Client me, Client other, string number, string action)
	{
		// Both screens must agree whose turn it is before a card is touched.
		Turn(me, other);
		// Finds the hand card showing that number; a negative index means no such card is in the
		// hand.
		int card = Shown.Parse(me.Screen())["MatchWindow/Card"].IndexOf("CardOrig", "Number1", number);
		Assert.True(card >= 0, $"no card {number} in:\n{me.lastScreen}");
		me.Click($"MatchWindow/Card/CardOrig[{card}]");
		Act(me, action);
	}

	static void Turn(Client me, Client other)
	{
		me.WaitFor(myTurn);
		other.WaitFor(theirTurn);
	}

	/// <summary>
	/// Waits until the action list holds the action; nth chooses among items of the same text, e.g.
	/// 2 takes the third "移除".
	/// </summary>
	static void Act(Client me, string action, int nth = 0)
	{
		var layout = Shown.Parse(me.WaitFor("ActionLayout", $"\"{action}\""))["MatchWindow/Mask/Layout/Action/ActionLayout"];
		var items = layout.All("Item").Select((_item, i) => (_item, i)).Where(_pair => _pair._item["Text"].text == action).ToList();
		me.Click($"MatchWindow/Mask/Layout/Action/ActionLayout/Item[{items[nth].i}]");
	}

	/// <summary>Waits for the point's result, checks it and closes the score window.</summary>
	static Shown SeeResult(Client client, string result)
	{
		// Returns the score window as read before it is closed, so callers can still check it.
		var ippon = Shown.Parse(client.WaitFor($"Result \"{result}\""))["IpponWindow"];
		client.Click("IpponWindow");
		return ippon;
	}

	/// <summary>Each score part's details, as they read once turned.</summary>
	static string[] Breakdown(Shown area) => area["ScorePart"].All("Item").Select(_part => string.Join(" ", _part.All("Item").Select(_detail => _detail.text))).ToArray();

	[Fact]
	public void RankedMatchIsPlayedToItsEnd()
	{
		using (var server = GameServer.Start())
		{
			// The player is made first, then stopped while its level is raised on the server;
			// restarting with the same id and prefs signs it in at level 5.
			var a = GameTests.SignIn();
			a.Dispose();
			server.players[a.deviceId].level = 5;
			using (a = new Client(a.deviceId, a.prefs))
			using (var b = GameTests.SignIn())
			{
				a.WaitFor("等级5");
				a.Click("MainWindow/Mover/SetSkill");
				a.WaitFor("SkillWindow", "等级6解锁");
				// At level 5 the fifth skill can take a point, which makes the total "1/12".
				a.Click("SkillWindow/Rect/Viewport/Skill/Item[4]/Normal/Add");
				a.WaitFor("\"1/12\"");
				a.Click("SkillWindow/OK");
				a.WaitFor("MainWindow");
				GameTests.FindMatch(a, b);

				// Point 1: a plays first; a's first card is boom. Hands: red 1, green 2, blue 3, red 4, green 5.
				var start = a.Until(_shown => _shown["MatchWindow/Card"].All("CardOrig").Count() == 5, "five cards in hand")["MatchWindow"];
				Assert.Equal("5:00", start["ThinkTime/SlowTime"].text);
				Assert.Equal(3, start["Draw/Remain"].All("Item").Count());
				b.Until(_shown => _shown["MatchWindow/EnemyHand"].All("Item").Count() == 5, "five cards in the enemy's hand");
				Play(a, b, "2", "打出");
				Play(b, a, "3", "打出");
				Play(a, b, "1", "打出");
				// Playing the boom card offers three "移除" choices, and the third one is chosen.
				var effect = Shown.Parse(a.WaitFor("\"移除\"", "\"忽略\""))["MatchWindow/Mask/Layout/Action/ActionLayout"];
				Assert.Equal(3, effect.All("Item").Count(_item => _item["Text"].text == "移除"));
				Act(a, "移除", 2);

				Turn(b, a);
				// Drawing makes b choose two cards to discard before it can confirm.
				b.Click("MatchWindow/Draw");
				b.WaitFor("SelectDiscardWindow", "0/2");
				b.Click("SelectDiscardWindow/Layout/Item[0]/Card");
				b.Click("SelectDiscardWindow/Layout/Item[1]/Card");
				b.WaitFor("2/2", "Confirm");
				b.Click("SelectDiscardWindow/Buttons/Confirm");
				Play(a, b, "3", "弃牌");
				Turn(b, a);
				// b's draw used one of its three draws.
				Assert.Equal(2, Shown.Parse(b.Screen())["MatchWindow/Draw/Remain"].All("Item").Count());
				foreach (var (me, other, number) in new[] { (b, a, "4"), (a, b, "4"), (b, a, "5"), (a, b, "5"), (b, a, "6") })
					Play(me, other, number, "弃牌");
				Assert.Null(Shown.Parse(b.Screen())["MatchWindow/Draw"]);

				var won = SeeResult(a, "得分");
				// a scores 2 from parts of 1, 1 and 0; b gets only the fourth part, 0.5, which the
				// in-process test below shows as the defender's half point.
				Assert.Equal("2", won["SelfArea/Score"].text);
				Assert.Equal("0.5", won["EnemyArea/Score"].text);
				Assert.Equal(new[] { "1", "1", "0" }, Breakdown(won["SelfArea"]));
				Assert.Equal(new[] { "0", "0", "0", "0.5" }, Breakdown(won["EnemyArea"]));
				SeeResult(b, "对手得分");
				// The match score counts points won, 1 : 0 from a's side.
				a.WaitFor("MainScore \"1 : 0\"");
				b.WaitFor("MainScore \"0 : 1\"");

				// Point 2: b plays first, a is defensive; both throw their hands away.
				foreach (var (me, other, number) in new[] { (b, a, "7"), (a, b, "6"), (b, a, "8"), (a, b, "7"), (b, a, "9"), (a, b, "8"), (b, a, "1"), (a, b, "9"), (b, a, "2"), (a, b, "1") })
					Play(me, other, number, "弃牌");
				// a wins the point as the defender with 0.5, and that wins the match.
				var last = SeeResult(a, "获胜");
				Assert.Equal("0.5", last["SelfArea/Score"].text);
				SeeResult(b, "落败");

				var main = Shown.Parse(a.WaitFor("MainWindow", "<Star>"))["MainWindow/Stars"].All("Item").ToList();
				// The winner gains one of its three stars, while the loser's stars all stay empty.
				Assert.Equal(new[] { "<Star>", "<NoStar>", "<NoStar>" }, main.Select(_star => _star.line.Split(' ').Last()));
				Thread.Sleep(1000);
				var lost = Shown.Parse(b.WaitFor("MainWindow", "<NoStar>"))["MainWindow/Stars"].All("Item");
				Assert.All(lost, _star => Assert.EndsWith("<NoStar>", _star.line));
			}
		}
	}

	[Fact]
	public void SurrenderByEscapeEndsTheMatchForBoth()
	{
		using (var server = GameServer.Start())
		using (var a = GameTests.SignIn())
		using (var b = GameTests.SignIn())
		{
			// b is set to level 14 with 4 of 5 stars, so one more win raises it to level 15.
			var winner = server.players[b.deviceId];
			(winner.level, winner.star, winner.maxStar) = (14, 4, 5);
			GameTests.FindMatch(a, b);
			a.WaitFor(myTurn);
			// In a match, escape asks whether to give the match up, and the first button agrees.
			a.Send("esc");
			a.WaitFor("放弃本局比赛？");
			a.Click("PopWindow/Button/Item[0]");
			var lost = SeeResult(a, "落败");
			// The loser's only score detail is the surrender, and the winner's area has no parts.
			Assert.Equal("放弃对局", lost["SelfArea/ScorePart/Item/Item"].text);
			Assert.Null(lost["EnemyArea/ScorePart/Item"]);
			SeeResult(b, "获胜");
			a.Until(_shown => _shown["MainWindow"] != null && _shown["MatchWindow"] == null);
			var main = b.Until(_shown => _shown["MainWindow/Level"].text == "等级15");
			// Reaching level 15 brings a warning that losing ranked matches from now on costs all
			// stars.
			Assert.Contains("从这个等级开始，在匹配对战中落败将会失去所有的", main["PopWindow/Panel/Text"].text);
			Assert.Equal(5, main["MainWindow/Stars"].All("Item").Count());
		}
	}

	/// <summary>
	/// Hands a message to the handler registered for its type, as if the network had received it.
	/// </summary>
	static void Arrive<T>(T msg) => Network.sington.OnGetMsg<T>().Invoke(msg);

	/// <summary>
	/// The card's number is the last digit of its id, e.g. 1003 gives 3.
	/// </summary>
	static CardInfo Card(int id, string skill, int color = 0) => new CardInfo { id = id, color = color, number = id % 10, skill = skill };

	[Fact]
	public void DyeingTurnsTheFieldDiscolorMarksTheCardAndAnEmptiedFieldGetsItsColourBack()
	{
		// No server or process here: the match window runs inside the test's own scene.
		Scene.Start();
		MatchWindow.sington.Show();
		Arrive(new MatchMgr.StartIppon());
		// The dye image of field 0, read again after each later step.
		var red = Scene.Find("MatchWindow/FieldLayout/FieldOrig[0]/Dyeing").gameObject;
		Arrive(new MatchMgr.MyDrawCard { card = new[] { Card(1001, "dyeing", 1), Card(1002, "discolor", 2) } });
		// Frames let the drawn cards reach the hand before any is played.
		Scene.Frames(1);
		Arrive(new MatchMgr.PlayCardHappened { card = Card(1001, "dyeing", 1), targetField = 0, byMe = true });
		Arrive(new MatchMgr.PlayCardHappened { card = Card(1002, "discolor", 2), targetField = 0, byMe = true });
		Scene.Frames(1);
		Assert.True(red.activeSelf);
		Assert.Equal("Dyeing_Green", red.GetComponent<UnityEngine.UI.Image>().sprite.name);
		// Exactly one card's discolor mark is shown, and it takes the colour the discolor card
		// gave.
		var discolor = Scene.Find("MatchWindow/Card").Cast<UnityEngine.Transform>().Where(_card => _card.name == "CardOrig").Select(_card => _card.Find("Discolor").gameObject).Single(_mark => _mark.activeSelf);
		Assert.Equal("Discolor_Green", discolor.GetComponent<UnityEngine.UI.Image>().sprite.name);

		// Removing both cards hides field 0's dye and leaves no card shown.
		Arrive(new MatchMgr.Boomed { cardId = new[] { 1001, 1002 } });
		Scene.Frames(1);
		Assert.False(red.activeSelf);
		Assert.Empty(Scene.Find("MatchWindow/Card").Cast<UnityEngine.Transform>().Where(_card => _card.name == "CardOrig" && _card.gameObject.activeSelf));

		// Dyed again while the emptied field's dye fades: the new dye stays.
		Arrive(new MatchMgr.MyDrawCard { card = new[] { Card(1003, "dyeing", 2), Card(1004, "dyeing", 1) } });
		Scene.Frames(1);
		// The first dye is removed and a new one is played before a frame passes, so the new dye
		// must survive the old dye's fading.
		Arrive(new MatchMgr.PlayCardHappened { card = Card(1003, "dyeing", 2), targetField = 0, byMe = true });
		Scene.Frames(1);
		Arrive(new MatchMgr.Boomed { cardId = new[] { 1003 } });
		Arrive(new MatchMgr.PlayCardHappened { card = Card(1004, "dyeing", 1), targetField = 0, byMe = true });
		Scene.Frames(1);
		Assert.True(red.activeSelf);
		// A full alpha shows that the fading of the emptied field did not carry over to the new
		// dye.
		Assert.Equal(("Dyeing_Green", 1f), (red.GetComponent<UnityEngine.UI.Image>().sprite.name, red.GetComponent<UnityEngine.UI.Image>().color.a));
		MatchWindow.sington.Hide();
	}

	[Fact]
	public void ScoreBreakdownBracketsADoubledBonusAndGivesTheDefenderHalf()
	{
		Scene.Start();
		MatchWindow.sington.Show();
		Arrive(new MatchMgr.StartIppon());
		// My score2 and double cards go to field 0 and a plain card to field 1; the enemy plays a
		// score1 card on field 1.
		Arrive(new MatchMgr.MyDrawCard { card = new[] { Card(1001, "score2"), Card(1002, "double"), Card(1003, "") } });
		Arrive(new MatchMgr.EnemyDrawCard { count = 1 });
		Scene.Frames(1.5f);
		Arrive(new MatchMgr.PlayCardHappened { card = Card(1001, "score2"), targetField = 0, byMe = true });
		Arrive(new MatchMgr.PlayCardHappened { card = Card(1002, "double"), targetField = 0, byMe = true });
		Arrive(new MatchMgr.PlayCardHappened { card = Card(1003, ""), targetField = 1, byMe = true });
		Arrive(new MatchMgr.PlayCardHappened { card = Card(2001, "score1"), targetField = 1, byMe = false });
		Scene.Frames(1);
		Arrive(new MatchMgr.GameFinish { win = true });
		Arrive(new MatchMgr.Ippon { myIppon = true, defensive = false, idOffset = 1 });
		Scene.Frames(1.5f);
		// Before the details turn, they show labels; field 0 reads (card count + bonus) × double.
		Assert.Equal(new[] { "(", "牌数", "+", "加分", ")", "×", "加倍" }, Details("SelfArea", 0));
		Assert.Equal(new[] { "牌数" }, Details("SelfArea", 1));
		// The enemy's field 1 has its card count plus its bonus, and its fourth part is the
		// defender's share.
		Assert.Equal(new[] { "牌数", "+", "加分" }, Details("EnemyArea", 1));
		Assert.Equal(new[] { "后手" }, Details("EnemyArea", 3));
		Scene.Frames(4.5f);
		// After the details turn, field 0 reads (2 + 2) × 2 = 8; with 1 for the single card on
		// field 1, my total is 9.
		Assert.Equal(new[] { "(", "2", "+", "2", ")", "×", "2" }, Details("SelfArea", 0));
		Assert.Equal("9", Scene.Text("IpponWindow/SelfArea/Score"));
		Assert.Equal(new[] { "0.5" }, Details("EnemyArea", 3));
		// The enemy scores 1 card + 1 bonus = 2 on field 1, plus the 0.5 defender's half, for a
		// total of 2.5.
		Assert.Equal("2.5", Scene.Text("IpponWindow/EnemyArea/Score"));
		Assert.Equal("获胜", Scene.Text("IpponWindow/Result"));
		Scene.Click("IpponWindow");
		// Closing the score window after the final point also closes the match window.
		Assert.False(MatchWindow.sington.shown);
	}

	/// <summary>
	/// Only active details count, since a part shows just as many of its detail items as it needs.
	/// </summary>
	static string[] Details(string area, int part) => Scene.Find($"IpponWindow/{area}/ScorePart/Item[{part}]").Cast<UnityEngine.Transform>()
		.Where(_detail => _detail.gameObject.activeSelf).Select(_detail => _detail.GetComponent<UnityEngine.UI.Text>().text).ToArray();
}

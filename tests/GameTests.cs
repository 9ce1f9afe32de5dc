/*
 * Drives whole games as child processes from sign-in to a found opponent, checking what their
 * screens show. Most tests open a GameServer.Start() scope and create Clients inside it, so the
 * using blocks dispose the clients before the server. SignIn, FindMatch and NameOf are shared with
 * the match tests: SignIn returns a client already on the main window, and FindMatch must be given
 * two such clients.
 */
using System.Linq;
using System.Threading;
using Xunit;

/// <summary>The game from sign-in to finding an opponent, each client a run of example/ against the server stand-in.</summary>
public class GameTests
{
	/// <summary>
	/// Shown only on a first run with a new prefs file; tests wait for it and also check that a
	/// returning client never sees it.
	/// </summary>
	const string guideQuestion = "此游戏没有新手引导流程";

	/// <summary>Starts a client and skips the guide question of a first run.</summary>
	internal static Client SignIn()
	{
		var client = new Client();
		client.WaitFor(guideQuestion);
		// The first button of the pop window dismisses the guide question.
		client.Click("PopWindow/Button/Item[0]");
		client.WaitFor("MainWindow");
		return client;
	}

	/// <summary>Both look for a ranked match, the first one waiting first.</summary>
	internal static void FindMatch(Client first, Client second)
	{
		first.Click("MainWindow/Mover/RankMatch");
		// The first client must show its blocking screen, meaning its request is out, before the
		// second clicks, and the pause adds a margin, so the first one is always waiting first.
		first.WaitFor("BlockScreen");
		Thread.Sleep(300);
		second.Click("MainWindow/Mover/RankMatch");
		first.WaitFor("MatchWindow");
		second.WaitFor("MatchWindow");
	}

	/// <summary>
	/// The name the tests expect a new player to get: "玩家" plus the first four characters of the
	/// device id, e.g. id "3fa2…" gives "玩家3fa2".
	/// </summary>
	internal static string NameOf(Client client) => "玩家" + client.deviceId.Substring(0, 4);

	[Fact]
	public void WithoutTheServerTheGameSaysSo()
	{
		// No server is started yet, so the game can only report that it failed to connect.
		using (var client = new Client())
			client.WaitFor("连接服务器失败");

		// The server going away leaves the client idle, and the next request says so.
		using (var server = GameServer.Start())
		using (var client = SignIn())
		{
			// The server goes away while the client is still signed in.
			server.Dispose();
			Thread.Sleep(1000);
			// Over one second after the server is gone, at most 10 new error lines may appear; a
			// client failing again and again in a loop would exceed this.
			int errorLines = client.errorLines;
			Thread.Sleep(1000);
			Assert.InRange(client.errorLines - errorLines, 0, 10);
			client.Click("MainWindow/Mover/SeeRank");
			// Only the next request brings up the connection error on screen.
			client.WaitFor("服务器连接异常");
		}
	}

	[Fact]
	public void SignInAsksOnceThenShowsThePlayer()
	{
		using (GameServer.Start())
		{
			string id, prefs;
			// The id and prefs file are kept so the second client is the same saved player.
			using (var client = SignIn())
			{
				(id, prefs) = (client.deviceId, client.prefs);
				var main = Shown.Parse(client.WaitFor("MainWindow"))["MainWindow"];
				Assert.Equal(NameOf(client), main["Name"].text);
				Assert.Equal("等级1", main["Level"].text);
				// A new player shows three stars, all of them empty.
				Assert.Equal(3, main["Stars"].All("Item").Count());
				Assert.All(main["Stars"].All("Item"), _star => Assert.Contains("<NoStar>", _star.line));
			}
			using (var again = new Client(id, prefs))
			{
				// The returning player reaches the main window without the guide question.
				string screen = again.WaitFor("MainWindow", "等级1");
				Assert.DoesNotContain(guideQuestion, screen);
			}
		}
	}

	[Fact]
	public void MainWindowKeepsMusicAndAsksBeforeQuitting()
	{
		using (GameServer.Start())
		{
			string id, prefs;
			using (var client = SignIn())
			{
				(id, prefs) = (client.deviceId, client.prefs);
				// Music starts on: its active marker is shown before the BGM button is clicked to
				// turn it off.
				Assert.NotNull(Shown.Parse(client.Screen())["MainWindow/Mover/BGM/ActiveBGM"]);
				client.Click("MainWindow/Mover/BGM");
				client.Send("slide MainWindow/Mover/Volume 0.25");
				// Waiting for the slider's new value guarantees both changes have reached the
				// screen before the marker is checked.
				Assert.Null(Shown.Parse(client.WaitFor("Volume =0.25"))["MainWindow/Mover/BGM/ActiveBGM"]);
				client.Click("MainWindow/Mover/Account");
				client.WaitFor("即将推出。");
				// Closes the "coming soon" pop window opened by the account button.
				client.Click("PopWindow/Button/Item[0]");
			}
			using (var again = new Client(id, prefs))
			{
				// Music off and volume 0.25 come back after a restart, read from the shared prefs
				// file.
				Assert.Null(Shown.Parse(again.WaitFor("MainWindow", "Volume =0.25"))["MainWindow/Mover/BGM/ActiveBGM"]);
				again.Send("esc");
				again.WaitFor("退出游戏？");
				// The second button declines, so the process is still running after a second; the
				// first button then confirms and it must exit within 10 seconds.
				again.Click("PopWindow/Button/Item[1]");
				Assert.False(again.Exited(1));
				again.Send("esc");
				again.WaitFor("退出游戏？");
				again.Click("PopWindow/Button/Item[0]");
				Assert.True(again.Exited(10));
			}
		}
	}

	[Fact]
	public void SkillsAreSetWithinTheirLimitsAndSaved()
	{
		using (GameServer.Start())
		using (var client = SignIn())
		{
			// The new-skill badge shows before the skill window has ever been opened.
			Assert.NotNull(Shown.Parse(client.Screen())["MainWindow/Mover/SetSkill/NewSkill"]);
			client.Click("MainWindow/Mover/SetSkill");
			var skills = Shown.Parse(client.WaitFor("SkillWindow", "等级2解锁"))["SkillWindow"];
			var items = skills["Rect/Viewport/Skill"].All("Item").ToList();
			// A new player sees four skills: limits of 4 and 2 on the first two, the third locked
			// until level 2, the fourth locked with another text, and 12 points in all.
			Assert.Equal(4, items.Count);
			Assert.Equal(new[] { "0/4", "0/2" }, items.Take(2).Select(_item => _item["Normal/Count"].text));
			Assert.Equal("等级2解锁", items[2]["Lock/Lock"].text);
			Assert.Contains("解锁「", items[3]["Lock/Lock"].text);
			Assert.Equal("0/12", skills["Count"].text);

			// Three adds on the second skill stop at its limit, "2/2"; an add and two removes on
			// the first skill end at "0/4", not below zero; so the total reads "2/12".
			for (int i = 0; i < 3; i++)
				client.Click("SkillWindow/Rect/Viewport/Skill/Item[1]/Normal/Add");
			client.Click("SkillWindow/Rect/Viewport/Skill/Item[0]/Normal/Add");
			client.Click("SkillWindow/Rect/Viewport/Skill/Item[0]/Normal/Remove");
			client.Click("SkillWindow/Rect/Viewport/Skill/Item[0]/Normal/Remove");
			client.WaitFor("\"2/2\"", "\"2/12\"", "\"0/4\"");
			// Clicking the fourth, locked skill only opens the "coming soon" pop window.
			client.Click("SkillWindow/Rect/Viewport/Skill/Item[3]");
			client.WaitFor("即将推出。");
			client.Click("PopWindow/Button/Item[0]");

			client.Click("SkillWindow/OK");
			var main = Shown.Parse(client.WaitFor("MainWindow"));
			// OK closes the window and clears the badge; reopening shows the counts that were
			// kept.
			Assert.Null(main["SkillWindow"]);
			Assert.Null(main["MainWindow/Mover/SetSkill/NewSkill"]);
			client.Click("MainWindow/Mover/SetSkill");
			client.WaitFor("SkillWindow", "\"2/2\"", "\"2/12\"");
		}
	}

	[Fact]
	public void RankingShowsPagesOfPlayers()
	{
		using (var server = GameServer.Start())
		{
			// Eleven players with levels 12 down to 2 and 0, 1 or 2 stars, plus the signed-in
			// level-1 player, make 12 rows: ten on page 1 and two on page 2.
			for (int i = 0; i < 11; i++)
				server.players["p" + i] = new GameServer.Player { id = "p" + i, name = "甲" + i, level = 12 - i, star = i % 3, order = i };
			using (var client = SignIn())
			{
				client.Click("MainWindow/Mover/SeeRank");
				// The page text is null until the window arrives; Until treats that as not yet.
				var rank = client.Until(_shown => _shown["RankWindow/Page"].text == "1/2")["RankWindow"];
				var rows = rank["Rank"].All("Item").ToList();
				Assert.Equal(10, rows.Count);
				Assert.Equal(new[] { "1.", "甲0", "12级" }, new[] { "Rank", "Name", "Level" }.Select(_part => rows[0][_part].text));
				// Rows show one star per point of star: 0, 1 and 2 for the first three players.
				Assert.Equal(new[] { 0, 1, 2 }, rows.Take(3).Select(_row => _row["Star"].children.Count));
				// The first page has no Prev button, and the last page has no Next button.
				Assert.Null(rank["Prev"]);

				client.Click("RankWindow/Next");
				rows = client.Until(_shown => _shown["RankWindow/Page"].text == "2/2")["RankWindow/Rank"].All("Item").ToList();
				Assert.Equal(new[] { "11.", "12." }, rows.Select(_row => _row["Rank"].text));
				// The new player, at level 1, ranks last, as number 12.
				Assert.Equal(new[] { "甲10", NameOf(client) }, rows.Select(_row => _row["Name"].text));
				Assert.Null(Shown.Parse(client.lastScreen)["RankWindow/Next"]);
				client.Click("RankWindow/Prev");
				client.Until(_shown => _shown["RankWindow/Page"].text == "1/2");
				client.Click("RankWindow/Back");
				// Back must both show the main window and remove the ranking window.
				client.Until(_shown => _shown["MainWindow"] != null && _shown["RankWindow"] == null);
			}
		}
	}

	[Fact]
	public void RankedMatchBringsBothPlayersToTheMatch()
	{
		using (GameServer.Start())
		using (var first = SignIn())
		using (var second = SignIn())
		{
			FindMatch(first, second);
			// Each player sees the other's name as the opponent.
			Assert.Equal(NameOf(second), Shown.Parse(first.Screen())["MatchWindow/EnemyName"].text);
			Assert.Equal(NameOf(first), Shown.Parse(second.Screen())["MatchWindow/EnemyName"].text);
		}
	}

	[Fact]
	public void FriendMatchByRoomCode()
	{
		using (GameServer.Start())
		using (var host = SignIn())
		using (var guest = SignIn())
		{
			host.Click("MainWindow/Mover/FriendMatch");
			host.WaitFor("MatchCodeWindow");
			host.Click("MatchCodeWindow/JoinRoom/Invite");
			string code = Shown.Parse(host.WaitFor("HostRoom"))["MatchCodeWindow/Code"].text;
			// A room code is exactly six digits.
			Assert.Matches("^[0-9]{6}$", code);

			// Types a code into the code field and presses Join, as a guest.
			void Join(string roomCode)
			{
				guest.Send("type MatchCodeWindow/Code " + roomCode);
				guest.Click("MatchCodeWindow/JoinRoom/Join");
			}
			guest.Click("MainWindow/Mover/FriendMatch");
			// "123" is refused for its format before any room is looked up.
			Join("123");
			guest.WaitFor("请输入正确的房间代码");
			// Any six-digit code other than the host's names a room that does not exist.
			Join(code == "000000" ? "000001" : "000000");
			guest.WaitFor("房间不存在");

			Join(code);
			guest.WaitFor($"已进入{NameOf(host)}的房间");
			// The host sees the guest join and gets a kick button.
			host.WaitFor($"{NameOf(guest)}已进入房间", "踢出");
			// Only the host gets a start button.
			Assert.Null(Shown.Parse(guest.Screen())["MatchCodeWindow/Prepare/Start"]);

			// Kicking tells both players the guest left; the guest can then join again with the
			// same code.
			host.Click("MatchCodeWindow/Prepare/NotYou");
			guest.WaitFor("你已离开了房间");
			host.WaitFor("对手已离开房间");
			Join(code);
			host.WaitFor($"{NameOf(guest)}已进入房间");
			host.Click("MatchCodeWindow/Prepare/Start");
			// Starting takes both players to the match, each named as the other's opponent.
			host.WaitFor("MatchWindow", $"EnemyName \"{NameOf(guest)}\"");
			guest.WaitFor("MatchWindow", $"EnemyName \"{NameOf(host)}\"");
		}
	}

	[Fact]
	public void HostCancelsAndGoesHome()
	{
		using (GameServer.Start())
		using (var host = SignIn())
		{
			host.Click("MainWindow/Mover/FriendMatch");
			host.Click("MatchCodeWindow/JoinRoom/Invite");
			host.WaitFor("HostRoom");
			// Cancel closes the room and goes back to the join panel; Home then leaves the code
			// window for the main window.
			host.Click("MatchCodeWindow/HostRoom/Cancel");
			host.WaitFor("JoinRoom");
			host.Click("MatchCodeWindow/Home");
			host.WaitFor("MainWindow");
			Assert.Null(Shown.Parse(host.Screen())["MatchCodeWindow"]);
		}
	}
}

/*
 * Drives a signed-in client through the rename window against a started game server, checking the
 * warnings for blank and flagged names, that an accepted name shows on the main window and
 * survives a new sign-in, and the failure text when the client is given another server address.
 */
using Xunit;

/// <summary>Rename, checked by the name-check replacement before the server renames.</summary>
public class RenameTests
{
	static void Rename(Client client, string name)
	{
		client.Click("MainWindow/Rename");
		client.WaitFor("RenameWindow");
		client.Send("type RenameWindow/NewName " + name);
		client.Click("RenameWindow/OK");
	}

	[Fact]
	public void NamesAreCheckedThenKept()
	{
		using (GameServer.Start())
		{
			// Declared outside the first client's block so a second client can sign in as the same
			// device after the first one is disposed.
			string id, prefs;
			using (var client = GameTests.SignIn())
			{
				(id, prefs) = (client.deviceId, client.prefs);
				Rename(client, " ");
				client.WaitFor("昵称不能为空白");
				client.Click("RenameWindow/Cancel");
				Rename(client, "大笨蛋");
				client.WaitFor("该名称含有敏感内容");
				Rename(client, "新的 名字");
				client.Until(_shown => _shown["MainWindow/Name"].text == "新的 名字" && _shown["RenameWindow"] == null);
			}
			using (var again = new Client(id, prefs))
				again.WaitFor("Name \"新的 名字\"");
			// The third argument gives a different server address; the main window still opens,
			// but the rename must end in the cannot-rename text.
			using (var unreachable = new Client(id, prefs, "127.0.0.1:9"))
			{
				unreachable.WaitFor("MainWindow");
				Rename(unreachable, "别的名字");
				unreachable.WaitFor("暂时无法改名");
			}
		}
	}
}

/*
 * Tests the library code inside the test process, with no game process involved. Data tables are
 * built from tab-separated files written under Resources/Data, and value strings go through
 * ValueParse. Messages are round-tripped through MsgBufferConverter and MsgEncryptor, and unknown
 * input must be refused. A SaveData is written to disk, then read back by Reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

/// <summary>
/// Fields are filled from table columns of the same name; note has its escapes decoded, so a
/// backslash and t become a tab.
/// </summary>
public class Row
{
	public int id;
	public string name;
	public List<int> values;
	[EscapeText] public string note;
	public float weight;
}

public class LibraryTests
{
	[Fact]
	public void DataTablesReadTheirTsvRules()
	{
		string folder = Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "Row");
		Directory.CreateDirectory(folder);
		// The test expects "##" lines and empty lines to be skipped, the "!id" column to be the
		// key, and columns with no Row field to be ignored; the short second row leaves later
		// fields at their defaults.
		File.WriteAllText(Path.Combine(folder, "t1.txt"),
			"## a comment line\r\n" +
			"#memo\tname\t!id\tunknown\tvalues\tnote\tweight\r\n" +
			"\r\n" +
			"x\tone\t7\t?\t1;2;3;\ta\\tb\t1.5\r\n" +
			"## dropped\r\n" +
			"y\ttwo\t9\r\n");
		var table = new TableDataMap<string, int, Row>(new[] { "t1" })["t1"];

		Assert.Equal(new[] { 7, 9 }, table.keys.OrderBy(_k => _k));
		Row one = table[7];
		Assert.Equal("one", one.name);
		// "1;2;3;" gives three items; the trailing separator adds none.
		Assert.Equal(new List<int> { 1, 2, 3 }, one.values);
		Assert.Equal("a\tb", one.note);
		Assert.Equal(1.5f, one.weight);
		Row two = table[9];
		Assert.Equal("two", two.name);
		Assert.Empty(two.values);
		// A missing key gives null from the indexer, while NonemptyGet still gives an object.
		Assert.Null(table[5]);
		Assert.NotNull(table.NonemptyGet(5));

		// Reads the skill table shipped with the game, which must name the "boom" skill.
		Assert.False(string.IsNullOrEmpty(DataMap<string, SkillLang>.data["boom"].showName));
	}

	[Fact]
	public void ValueParseBuildsSubListsAndWeights()
	{
		// A SubList is read as comma-separated, with the trailing comma adding no item.
		Assert.Equal(new[] { 4, 5 }, ValueParse.ParseItem<SubList<int>>("4,5,"));
		var weighted = ValueParse.ParseItem<List<RandomWeight<string>>>("a:0;b:3;c");
		Assert.Equal(new[] { "a", "b", "c" }, weighted.Select(_w => _w.target));
		// "c" has no weight and is read as 0, as is "a:0"; only "b" can be drawn, so all 200 draws
		// give "b".
		Assert.Equal(new[] { 0, 3, 0 }, weighted.Select(_w => _w.weight));
		for (int i = 0; i < 200; i++)
			Assert.Equal("b", weighted.RandomByWeight());
	}

	[Fact]
	public void WireFormatRoundTripsAndRefusesWhatItDoesNotKnow()
	{
		var converter = new MsgBufferConverter();
		var canPlay = new MatchMgr.MyCanPlay
		{
			sessionId = 3,
			remainDrawCount = 2,
			canPlay = new[] { new CardCanPlay { cardId = 1001, validField = new[] { 0, 2 } }, new CardCanPlay { cardId = 1002, validField = new int[0] } },
		};
		// Nested arrays of objects survive a Convert and Parse round trip.
		var back = (MatchMgr.MyCanPlay)converter.Parse(converter.Convert(canPlay));
		Assert.Equal(3, back.sessionId);
		Assert.Equal(new[] { 1001, 1002 }, back.canPlay.Select(_c => _c.cardId));
		Assert.Equal(new[] { 0, 2 }, back.canPlay[0].validField);

		var played = new MatchMgr.PlayCardHappened { card = new CardInfo { id = 2005, color = 1, number = 5, skill = "boom" }, targetField = 1, byMe = true };
		var playedBack = (MatchMgr.PlayCardHappened)converter.Parse(converter.Convert(played));
		Assert.Equal(("boom", 2005, 1, true), (playedBack.card.skill, playedBack.card.id, playedBack.targetField, playedBack.byMe));

		var grid = new int[2, 3] { { 1, 2, 3 }, { 4, 5, 6 } };
		var buffer = new MemoryStream();
		// The converters for one type are private, so they are reached by reflection with int[,]
		// as the type.
		var gridWriter = Converter<Action<object, BinaryWriter>>(converter, "GetWriteConverter");
		using (var writer = new BinaryWriter(buffer, Encoding.UTF8, true))
			gridWriter(grid, writer);
		buffer.Position = 0;
		var gridReader = Converter<Func<BinaryReader, object>>(converter, "GetReaderConverter");
		// A 2 by 3 grid written and read back keeps its shape and values.
		Assert.Equal(grid, (int[,])gridReader(new BinaryReader(buffer)));

		// Each frame begins with a message type name; an unknown name, a type that is not a
		// message, and an unknown field of a known message each throw InvalidDataException.
		Assert.Throws<InvalidDataException>(() => converter.Parse(Frame("NoSuchMessage", "#")));
		Assert.Throws<InvalidDataException>(() => converter.Parse(Frame("SkillLang", "#")));
		Assert.Throws<InvalidDataException>(() => converter.Parse(Frame("SeverError", "nope", "x", "#")));

		var encryptor = new MsgEncryptor();
		byte[] plain = converter.Convert(new SeverError { error = "错误" });
		byte[] secret = encryptor.Encrypt(plain);
		Assert.NotEqual(plain, secret);
		// Encryption changes the bytes, and decryption restores them exactly.
		Assert.Equal(plain, encryptor.Decrypt(secret));
	}

	static T Converter<T>(MsgBufferConverter converter, string method) where T : Delegate
	{
		var find = typeof(MsgBufferConverter).GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		return (T)find.Invoke(converter, new object[] { typeof(int[,]) });
	}

	/// <summary>
	/// Writes each word as a BinaryWriter string, a length prefix and then UTF-8 bytes.
	/// </summary>
	static byte[] Frame(params string[] words)
	{
		var buffer = new MemoryStream();
		using (var writer = new BinaryWriter(buffer))
			foreach (string word in words)
				writer.Write(word);
		return buffer.ToArray();
	}

	[Fact]
	public void SaveDataKeepsValuesEncrypted()
	{
		// A new file per run, so runs never share saved data.
		string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".save");
		var save = new SaveData(file);
		save.Set("coins", 12);
		save.Set("name", "甲");
		save.GetMap<string, int>("scores")["a"] = 3;
		save.SaveToFile();
		// The key name must not appear in the file's bytes.
		Assert.DoesNotContain("coins", Encoding.UTF8.GetString(File.ReadAllBytes(file)));

		var loaded = save.Reload();
		Assert.Equal(12, loaded.Get<int>("coins"));
		Assert.Equal("甲", loaded.Get<string>("name"));
		Assert.Equal(3, loaded.GetMap<string, int>("scores")["a"]);
		// A missing key gives the type's default, and so does a value of another type: the int
		// "coins" reads as a null string, and the string "name" reads as the int 0.
		Assert.Equal(0, loaded.Get<int>("missing"));
		Assert.Null(loaded.Get<string>("coins"));
		Assert.Equal(0, loaded.Get<int>("name"));

		// A file naming a type that no save holds is refused, not built.
		save.Set("version", new Version(1, 2));
		save.SaveToFile();
		Assert.Throws<System.Runtime.Serialization.SerializationException>(() => save.Reload());
		// The file is removed only when every assert before this line has passed.
		File.Delete(file);
	}
}

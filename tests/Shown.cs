using System.Collections.Generic;
using System.Linq;

/// <summary>One object of a client's screen: its line (name, text, sprite, button) and the objects under it.</summary>
sealed class Shown
{
	public string line = "";
	public readonly List<Shown> children = new List<Shown>();

	public string name => line.Split(' ')[0];
	public string text => line.Contains('"') ? line.Substring(line.IndexOf('"') + 1).TrimEnd('"') : null;

	public static Shown Parse(string screen)
	{
		var path = new List<Shown> { new Shown() };
		foreach (string row in screen.Split('\n').Select(_row => _row.TrimEnd('\r')).Where(_row => _row.Length > 0))
		{
			int depth = (row.Length - row.TrimStart(' ').Length) / 2;
			var node = new Shown { line = row.Trim() };
			path.RemoveRange(depth + 1, path.Count - depth - 1);
			path[depth].children.Add(node);
			path.Add(node);
		}
		return path[0];
	}

	/// <summary>The object at a path of names; null when it is not shown.</summary>
	public Shown this[string path] => path.Split('/').Aggregate(this, (_node, _name) => _node?.children.FirstOrDefault(_child => _child.name == _name));

	public IEnumerable<Shown> All(string name) => children.Where(_child => _child.name == name);

	/// <summary>The index among the shown objects of that name of the first one holding a child with that text.</summary>
	public int IndexOf(string name, string child, string text) => All(name).ToList().FindIndex(_node => _node[child]?.text == text);
}

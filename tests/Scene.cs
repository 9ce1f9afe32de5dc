using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The host's part for in-process tests: one canvas for the windows, frames run on the test's thread.</summary>
static class Scene
{
	static Transform canvas;

	public static void Start()
	{
		PlayerLoop.Install();
		if (canvas != null) return;
		var canvasObject = new GameObject("Canvas");
		canvasObject.AddComponent<RectTransform>();
		canvas = canvasObject.transform;
		BaseWindow.InitRoot(canvas);
	}

	/// <summary>Runs frames for that long in real time, as Task.Delay and the hourglass count it.</summary>
	public static void Frames(float seconds)
	{
		var clock = Stopwatch.StartNew();
		for (double last = 0, now; (now = clock.Elapsed.TotalSeconds) < seconds; last = now)
		{
			PlayerLoop.RunFrame((float)(now - last));
			Thread.Sleep(5);
		}
	}

	/// <summary>A path from the canvas; NAME[N] is the N-th shown child of that name.</summary>
	public static Transform Find(string path)
	{
		Transform node = canvas;
		foreach (string part in path.Split('/'))
		{
			int open = part.IndexOf('[');
			string name = open < 0 ? part : part.Substring(0, open);
			var named = node.Cast<Transform>().Where(_child => _child.name == name);
			node = open < 0 ? named.First() : named.Where(_child => _child.gameObject.activeSelf).ElementAt(int.Parse(part.Substring(open + 1).TrimEnd(']')));
		}
		return node;
	}

	public static void Click(string path)
	{
		var button = Find(path).GetComponent<Button>();
		if (button.interactable) button.onClick.Invoke();
		Frames(0.1f);
	}

	public static string Text(string path) => Find(path).GetComponent<Text>().text;

	public static bool Shown(string path) => Find(path).gameObject.activeInHierarchy;
}

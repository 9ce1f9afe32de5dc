// The host's part, standing in for the engine's player: builds the scene that Launch lives in, runs
// the frame loop, and stands in for the screen and the mouse on the console (commands in README.md).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

static class Program
{
	/// <summary>
	/// Root that every command path is resolved from, and the top of the tree that the screen
	/// command prints.
	/// </summary>
	static Transform canvas;

	static void Main()
	{
		Console.OutputEncoding = Encoding.UTF8;
		// Installed before the scene is built, so work that Awake or later code posts to the
		// synchronization context is queued and runs inside RunFrame on this thread.
		PlayerLoop.Install();
		var canvasObject = new GameObject("Canvas");
		canvasObject.AddComponent<RectTransform>();
		var mainCanvas = canvasObject.AddComponent<Canvas>();
		canvas = canvasObject.transform;
		new GameObject("BGM").AddComponent<AudioSource>();
		var launch = new GameObject("Launch");
		// Launch is added while its object is inactive, so its Awake waits until mainCanvas is
		// set; SetActive(true) then runs it.
		launch.SetActive(false);
		launch.AddComponent<Launch>().mainCanvas = mainCanvas;
		launch.SetActive(true);

		var commands = new BlockingCollection<string>();
		// Console.ReadLine blocks, so input is read on a background thread; when input ends, a
		// final quit stops the frame loop.
		new Thread(() => {
			string line;
			while((line = Console.ReadLine()) != null) commands.Add(line);
			commands.Add("quit");
		}){ IsBackground = true }.Start();

		var clock = Stopwatch.StartNew();
		double last = 0, readAt = 0;
		while(!PlayerLoop.quitRequested)
		{
			double now = clock.Elapsed.TotalSeconds;
			// At most one command runs per frame, and none before readAt; "wait 2" moves readAt
			// two seconds ahead while later commands stay queued in order.
			if(now >= readAt && commands.TryTake(out string command))
				readAt = now + Run(command);
			// Each frame gets the real time since the previous one: about 0.016 s, plus whatever
			// the frame and any command took.
			PlayerLoop.RunFrame((float)(now - last));
			last = now;
			Thread.Sleep(16);
		}
	}

	/// <summary>Runs one command; returns how long to read no command.</summary>
	static double Run(string command)
	{
		// At most three parts: verb, path and rest, so "type Form/Name hello world" keeps "hello
		// world" as one text.
		string[] words = command.Split(' ', 3);
		Transform target = words.Length > 1 ? Find(words[1]) : null;
		switch(words[0])
		{
			case "click":
				var button = Reach<Button>(target, command);
				if(button != null && button.interactable) button.onClick.Invoke();
				break;
			case "type":
				var input = Reach<InputField>(target, command);
				if(input != null && !input.readOnly) input.text = words.Length > 2 ? words[2] : "";
				break;
			case "slide":
				var slider = Reach<Slider>(target, command);
				if(slider != null) slider.value = float.Parse(words[2], CultureInfo.InvariantCulture);
				break;
			case "drag":
				var trigger = Reach<EventTrigger>(target, command);
				if(trigger == null) break;
				// One PointerEventData with only a horizontal delta goes through begin, drag and
				// end; "drag NAME -120" gives delta (-120, 0).
				var drag = new PointerEventData{ delta = new Vector2(float.Parse(words[2], CultureInfo.InvariantCulture), 0) };
				trigger.OnBeginDrag(drag);
				trigger.OnDrag(drag);
				trigger.OnEndDrag(drag);
				break;
			case "esc":
				Input.QueueKeyUp(KeyCode.Escape);
				break;
			case "wait":
				return double.Parse(words[1], CultureInfo.InvariantCulture);
			case "screen":
				var screen = new StringBuilder();
				foreach(Transform child in canvas) Print(child, 0, screen);
				Console.WriteLine(screen.ToString());
				break;
			case "quit":
				Application.Quit();
				break;
			case "":
				break;
			default:
				Debug.LogWarning($"unknown command: {command}");
				break;
		}
		// Zero lets the next queued command run on the next frame.
		return 0;
	}

	static T Reach<T>(Transform target, string command) where T : Component
	{
		T component = target == null ? null : target.GetComponent<T>();
		// A component on an object that is hidden itself or through a parent takes no command, as
		// it is not on screen.
		if(component == null || !target.gameObject.activeInHierarchy)
		{
			Debug.LogWarning($"nothing shown to take \"{command}\"");
			return null;
		}
		return component;
	}

	/// <summary>NAME is the first active child of that name (else the first), NAME[N] the N-th active one.</summary>
	static Transform Find(string path)
	{
		Transform node = canvas;
		// Each slash step searches the children of the node found so far. In Panel/Item[1], Panel
		// picks the first active Panel, or an inactive one if none is active. Item[1] then picks
		// the second active Item under it. A step that finds nothing ends the search with null.
		foreach(string part in path.Split('/'))
		{
			// For "Item[1]", name becomes "Item" and the index text "1]" is trimmed to "1"; the
			// index counts active children only.
			int open = part.IndexOf('[');
			string name = open < 0 ? part : part.Substring(0, open);
			var named = node.Cast<Transform>().Where(_child => _child.name == name).ToList();
			var shown = named.Where(_child => _child.gameObject.activeSelf);
			node = open < 0
				? shown.FirstOrDefault() ?? named.FirstOrDefault()
				: shown.ElementAtOrDefault(int.Parse(part.Substring(open + 1).TrimEnd(']')));
			if(node == null) return null;
		}
		return node;
	}

	static void Print(Transform node, int depth, StringBuilder screen)
	{
		// An inactive node is left out together with its whole subtree, so the listing shows only
		// what is shown.
		if(!node.gameObject.activeSelf) return;
		screen.Append(' ', depth * 2).Append(node.name);
		var text = node.GetComponent<Text>();
		// Newlines are escaped so each node stays on one output line.
		if(text != null) screen.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
		var input = node.GetComponent<InputField>();
		if(input != null) screen.Append(" \"").Append(input.text).Append('"');
		var slider = node.GetComponent<Slider>();
		// Invariant culture keeps a decimal point in the value, whatever the machine's locale.
		if(slider != null) screen.Append(" =").Append(slider.value.ToString(CultureInfo.InvariantCulture));
		var image = node.GetComponent<Image>();
		if(image != null && image.sprite != null) screen.Append(" <").Append(image.sprite.name).Append('>');
		var button = node.GetComponent<Button>();
		if(button != null) screen.Append(button.interactable ? " [button]" : " [button] [off]");
		screen.AppendLine();
		foreach(Transform child in node) Print(child, depth + 1, screen);
	}
}

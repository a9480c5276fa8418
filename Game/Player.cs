// The start program: it does the Unity player's part and no more. It creates what the scene holds (the
// GameObject with Root), then runs the engine stand-in's frames, reading one typed command a line from
// standard input until its end:
//   KEY... [xN]      hold these keys (Unity KeyCode names, e.g. RightArrow, Z, LeftControl M, Mouse0) for N frames
//   down KEY...      press keys that stay held across the commands that follow; up KEY... lets them go
//   wait N           run N frames
//   mouse X Y        move the mouse to screen point X,Y (GUI coordinates, from the top left)
//   click [X Y]      press and release the left button, there
//   scroll N         turn the mouse wheel N notches down (negative: up); a scroll view under the mouse follows
//   type TEXT        type TEXT into the field last clicked
//   screen           print what the last frame's OnGUI drew
//   scene            print each live GameObject with its world position, indented under its parent
//   quit             stop
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static class Player
{
	static void Main()
	{
		new GameObject("Root").AddComponent<Root>();
		StandIn.Step();

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#"))
			{
				continue;
			}
			if (words[0] == "quit")
			{
				break;
			}
			try
			{
				Run(words, line);
			}
			catch (FormatException e)
			{
				Console.WriteLine("? " + line + ": " + e.Message);
			}
		}
	}

	static void Run(string[] words, string line)
	{
		switch (words[0])
		{
		case "wait":
			StandIn.Step(int.Parse(words[1]));
			break;
		case "down":
		case "up":
			foreach (var key in Keys(words.Skip(1)))
			{
				StandIn.SetKey(key, words[0] == "down");
			}
			break;
		case "mouse":
			StandIn.SetMouse(float.Parse(words[1]), float.Parse(words[2]));
			break;
		case "click":
			if (words.Length == 3)
			{
				StandIn.SetMouse(float.Parse(words[1]), float.Parse(words[2]));
			}
			StandIn.SetMouseButton(0, true);
			StandIn.Step();
			StandIn.SetMouseButton(0, false);
			StandIn.Step();
			break;
		case "scroll":
			StandIn.Scroll(-float.Parse(words[1]));
			StandIn.Step();
			break;
		case "type":
			StandIn.Type(line.Substring(line.IndexOf("type") + 5));
			StandIn.Step();
			break;
		case "screen":
			foreach (var gui in StandIn.GuiLines)
			{
				Console.WriteLine(gui);
			}
			break;
		case "scene":
			var objects = StandIn.Objects.Where(o => (o.hideFlags & HideFlags.HideInHierarchy) == 0).ToList();
			foreach (var root in objects.Where(o => o.transform.parent == null))
			{
				PrintTree(root, objects, 0);
			}
			break;
		default:
			int frames = 1;
			var names = words.ToList();
			if (names.Count > 1 && names[names.Count - 1].StartsWith("x"))
			{
				frames = int.Parse(names[names.Count - 1].Substring(1));
				names.RemoveAt(names.Count - 1);
			}
			var keys = Keys(names);
			foreach (var key in keys)
			{
				StandIn.SetKey(key, true);
			}
			StandIn.Step(frames);
			foreach (var key in keys)
			{
				StandIn.SetKey(key, false);
			}
			break;
		}
	}

	static List<KeyCode> Keys(IEnumerable<string> names)
	{
		return names.Select(name =>
		{
			KeyCode key;
			if (!Enum.TryParse(name, out key))
			{
				throw new FormatException("no key " + name);
			}
			return key;
		}).ToList();
	}

	static void PrintTree(GameObject go, List<GameObject> objects, int depth)
	{
		var pos = go.transform.position;
		Console.WriteLine(new string(' ', depth * 2) + go.name + " (" + pos.x.ToString("0.##") + ", " + pos.y.ToString("0.##") + ")"
			+ (go.activeSelf ? "" : " [inactive]"));
		foreach (var child in objects.Where(o => o.transform.parent == go.transform))
		{
			PrintTree(child, objects, depth + 1);
		}
	}
}

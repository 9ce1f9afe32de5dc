/*
 * Maps card colors to display colors through the single shared instance ViewColor.of. The indexer
 * throws KeyNotFoundException for a color outside the map, and gray stands apart from it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ViewColor
{
	public static readonly ViewColor of = new ViewColor();

	Dictionary<CardColor, Color> map = new Dictionary<CardColor, Color>
	{
		{ CardColor.Red, new Color32 (0xde,0x5e,0x58,0xff) },
		{ CardColor.Green, new Color32 (0x33,0xbd,0x3d,0xff) },
		{ CardColor.Blue, new Color32 (0x58,0x9e,0xd5,0xff) },
	};
	public readonly Color gray = new Color32 (0xc0, 0xc0, 0xc0, 0xff);

	ViewColor() { }

	public Color this[CardColor _color]
	{
		get { return map[_color]; }
	}
}

/*
 * Exposes one shared BlockScreen window instance through the generic singleton holder.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlockScreen:BaseWindow
{
	public BlockScreen(){}
	
	public static BlockScreen sington{ get{ return Sington<BlockScreen>.instance; } }
}

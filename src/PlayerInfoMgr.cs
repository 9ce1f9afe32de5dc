/*
 * Holds the signed-in player's data and keeps it current from server messages. The constructor
 * registers the handlers. A Data message replaces playerData, UpdateLevel changes its level fields
 * in place, and Renamed sets the name and raises onRenamed. SignIn and Rename send the matching
 * requests.
 */
using System;
using UnityEngine;

public class PlayerInfoMgr
{
	public static PlayerInfoMgr sington { get { return Sington<PlayerInfoMgr>.instance; } }

	/// <summary>
	/// Starts as an empty Data, so level is 0 and name and bought are null until the server's Data
	/// message arrives.
	/// </summary>
	public Data playerData { get; private set; } = new Data();
	public ValEvent<string> onRenamed = new ValEvent<string>();

	bool _levelUp;
	/// <summary>
	/// Reading returns the flag and clears it, so only the first read after a level rise sees true.
	/// </summary>
	public bool levelUp { get { var res = _levelUp; _levelUp = false; return res; } }

	public PlayerInfoMgr()
	{
		Network.sington.OnGetMsg<Data>().Add(_data =>
		{
			playerData = _data;
		});
		Network.sington.OnGetMsg<UpdateLevel>().Add(_data =>
		{
			// A rise from level 4 to 5 sets the flag, and a later update that keeps the level sets
			// it false again, even if nobody read it.
			_levelUp = _data.level > playerData.level;
			playerData.level = _data.level;
			playerData.star = _data.star;
			playerData.maxStar = _data.maxStar;
			if (_data.newSkill)
				PlayerPrefs.SetInt("hasNewSkill", 1);
		});
		Network.sington.OnGetMsg<Renamed>().Add(_data =>
		{
			playerData.name = _data.name;
			onRenamed.Invoke(_data.name);
		});
	}

	#region ToServer Message

	[C2SMessage]
	class RequirePlayerInfo
	{
		public string id;
	}
	[C2SMessage]
	class RequireRename
	{
		public string name;
	}

	#endregion

	#region ToClient Message

	[S2CMessage]
	public class Data
	{
		public string id;
		public string name;
		public int level;
		public int star;
		public int maxStar;
		public string[] bought;
	}

	[S2CMessage]
	public class UpdateLevel
	{
		public int level;
		public int star;
		public int maxStar;
		public bool newSkill;
	}

	[S2CMessage]
	public class Renamed
	{
		public string name;
	}

	#endregion

	public void SignIn(string _id)
	{
		Network.sington.SendMsg(new RequirePlayerInfo{ id = _id });
	}

	public void Rename(string _name, Action _done)
	{
		Network.sington.SendMsg(new RequireRename{ name = _name }, _done);
	}
}

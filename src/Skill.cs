/*
 * Loads the player's skill setup from the server and reshapes it for display. Require asks for the
 * settings. The reply is filtered against the current player data and raised through openSetSkill,
 * and Save sends edited settings back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class SkillMgr
{
	#region ToServer Message

	[C2SMessage]
	class RequireSkillSetting { }

	[C2SMessage]
	class SaveSkillSetting
	{
		public SkillSetting[] settings;
	}

	#endregion

	#region ToClient Message

	[S2CMessage]
	class SkillSettingInfo
	{
		public SkillSetting[] settings;
		public SkillLimit[] limits;
	}

	#endregion

	public static SkillMgr sington { get { return Sington<SkillMgr>.instance; } }

	public const int maxSkillCount = 12;

	public class SkillInfo
	{
		public string name;
		public int count;
		public int maxCount;
		public int lockLevel;
	}

	public readonly ValEvent<IEnumerable<SkillInfo>> openSetSkill = new ValEvent<IEnumerable<SkillInfo>>();

	public SkillMgr()
	{
		Network.sington.OnGetMsg<SkillSettingInfo>().Add(_msg =>
		{
			openSetSkill.Invoke(SkillFilter(_msg));
		});
	}

	public void Require()
	{
		Network.sington.SendMsg<RequireSkillSetting>();
	}
	
	/// <summary>
	/// The iterator runs lazily, so playerData is read only when the result is enumerated, and each
	/// enumeration repeats the filter.
	/// </summary>
	IEnumerable<SkillInfo> SkillFilter(SkillSettingInfo info)
	{
		var player = PlayerInfoMgr.sington.playerData;
		// ToDictionary throws if two settings share a name; a skill with no setting gets a count
		// of 0 below.
		var setCount = info.settings.ToDictionary(_st => _st.name, _st => _st.count);
		var nextUnlockLevel = int.MaxValue;
		// nextUnlockLevel is the lowest lock level above the player's, or int.MaxValue, so the
		// list holds every reached skill and just the next tier. At level 3 with lock levels 0, 2,
		// 5 and 7, the skills at 0, 2 and 5 are listed.
		var moreSkill = info.limits.Where(_sl => _sl.lockLevel > player.level);
		if (moreSkill.Any())
			nextUnlockLevel = moreSkill.Min(_sl => _sl.lockLevel);
		foreach (var _skill in info.limits)
			if (_skill.lockLevel <= nextUnlockLevel)
			{
				var _count = 0;
				setCount.TryGetValue(_skill.name, out _count);
				var _level = _skill.lockLevel;
				// A lockLevel of -1 marks a usable skill: level-0 skills need their name in
				// bought, and others need the player's level. In the example, 2 becomes -1 and 5
				// stays 5.
				switch (_level)
				{
				case 0:
					if (player.bought.Contains(_skill.name))
						_level = -1;
					break;
				default:
					if (_level <= player.level)
						_level = -1;
					break;
				}
				yield return new SkillInfo
				{
					name = _skill.name,
					count = _count,
					maxCount = _skill.maxCount,
					lockLevel = _level,
				};
			}
	}

	public void Save(IEnumerable<SkillSetting> _settings, Action callback)
	{
		Network.sington.SendMsg(new SaveSkillSetting
		{
			settings = _settings.ToArray()
		}, callback);
	}
}

#region Struct

[C2SMessage]
public class SkillLimit
{
	public string name;
	public int maxCount;
	public int lockLevel;
}

public class SkillLang
{
	public string nameId;
	public string showName;
	public string desc;
}

#endregion

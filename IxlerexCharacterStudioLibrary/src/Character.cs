using System.Collections.Generic;

namespace IxlerexCharacterStudioLibrary
{
	/// <summary>
	/// A character face as a face file holds it: its viseme groups, animations and idle levels.
	/// A list that the file leaves out stays empty.
	/// </summary>
	public class Character
	{
		public VisemeGroupList VisemeGroups = new VisemeGroupList();
		public AnimationList Animations = new AnimationList();
		public List<IdleLevel> IdleLevels = new List<IdleLevel>();
	}

	/// <summary>
	/// While the character idles at this level, one of its animations plays now and then. All
	/// times are in seconds, each drawn between its Min and Max.
	/// </summary>
	public class IdleLevel
	{
		public List<string> AnimationNames = new List<string>();
		public int MinStartDelay;
		public int MaxStartDelay;
		public int MinDuration;
		public int MaxDuration;
		public int MinInterval;
		public int MaxInterval;
	}
}

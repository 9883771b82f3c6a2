using System.Collections.Generic;

namespace IxlerexCharacterStudioLibrary
{
	/// <summary>
	/// The mouth images of one look of the face, by viseme; "Default" is the one at rest.
	/// </summary>
	public class VisemeGroup
	{
		public string Name;
		public VisemeImageList VisemeImages = new VisemeImageList();
	}

	public class VisemeGroupList : List<VisemeGroup>
	{
	}

	/// <summary>
	/// The image file, relative to the face file, shown for one viseme.
	/// </summary>
	public class VisemeImage
	{
		public string ImageResource;
		public int VisemeIndex;
	}

	public class VisemeImageList : List<VisemeImage>
	{
	}
}

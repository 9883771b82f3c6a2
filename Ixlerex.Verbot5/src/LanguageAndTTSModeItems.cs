namespace Ixlerex.Verbot5
{
	public class LanguageItem
	{
		public string Name;
		public int Id;

		public LanguageItem( string name, int id )
		{
			Name = name;
			Id = id;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	public class TTSModeItem
	{
		public string Name;
		public string Id;

		public TTSModeItem( string name, string id )
		{
			Name = name;
			Id = id;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}

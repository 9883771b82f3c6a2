/*
 * Pairs a text with an id; items print and sort by their text alone, culture-sensitively.
 */
using System;

namespace Ixlerex.Verbot5
{
	internal class PhraseItem : IComparable
	{
		public string text;
		public string id;
		public override string ToString() 
		{
			return this.text;
		}
		public int CompareTo(object other) 
		{
			PhraseItem o = (PhraseItem)other;
			return this.text.CompareTo(o.text);
		}
	}
}

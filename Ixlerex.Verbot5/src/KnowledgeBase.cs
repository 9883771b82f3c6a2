using System;
using System.Collections.Generic;

namespace Ixlerex.Verbot5
{
	/// <summary>
	/// A chatbot's knowledge: its rules, kept in a .vkb XML file.
	/// </summary>
	public class KnowledgeBase
	{
		public List<Rule> Rules = new List<Rule>();

		/// <summary>
		/// Finds the rule with the given id among the rules and all their children, or null.
		/// </summary>
		public Rule GetRule(string id)
		{
			return Rule.Find(Rules, id);
		}

		/// <summary>
		/// A new id on every call.
		/// </summary>
		public string GetNewRuleId()
		{
			return Guid.NewGuid().ToString();
		}
	}
}

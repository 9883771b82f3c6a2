using System;
using System.Collections.Generic;
using System.Text;

namespace Ixlerex.Verbot5
{
	/// <summary>
	/// What the bot answers (the outputs) when it hears one of the inputs; the children are
	/// rules that follow on from this one.
	/// </summary>
	public class Rule
	{
		public string Id;
		public string Name;
		public List<Input> Inputs = new List<Input>();
		public List<Output> Outputs = new List<Output>();
		public List<Rule> Children = new List<Rule>();

		internal static Rule Find(List<Rule> rules, string id)
		{
			foreach (Rule r in rules)
			{
				Rule found = r.Id == id ? r : Find(r.Children, id);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// An id that none of the rule's inputs has.
		/// </summary>
		public string GetNewInputId()
		{
			return Guid.NewGuid().ToString();
		}

		/// <summary>
		/// An id that none of the rule's outputs has.
		/// </summary>
		public string GetNewOutputId()
		{
			return Guid.NewGuid().ToString();
		}

		/// <summary>
		/// The name, inputs and outputs as RTF, for a box whose colour table starts black,
		/// dark slate gray, red, blue: the name in dark slate gray, inputs in red, outputs in blue.
		/// </summary>
		public string ToRTF()
		{
			StringBuilder rtf = new StringBuilder();
			rtf.Append(@"\cf2 " + escape(Name) + @"\par\cf1 Inputs:\par");
			foreach (Input input in Inputs)
			{
				rtf.Append(@"\cf3 " + escape(input.Text) + @"\par");
			}
			rtf.Append(@"\cf1 Outputs:\par");
			foreach (Output output in Outputs)
			{
				rtf.Append(@"\cf4 " + escape(output.Text) + @"\par");
			}
			return rtf.Append(@"\cf1 ").ToString();
		}

		private static string escape(string text)
		{
			StringBuilder escaped = new StringBuilder();
			foreach (char c in text ?? "")
			{
				if (c == '\\' || c == '{' || c == '}')
					escaped.Append('\\').Append(c);
				else if (c == '\n')
					escaped.Append(@"\line ");
				else if (c > 127)
					escaped.Append(@"\u" + (short)c + "?");
				else if (c != '\r')
					escaped.Append(c);
			}
			return escaped.ToString();
		}
	}

	public class Input
	{
		public string Id;
		public string Text;
	}

	public class Output
	{
		public string Id;
		public string Text;
	}
}

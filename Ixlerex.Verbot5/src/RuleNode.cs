using System;
using System.Windows.Forms;

namespace Ixlerex.Verbot5 {
	/// <summary>
	/// Summary description for RuleNode.
	/// </summary>
	internal class RuleNode : TreeNode
	{
		public String id;
	
		/// <summary>
		/// Name maps to the node's Text, so the tree shows the rule name.
		/// </summary>
		public String Name
		{
			get {return this.Text;}
			set{this.Text = value;}
		}
	}

	/// <summary>
	/// an inputItem (for bindingsources)
	/// </summary>
	internal class InputItem
	{
		public String text;
		public String cond;
		public String id;

		/// <summary>
		/// ToString returns text, so list controls show it.
		/// </summary>
		override public String ToString() 
		{
			return this.text; 
		}
	}

	/// <summary>
	/// an Output Item for Binding
	/// </summary>
	internal class OutputItem
	{
		public String text;
		public String cmd;
		public String cond;
		public String id;
		override public String ToString() 
		{
			return this.text; 
		}
	}
}

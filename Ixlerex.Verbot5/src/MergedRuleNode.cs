using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Resources;



namespace Ixlerex.Verbot5
{
	/// <summary>
	/// This node is used to build the rule tree in the GUI.
	/// </summary>
	internal class MergedRuleNode : TreeNode
	{
		/// <summary>
		/// This is the rule id used to look the rule up in kbDest.
		/// </summary>
		public String id;
	
		public String Name
		{
			get {return this.Text;}
			set{this.Text = value;}
		}
	}
}

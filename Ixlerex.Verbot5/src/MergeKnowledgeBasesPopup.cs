/*
 * Loads a second knowledge base from a .vkb file and merges its rules into the destination
 * knowledge base given to the constructor, showing the combined rule tree and a colored log of
 * what happened. On load and before every merge, doInit clears the form and rebuilds mergedRules
 * as tree nodes mirroring kbDest in black. performKnowledgeBaseMerge pairs each source root rule
 * with each destination root rule through mergeRules, which merges rules sharing an input text
 * (ignoring case), removes duplicates and recurses into children. Merged rules turn green, and
 * unmatched source rules get unique ids and are appended in blue. All changes are written into the
 * kbDest object itself as the merge runs, before OK or Cancel is chosen.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Threading;
using System.Security.Cryptography;
using System.Resources;
using IxlerexCharacterStudioLibrary;

namespace Ixlerex.Verbot5
{
	/// <summary>
	/// Summary description for MergeKnowledgeBaseForm.
	/// </summary>
	public class MergeKnowledgeBasesPopup : System.Windows.Forms.Form
	{
        private RichTextBox infoRichTextBox;
        private GroupBox infoGroupBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.GroupBox rulesGroupBox;
        private TreeView rulesTreeView;
		private System.Windows.Forms.Button mergeButton;
		private System.Windows.Forms.OpenFileDialog mergeKBOpenFileDialog;
		private System.Windows.Forms.GroupBox ruleDetailsGroupBox;
		private System.Windows.Forms.RichTextBox ruleDetailsRichTextBox;

        /// <summary>
        /// Destination of every merge; its rules, inputs, outputs and children are changed in
        /// place, so a second merge starts from the already merged state.
        /// </summary>
        public KnowledgeBase kbDest;
        /// <summary>
        /// Set by mergeButton_Click from the chosen file; its Rule objects are added to kbDest or
        /// merged into matching kbDest rules.
        /// </summary>
        public KnowledgeBase kbSource;
        /// <summary>
        /// Ids recorded during the current merge; ensureUniqueRuleId regenerates any new rule id
        /// found here. doInit empties it before each merge.
        /// </summary>
        public List<String> usedRuleIdList;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        private String xmlFileFilter = "Verbot KnowledgeBase files (*.VKB)|*.vkb";
        /// <summary>
        /// Deserializes KnowledgeBase files; load and save failures are reported through its events
        /// rather than by this form's code.
        /// </summary>
        private XMLToolbox xmlToolbox;
        /// <summary>
        /// Root nodes of the merged tree; each root already holds its child nodes, and refreshRules
        /// copies only these roots into the TreeView.
        /// </summary>
        private List<MergedRuleNode> mergedRules;
        /// <summary>
        /// Lets performKnowledgeBaseMerge run refreshRules through Control.Invoke.
        /// </summary>
        private delegate void refreshRulesTree();

        /// <summary>
        /// The MergeKnowledgeBaseForm allows the inheriting class to choose and merge KnowledgeBases 
        /// and apply them to the kbDest KnowledgeBase object.
        /// </summary>
        /// <param name="kbDest"></param>
        public MergeKnowledgeBasesPopup(KnowledgeBase kbDest)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            //Set the Filter of the OpenFileDialog
            this.mergeKBOpenFileDialog.Filter = this.xmlFileFilter;

            //Setup the KnowledgeBase to Merge To:
            this.kbDest = kbDest;
            this.Text = "Merge KnowledgeBases";

            //set up the XML Toolbox
            this.xmlToolbox = new XMLToolbox(typeof(KnowledgeBase));
            this.xmlToolbox.OnXmlLoadError += new XMLToolbox.XmlLoadError(xmlToolbox_OnXmlLoadError);
            this.xmlToolbox.OnXmlSaveError += new XMLToolbox.XmlSaveError(xmlToolbox_OnXmlSaveError);

            mergedRules = new List<MergedRuleNode>();

            // The count is only an initial capacity; the list grows past it during a merge.
            usedRuleIdList = new List<String>(this.kbDest.Rules.Count);

		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components!=null)
				{
					components.Dispose();
				}
			}
			base.Dispose (disposing);
		}

        

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MergeKnowledgeBasesPopup));
            this.infoRichTextBox = new System.Windows.Forms.RichTextBox();
            this.infoGroupBox = new System.Windows.Forms.GroupBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.rulesGroupBox = new System.Windows.Forms.GroupBox();
            this.rulesTreeView = new System.Windows.Forms.TreeView();
            this.mergeButton = new System.Windows.Forms.Button();
            this.mergeKBOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.ruleDetailsGroupBox = new System.Windows.Forms.GroupBox();
            this.ruleDetailsRichTextBox = new System.Windows.Forms.RichTextBox();
            this.infoGroupBox.SuspendLayout();
            this.rulesGroupBox.SuspendLayout();
            this.ruleDetailsGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // infoRichTextBox
            // 
            this.infoRichTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top 
                        | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.infoRichTextBox.Location = new System.Drawing.Point(8, 16);
            this.infoRichTextBox.Name = "infoRichTextBox";
            this.infoRichTextBox.Size = new System.Drawing.Size(432, 144);
            this.infoRichTextBox.TabIndex = 0;
            this.infoRichTextBox.Text = "";
            // 
            // infoGroupBox
            // 
            this.infoGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.infoGroupBox.Controls.Add(this.infoRichTextBox);
            this.infoGroupBox.Location = new System.Drawing.Point(8, 8);
            this.infoGroupBox.Name = "infoGroupBox";
            this.infoGroupBox.Size = new System.Drawing.Size(448, 168);
            this.infoGroupBox.TabIndex = 1;
            this.infoGroupBox.TabStop = false;
            this.infoGroupBox.Text = "Information:";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.okButton.Location = new System.Drawing.Point(112, 472);
            this.okButton.Name = "okButton";
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.Location = new System.Drawing.Point(272, 472);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // rulesGroupBox
            // 
            this.rulesGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.rulesGroupBox.Controls.Add(this.rulesTreeView);
            this.rulesGroupBox.Location = new System.Drawing.Point(8, 184);
            this.rulesGroupBox.Name = "rulesGroupBox";
            this.rulesGroupBox.Size = new System.Drawing.Size(224, 280);
            this.rulesGroupBox.TabIndex = 4;
            this.rulesGroupBox.TabStop = false;
            this.rulesGroupBox.Text = "KnowledgeBase Rules";
            // 
            // rulesTreeView
            // 
            this.rulesTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.rulesTreeView.ImageIndex = -1;
            this.rulesTreeView.Location = new System.Drawing.Point(8, 16);
            this.rulesTreeView.Name = "rulesTreeView";
            this.rulesTreeView.SelectedImageIndex = -1;
            this.rulesTreeView.Size = new System.Drawing.Size(208, 256);
            this.rulesTreeView.TabIndex = 0;
            this.rulesTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.rulesTreeView_AfterSelect);
            // 
            // mergeButton
            // 
            this.mergeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mergeButton.Location = new System.Drawing.Point(240, 440);
            this.mergeButton.Name = "mergeButton";
            this.mergeButton.Size = new System.Drawing.Size(216, 23);
            this.mergeButton.TabIndex = 0;
            this.mergeButton.Text = "Merge with another KnowledgeBase";
            this.mergeButton.Click += new System.EventHandler(this.mergeButton_Click);
            // 
            // ruleDetailsGroupBox
            // 
            this.ruleDetailsGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ruleDetailsGroupBox.Controls.Add(this.ruleDetailsRichTextBox);
            this.ruleDetailsGroupBox.Location = new System.Drawing.Point(240, 184);
            this.ruleDetailsGroupBox.Name = "ruleDetailsGroupBox";
            this.ruleDetailsGroupBox.Size = new System.Drawing.Size(216, 248);
            this.ruleDetailsGroupBox.TabIndex = 6;
            this.ruleDetailsGroupBox.TabStop = false;
            this.ruleDetailsGroupBox.Text = "Rule Details";
            // 
            // ruleDetailsRichTextBox
            // 
            this.ruleDetailsRichTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.ruleDetailsRichTextBox.Location = new System.Drawing.Point(8, 16);
            this.ruleDetailsRichTextBox.Name = "ruleDetailsRichTextBox";
            this.ruleDetailsRichTextBox.Size = new System.Drawing.Size(200, 224);
            this.ruleDetailsRichTextBox.TabIndex = 0;
            this.ruleDetailsRichTextBox.Text = "";
            // 
            // MergeKnowledgeBasesPopup
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(464, 501);
            this.Controls.Add(this.ruleDetailsGroupBox);
            this.Controls.Add(this.rulesGroupBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.infoGroupBox);
            this.Controls.Add(this.mergeButton);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(400, 500);
            this.Name = "MergeKnowledgeBasesPopup";
            this.Load += new System.EventHandler(this.MergeKnowledgeBasesPopup_Load);
            this.infoGroupBox.ResumeLayout(false);
            this.rulesGroupBox.ResumeLayout(false);
            this.ruleDetailsGroupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Builds the tree from kbDest alone, so the user sees the current rules before any merge.
        /// </summary>
        private void MergeKnowledgeBasesPopup_Load(object sender, System.EventArgs e)
        {
            doInit();
            // Must follow doInit, because refreshRules only shows what mergedRules holds.
            refreshRules();
        }

        /// <summary>
        /// This method is meant to doInit anything which might be needed each time:
        /// </summary>
        private void doInit()
        {
            //Clear/Doinit the GUI
            ruleDetailsGroupBox.Visible = false;
            // OK stays disabled until performKnowledgeBaseMerge finishes.
            okButton.Enabled = false;

            //doInit the rulesTreeView
            rulesTreeView.Nodes.Clear();
            mergedRules.Clear();

            usedRuleIdList.Clear();

            // Runs after the clears so the collection holds exactly one node tree per current
            // kbDest rule, in black.
            initializeMergedRulesCollection();
        }

        /// <summary>
        /// Sets up the mergedRulesCollection as a copy of the kbDest rules plus child rules.
        /// </summary>
        private void initializeMergedRulesCollection()
        {
            foreach (Rule r in kbDest.Rules)
            {
                addNewMergedRule(r, null, Color.Black);
            }
        }

        /// <summary>
        /// refreshes the refreshRules taking the nodes from the mergedRulesCollection
        /// </summary>
        private void refreshRules()
        {
            rulesTreeView.Nodes.Clear();
            foreach (MergedRuleNode mrn in mergedRules)
            {
                // Only roots are added here; their descendants come along because addNewMergedRule
                // already placed them in each root's Nodes.
                addRuleToTree(mrn, null);
            }

            if (rulesTreeView.Nodes.Count > 0)
            {
                // Setting SelectedNode raises AfterSelect, which fills the Rule Details box for
                // the first root.
                rulesTreeView.SelectedNode = rulesTreeView.Nodes[0];
                rulesTreeView.SelectedNode.EnsureVisible();
            }
        }

        /// <summary>
        /// refreshes the Rule Details section
        /// </summary>
        private void refreshRuleDetails()
        {
            if (rulesTreeView.SelectedNode != null)
            {
                // The header is written piece by piece so each colored run enters the control's
                // RTF color table; the three colored spaces add DarkSlateGray, Red and Blue
                // entries.
                ruleDetailsRichTextBox.Text = "";

                ruleDetailsRichTextBox.SelectionColor = Color.Black;
                ruleDetailsRichTextBox.SelectedText = "Rule Details: ";
                ruleDetailsRichTextBox.SelectionColor = Color.DarkSlateGray;
                ruleDetailsRichTextBox.SelectedText = " ";
                ruleDetailsRichTextBox.SelectionColor = Color.Red;
                ruleDetailsRichTextBox.SelectedText = " ";
                ruleDetailsRichTextBox.SelectionColor = Color.Blue;
                ruleDetailsRichTextBox.SelectedText = " ";

                ruleDetailsRichTextBox.SelectionColor = Color.Black;

                // Splits the RTF at its final closing brace: for example "{\rtf1 ...Rule Details:
                // }" gives everything before the last "}" as lead-in and "}" plus any trailing
                // text as lead-out, so the rule's RTF can be placed inside the same document and
                // its color table.
                String stLeadin = ruleDetailsRichTextBox.Rtf.Substring(0, ruleDetailsRichTextBox.Rtf.LastIndexOf("}"));
                String stLeadout = ruleDetailsRichTextBox.Rtf.Substring(ruleDetailsRichTextBox.Rtf.LastIndexOf("}"));

                ruleDetailsGroupBox.Visible = true;

                // The cast holds because only MergedRuleNode objects are put into the tree; the id
                // is looked up in kbDest, which by now also contains the rules added by a merge.
                Rule r = kbDest.GetRule(((MergedRuleNode)rulesTreeView.SelectedNode).id);

                ruleDetailsRichTextBox.Rtf = stLeadin + r.ToRTF() + stLeadout;
            }
            else
            {
                ruleDetailsGroupBox.Visible = false;
            }
        }

        /// <summary>
        /// Adds the given rule with the given parent.  Parent == null, adds it on the ultimate ruleset.
        /// </summary>
        /// <param name="mrn"></param>
        /// <param name="parent"></param>
        private void addRuleToTree(MergedRuleNode mrn, MergedRuleNode parent)
        {
            // A null parent means a root node, placed directly on the TreeView.
            if (parent == null)
            {
                //add it at the base level rule set:
                rulesTreeView.Nodes.Add(mrn);
            }
            else
            {
                parent.Nodes.Add(mrn);
            }
            // Expands the node and all its descendants so merged children are visible without
            // clicking.
            mrn.ExpandAll();
        }

        /// <summary>
        /// Adds a new given rule to the rulesTree to the new parent with the toColor
        /// </summary>
        /// <param name="r"></param>
        /// <param name="parent"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        private MergedRuleNode addNewMergedRule(Rule r, MergedRuleNode parent, Color c)
        {
            //Add a new Rule to the Root
            MergedRuleNode mrn = new MergedRuleNode();
            // Name writes the node's Text, which is what the TreeView shows.
            mrn.Name = r.Name;
            mrn.id = r.Id;
            mrn.ForeColor = c;

            // Roots go only into mergedRules and appear after the next refreshRules; children go
            // straight into their parent node's Nodes.
            if (parent == null)
            {
                mergedRules.Add(mrn);
            }
            else
            {
                parent.Nodes.Add(mrn);
            }

            // Recurses depth first, giving every descendant the same color as the rule passed in.
            foreach (Rule rInner in r.Children)
            {
                addNewMergedRule(rInner, mrn, c);
            }

            return mrn;
        }

        /// <summary>
        /// This method finds the given mergedRuleNode
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private MergedRuleNode getMergedRuleNode(String id)
        {
            // Searches each root's subtree depth first and returns the first node whose id
            // matches, or null if none does.
            MergedRuleNode found = null;
            foreach (MergedRuleNode mrnSub in mergedRules)
            {
                found = getMergedRuleNode(id, mrnSub);

                if (found != null)
                {
                    break;
                }
            }
            return found;
        }

        private MergedRuleNode getMergedRuleNode(String id, MergedRuleNode mrnToCheck)
        {
            MergedRuleNode found = null;
            // A node matches before its children are searched, so a parent wins over a descendant
            // with the same id.
            if (mrnToCheck.id == id)
            {
                return mrnToCheck;
            }

            foreach (MergedRuleNode mrnSub in mrnToCheck.Nodes)
            {
                found = getMergedRuleNode(id, mrnSub);

                if (found != null)
                {
                    break;
                }
            }
            return found;
        }


        /// <summary>
        /// Adds the given set of rules to the KnowledgeBase, performing no other checks here:
        /// </summary>
        /// <param name="rulesToAdd"></param>
        private void addNewRules(List<Rule> rulesToAdd)
        {
            // Tree nodes are built in blue first, then the same rules are appended to kbDest so
            // refreshRuleDetails can find them by id.
            foreach (Rule r in rulesToAdd)
            {
                addNewMergedRule(r, null, Color.Blue);
            }
            kbDest.Rules.AddRange(rulesToAdd);
        }

        /// <summary>
        /// This method does the brunt of the work merging the KnowledgeBase.
        /// </summary>
        private void performKnowledgeBaseMerge()
        {
            // Collects unmatched source rules; they are added only after the loop, so a source
            // rule is never compared with another source rule.
            List<Rule> rulesToAdd = new List<Rule>();

            infoRichTextBox.Text = "";
            infoRichTextBox.SelectionColor = Color.Brown;
            infoRichTextBox.SelectedText = "Checking for duplicate inputs...\r\n";
            infoRichTextBox.SelectionColor = Color.Black;

            for (int iSource = 0; iSource < kbSource.Rules.Count; iSource++)
            {
                bool bFoundRule = false;

                Rule rSource = kbSource.Rules[iSource];

                for (int iDest = 0; iDest < kbDest.Rules.Count; iDest++)
                {
                    Rule rDest = kbDest.Rules[iDest];
                    // Records each destination root id so ensureUniqueRuleId will not give it to a
                    // new rule.
                    usedRuleIdList.Add(rDest.Id);
                    // There is no break: one source rule can merge into several destination rules
                    // that share an input with it.
                    if (mergeRules(rDest, rSource))
                    {
                        bFoundRule = true;
                    }
                }

                // A source rule that matched no destination rule is kept whole, children included,
                // as a new root.
                if (!bFoundRule)
                {
                    //make sure id is unique:
                    ensureUniqueRuleId(rSource);

                    rulesToAdd.Add(rSource);

                    //show this is a new rule:
                    infoRichTextBox.SelectionColor = Color.Blue;
                    infoRichTextBox.SelectedText = "A new rule: '" + rSource.Name + "' was added to the merged KnowledgeBase.\r\n";
                }
            }

            //Add all the new rules:
            addNewRules(rulesToAdd);

            //Refresh the rulesTreeView (make sure we are on the correct thread):
            rulesTreeView.Invoke(new refreshRulesTree(this.refreshRules));
            // Enabling OK here lets the dialog be accepted only after a merge has been run.
            okButton.Enabled = true;
        }

        /// <summary>
        /// This method custom tailors some rules:
        /// </summary>
        private bool mergeRules(Rule rDest, Rule rSource)
        {
            // Becomes true only when this pair shares an input; the results of child merges do not
            // change it.
            bool bFoundSamePath = false;

            if (rDest != null && rSource != null)
            {
                for (int iDestInput = 0; iDestInput < rDest.Inputs.Count; iDestInput++)
                {
                    Input inputDest = rDest.Inputs[iDestInput];

                    for (int iSourceInput = 0; iSourceInput < rSource.Inputs.Count; iSourceInput++)
                    {
                        Input inputSource = rSource.Inputs[iSourceInput];

                        // Comparison ignores case: "Hello" and "HELLO" count as the same input.
                        if (inputSource.Text.ToLower() == inputDest.Text.ToLower())
                        {
                            //found rules that required the same input.
                            infoRichTextBox.SelectionColor = Color.Green;
                            infoRichTextBox.SelectedText = "Found duplicate inputs on Rules: '"
                                + rDest.Name + "', and '" + rSource.Name + "'. Merging Rules.\r\n";

                            // Every source input and output is appended, then duplicates are
                            // removed. For example, dest inputs "hi","hello" and source inputs
                            // "HELLO","yo" become "hi","hello","HELLO","yo" and then
                            // "hi","hello","yo".
                            rDest.Inputs.AddRange(rSource.Inputs);
                            rDest.Outputs.AddRange(rSource.Outputs);
                            
                            removeDuplicateInputs(rDest);
                            removeDuplicateOutputs(rDest);

                            // doInit built a node for every destination rule before the merge
                            // started, so this lookup finds one.
                            MergedRuleNode mrn = getMergedRuleNode(rDest.Id);
                            // Green marks a destination rule that received merged content.
                            mrn.ForeColor = Color.Green;

                            // Update the indexes
                            iDestInput = rDest.Inputs.Count;
                            iSourceInput = rSource.Inputs.Count;
                            bFoundSamePath = true;
                        }

                    }
                }

                // Children are only compared when their parents matched; unmatched source rules
                // keep their children untouched.
                if (bFoundSamePath)
                {
                    //figure out the children rules:
                    for (int iSubSource = 0; iSubSource < rSource.Children.Count; iSubSource++)
                    {
                        bool bFoundSubRule = false;
                        Rule subRSource = rSource.Children[iSubSource];

                        // Each source child is compared with every destination child, recursing
                        // through mergeRules so deeper levels merge the same way.
                        for (int iSubDest = 0; iSubDest < rDest.Children.Count; iSubDest++)
                        {
                            //call recursively on the children rules:
                            Rule subRDest = rDest.Children[iSubDest];
                            usedRuleIdList.Add(subRDest.Id);
                            if (mergeRules(subRDest, subRSource))
                            {
                                bFoundSubRule = true;
                            }
                        }

                        // An unmatched child gets a unique id, a blue node under its destination
                        // parent's node, and a place in that parent's Children.
                        if (!bFoundSubRule)
                        {
                            ensureUniqueRuleId(subRSource);

                            // The destination parent's node exists because doInit built nodes for
                            // the whole kbDest tree before the merge.
                            MergedRuleNode mrn = getMergedRuleNode(rDest.Id);
                            addNewMergedRule(subRSource, mrn, Color.Blue);

                            rDest.Children.Add(subRSource);

                            infoRichTextBox.SelectionColor = Color.Blue;
                            // The indent applies only to this one log line and is undone right
                            // after it.
                            infoRichTextBox.SelectionIndent += 10;
                            infoRichTextBox.SelectedText = "A new child rule: '" + subRSource.Name + "' was added to the: '" + rDest.Name + "' rule.\r\n";
                            infoRichTextBox.SelectionIndent -= 10;
                        }
                    }
                }

            }
            return bFoundSamePath;
        }

        /// <summary>
        /// This method checks for duplicate ID's in the new KnowledgeBase - it makes sure they are unique:
        /// </summary>
        /// <param name="rNew"></param>
        private void ensureUniqueRuleId(Rule rNew)
        {
            // The id is regenerated until no rule in kbDest, at any depth, and no recorded id has
            // it. The final id is recorded so later new rules cannot take it. The children come
            // along with the rule, so their ids are made unique too.
            while (usedRuleIdList.Contains(rNew.Id) || kbDest.GetRule(rNew.Id) != null)
            {
                infoRichTextBox.SelectionColor = Color.OrangeRed;
                infoRichTextBox.SelectedText = "A Duplicate Rule ID was found and regenerated in the: '" + rNew.Name + "' rule.\r\n";
                // New ids come from kbDest; the loop retries until the id is neither recorded nor
                // present in kbDest.
                rNew.Id = kbDest.GetNewRuleId();
            }
            usedRuleIdList.Add(rNew.Id);
            foreach (Rule rChild in rNew.Children)
            {
                ensureUniqueRuleId(rChild);
            }
        }


        /// <summary>
        /// This method removes any duplicate Inputs in the given rule:
        /// </summary>
        /// <param name="rDest"></param>
        private void removeDuplicateInputs(Rule rDest)
        {
            // Each input is compared with every later one; the first occurrence of a text is kept
            // and later case-insensitive copies are removed.
            for (int i = 0; i < rDest.Inputs.Count; i++)
            {
                Input inputSource = rDest.Inputs[i];
                for (int j = i + 1; j < rDest.Inputs.Count; j++)
                {
                    if (i != j)
                    {
                        Input inputDest = rDest.Inputs[j];

                        if (inputSource.Text.ToLower() == inputDest.Text.ToLower())
                        {
                            rDest.Inputs.RemoveAt(j);
                            // Removal shifts the next input into slot j, so j is stepped back to
                            // check it too.
                            j--;
                        }
                        else if (inputSource.Id == inputDest.Id)
                        {
                            // Different texts with the same id: the earlier input gets a new id.
                            // For example, [A id1, a id2, B id1] loses "a", then A is given a new
                            // id because B also has id1.
                            inputSource.Id = rDest.GetNewInputId();

                            infoRichTextBox.SelectionColor = Color.Red;
                            infoRichTextBox.SelectedText = "A Duplicate Input ID was found and regenerated in the: '" + rDest.Name + "' rule.\r\n";
                        }
                    }
                }
            }
        }


        /// <summary>
        /// This method removes any duplicate outputs in the given rule
        /// </summary>
        /// <param name="rDest"></param>
        private void removeDuplicateOutputs(Rule rDest)
        {
            // Same scheme as removeDuplicateInputs: first text kept, later case-insensitive copies
            // removed, and a clashing id on different text is replaced on the earlier output.
            for (int i = 0; i < rDest.Outputs.Count; i++)
            {
                Output outputSource = rDest.Outputs[i];
                for (int j = i + 1; j < rDest.Outputs.Count; j++)
                {
                    if (i != j)
                    {
                        Output outputDest = rDest.Outputs[j];
                        if (outputSource.Text.ToLower() == outputDest.Text.ToLower())
                        {
                            rDest.Outputs.RemoveAt(j);
                            // Steps back so the output shifted into slot j is checked as well.
                            j--;
                        }
                        else if (outputSource.Id == outputDest.Id)
                        {
                            // The new id comes from the rule itself, not from kbDest.
                            outputSource.Id = rDest.GetNewOutputId();

                            infoRichTextBox.SelectionColor = Color.Red;
                            infoRichTextBox.SelectedText = "A Duplicate Output ID was found and regenerated in the: '" + rDest.Name + "' rule.\r\n";
                        }
                    }
                }
            }
        }

        #region GUI Event Handling
		private void okButton_Click(object sender, System.EventArgs e)
		{
			// Tells the caller to keep the merged kbDest.
			DialogResult = DialogResult.OK;
            Close();
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// The changes already written into kbDest are not reverted here.
			DialogResult = DialogResult.Cancel;
			Close();
		}

        private void mergeButton_Click(object sender, System.EventArgs e)
        {
            // Each click can load another file; merges build on one another because doInit
            // rebuilds from the current kbDest.
            DialogResult result = mergeKBOpenFileDialog.ShowDialog(this);
            if (result == DialogResult.OK)
            {
                // The load result is checked for null before use; on failure the load-error
                // handler has already shown a message.
                kbSource = (KnowledgeBase)xmlToolbox.LoadXML(mergeKBOpenFileDialog.FileName);
                if (kbSource != null && kbDest != null)
                {
                    // This must run before the merge starts, because the merge looks up nodes
                    // in mergedRules.
                    doInit();

                    // The merge writes to the controls, so it runs here, on the UI thread.
                    performKnowledgeBaseMerge();
                } 
                else
                {
                    // Shown when either knowledge base is missing, including after a failed load.
                    MessageBox.Show(this, "There was a problem loading the KnowledgeBases for Merging", 
                        "Problem Opening KnowledgeBases", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void rulesTreeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // Runs on every selection change, including the one made by refreshRules.
            refreshRuleDetails();
        }

        private void xmlToolbox_OnXmlLoadError(Exception e, string stPath)
        {
            // Shows the full exception text so the cause of the load failure is visible.
            MessageBox.Show("Error Loading XML File, make sure it is the correct format.\r\n" + e.ToString(),
                "Error Loading File", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void xmlToolbox_OnXmlSaveError(Exception e, string stPath)
        {
            // Same message style for save failures from the shared XMLToolbox.
            MessageBox.Show("Error Saving XML File, make sure it is the correct format.\r\n" + e.ToString(),
                "Error Saving File", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        #endregion

    }
}

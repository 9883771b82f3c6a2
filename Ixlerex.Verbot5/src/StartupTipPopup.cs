/*
 * Shows a fixed-size welcome dialog for the script editor with a greeting, a link to an online
 * introduction, a note on finding it later from the Help menu, a picture and an Ok button. The
 * constructor builds the controls, then fills in the label texts and attaches the link address.
 * Clicking the link opens that address through the shell, and Ok closes the dialog.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Ixlerex.Verbot5 {
  public class StartupTipPopup : System.Windows.Forms.Form {
    private System.Windows.Forms.Label startupTextLabel;
    private System.Windows.Forms.LinkLabel editorIntroLinkLabel;
    private System.Windows.Forms.Label visitAgainLabel;
    private string startupTipText = "Welcome to the Verbot 5 Script Editor\r\n\r\nIf this is your first time scripting a Verbot, we hope you will find it easy to learn and master.  Creating your first KnowledgeBase is as simple as creating rules and adding inputs and outputs to the rules.  \r\n\r\nVisit the online introduction to scripting by clicking on the following link: ";
    private string visitAgainText = @"To get to the Editor Introduction in the future, use the Help -> Editor Introduction menu.";
		private string linkText = "Editor Introduction";
		private string linkLocation = "http://www.chatbot-help.example/online_help/index.html?creating_first_rule.htm";
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Button okButton;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.Container components = null;

    public StartupTipPopup()
    {
      //
      // Required for Windows Form Designer support
      //
      InitializeComponent();
      // The labels exist only after InitializeComponent has run, so their texts are set here and
      // not before.
      this.editorIntroLinkLabel.Text = this.linkText;
      this.visitAgainLabel.Text = this.visitAgainText;
      // The link spans the whole label text, from character 0 for linkText.Length characters, and
      // carries the address as its LinkData.
      this.editorIntroLinkLabel.Links.Add(0, this.linkText.Length, this.linkLocation);

      this.startupTextLabel.Text = this.startupTipText;		  
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if (disposing)
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(StartupTipPopup));
			this.startupTextLabel = new System.Windows.Forms.Label();
			this.editorIntroLinkLabel = new System.Windows.Forms.LinkLabel();
			this.visitAgainLabel = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// startupTextLabel
			// 
			this.startupTextLabel.Location = new System.Drawing.Point(8, 8);
			this.startupTextLabel.Name = "startupTextLabel";
			this.startupTextLabel.Size = new System.Drawing.Size(376, 88);
			this.startupTextLabel.TabIndex = 0;
			// 
			// editorIntroLinkLabel
			// 
			this.editorIntroLinkLabel.Location = new System.Drawing.Point(8, 104);
			this.editorIntroLinkLabel.Name = "editorIntroLinkLabel";
			this.editorIntroLinkLabel.Size = new System.Drawing.Size(376, 16);
			this.editorIntroLinkLabel.TabIndex = 1;
			this.editorIntroLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.editorIntroLinkLabel_LinkClicked);
			// 
			// visitAgainLabel
			// 
			this.visitAgainLabel.Location = new System.Drawing.Point(8, 128);
			this.visitAgainLabel.Name = "visitAgainLabel";
			this.visitAgainLabel.Size = new System.Drawing.Size(376, 32);
			this.visitAgainLabel.TabIndex = 2;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(120, 168);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(152, 76);
			this.pictureBox1.TabIndex = 3;
			this.pictureBox1.TabStop = false;
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(160, 264);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 4;
			this.okButton.Text = "Ok";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// StartupTipPopup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(394, 303);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.visitAgainLabel);
			this.Controls.Add(this.editorIntroLinkLabel);
			this.Controls.Add(this.startupTextLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(400, 300);
			this.Name = "StartupTipPopup";
			this.Text = "Welcome to the Verbot 5 Editor";
			this.ResumeLayout(false);

		}
		#endregion

		private void editorIntroLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Marking the link visited makes it repaint in the visited colour.
			this.editorIntroLinkLabel.Links[this.editorIntroLinkLabel.Links.IndexOf(e.Link)].Visited = true;
		        string target = e.Link.LinkData as string;
			
			if (null != target) 
			{
			  if (target.StartsWith("www") || target.StartsWith("http://"))
			  {
				System.Diagnostics.Process.Start(target);
				return;
			  }
			}
			MessageBox.Show("Item clicked: " + target);
		}

		private void okButton_Click(object sender, System.EventArgs e)
		{
          this.Close();
		}


  }
}

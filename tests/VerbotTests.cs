/*
 * These tests drive two editor popups: a startup tip and a dialog that merges a sample knowledge
 * base into one loaded from dest.vkb. They find controls by name and press buttons on them. A
 * button press that opens a modal dialog blocks until that dialog closes, so a timer from Answer
 * is started beforehand. The timer fills in the file dialog or closes message boxes, and Close
 * records each box's caption. Afterwards the tests check the loaded KnowledgeBase object, the rule
 * tree's colours and the log text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Ixlerex.Verbot5;
using IxlerexCharacterStudioLibrary;
using Xunit;

namespace Tests
{
	public class VerbotTests
	{
		/// <summary>
		/// Captions of the dialogs that Close shut, in the order they closed; xUnit makes a new
		/// instance per test, so each test starts with an empty list.
		/// </summary>
		List<string> captions = new List<string>();

		static T Find<T>(Control root, string name) where T : Control
		{
			// Searches all descendants and takes the first match; with no match, the index throws.
			return (T)root.Controls.Find(name, true)[0];
		}

		static IEnumerable<Control> All(Control root)
		{
			// Flattens the descendants depth first, each parent before its children, without the
			// root itself.
			return root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
		}

		/// <summary>
		/// Answers each modal dialog that opens, in turn, as a user would.
		/// </summary>
		static Timer Answer(params Action<Form>[] answers)
		{
			// A tick uses up one answer only when a visible modal form is open, so the answers go
			// to successive dialogs in order.
			Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
			Timer timer = new Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				// The last open modal form is taken as the one most recently opened.
				Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
				if (dialog != null)
					queue.Dequeue()(dialog);
				// Modal dialogs keep running the UI thread's message loop, so ticks still arrive
				// while the test is blocked. The timer stops once every answer is used.
				if (queue.Count == 0)
					timer.Stop();
			};
			timer.Start();
			// Returned so a caller can dispose it when no dialog is expected to open.
			return timer;
		}

		static Action<Form> Open(string path)
		{
			return dialog =>
			{
				// The editable combo box is where the file path is typed.
				All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
				All(dialog).OfType<Button>().First(b => b.Text == "Open").PerformClick();
			};
		}

		Action<Form> Close()
		{
			return dialog =>
			{
				captions.Add(dialog.Text);
				dialog.Close();
			};
		}

		static MergeKnowledgeBasesPopup ShowMerge(out KnowledgeBase kb)
		{
			// The popup merges into this same kb object, so the test reads its results from kb
			// afterwards.
			kb = (KnowledgeBase)new XMLToolbox(typeof(KnowledgeBase)).LoadXML(Samples.PathOf("dest.vkb"));
			MergeKnowledgeBasesPopup popup = new MergeKnowledgeBasesPopup(kb);
			// Mono's dialog opens on the folder it remembers, which may be gone: go to the samples first.
			((OpenFileDialog)typeof(MergeKnowledgeBasesPopup).GetField("mergeKBOpenFileDialog", BindingFlags.NonPublic | BindingFlags.Instance)
				.GetValue(popup)).InitialDirectory = Samples.PathOf("");
			// Shown non-modally so the test keeps control.
			popup.Show();
			return popup;
		}

		[Fact]
		public void TheTipShowsItsTextsPictureAndLinkAndHandsTheAddressOn()
		{
			StartupTipPopup tip = new StartupTipPopup();
			tip.Show();
			LinkLabel link = Find<LinkLabel>(tip, "editorIntroLinkLabel");

			Assert.StartsWith("Welcome to", Find<Label>(tip, "startupTextLabel").Text);
			Assert.StartsWith("To get to the Editor Introduction", Find<Label>(tip, "visitAgainLabel").Text);
			Assert.NotNull(Find<PictureBox>(tip, "pictureBox1").Image);
			Assert.StartsWith("http://", (string)link.Links[0].LinkData);

			// The Close answer is there to catch any dialog; disposing stops the timer if none
			// opens.
			using (Answer(Close()))
			{
				// OnLinkClicked is protected, so it is called by reflection; the handler's
				// exceptions arrive wrapped, hence InnerException.
				Exception error = Record.Exception(() => typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) }));
				// This machine has no program to open an address with: the system says so.
				Assert.True(error == null || error.InnerException is Win32Exception);
			}
			Assert.True(link.Links[0].Visited);
			// No dialog opened during the click.
			Assert.Empty(captions);

			Find<Button>(tip, "okButton").PerformClick();
			Assert.False(tip.Visible);
		}

		[Fact]
		public void MergingAKnowledgeBaseJoinsSharedRulesAndAddsTheRest()
		{
			KnowledgeBase kb;
			MergeKnowledgeBasesPopup popup = ShowMerge(out kb);
			TreeView tree = Find<TreeView>(popup, "rulesTreeView");

			// Queued before the click because mergeButton opens the file dialog modally.
			Answer(Open(Samples.PathOf("source.vkb")));
			Find<Button>(popup, "mergeButton").PerformClick();

			Rule greeting = kb.Rules[0], weather = kb.Rules[2];
			Assert.Equal(new[] { "hello", "hi", "good morning" }, greeting.Inputs.Select(i => i.Text));
			Assert.Equal(new[] { "Hello there!", "Good day!" }, greeting.Outputs.Select(o => o.Text));
			// Three distinct ids for three inputs show that the duplicate input id was
			// regenerated.
			Assert.Equal(3, greeting.Inputs.Select(i => i.Id).Distinct().Count());
			Assert.Equal(2, greeting.Outputs.Select(o => o.Id).Distinct().Count());
			Assert.Equal(new[] { "Very well." }, greeting.Children[0].Outputs.Skip(1).Select(o => o.Text));
			Assert.Equal("What is new", greeting.Children[1].Name);
			Assert.Equal("Weather", weather.Name);
			string[] ids = { greeting.Id, greeting.Children[0].Id, greeting.Children[1].Id, kb.Rules[1].Id, kb.Rules[1].Children[0].Id, weather.Id,
				kb.Rules[3].Id, kb.Rules[3].Children[0].Id };
			Assert.Equal(ids.Length, ids.Distinct().Count());

			TreeNode greetingNode = tree.Nodes[0];
			// Greeting and its first child, which the log reports as sharing inputs, are expected
			// green. The added child and tree.Nodes[2] are expected blue, and tree.Nodes[1] black.
			Assert.Equal(new[] { Color.Green, Color.Green, Color.Blue, Color.Black, Color.Blue },
				new[] { greetingNode, greetingNode.Nodes[0], greetingNode.Nodes[1], tree.Nodes[1], tree.Nodes[2] }.Select(n => n.ForeColor));
			string log = Find<RichTextBox>(popup, "infoRichTextBox").Text;
			foreach (string step in new[] { "Found duplicate inputs on Rules: 'Greeting', and 'Hello'", "Found duplicate inputs on Rules: 'How are you', and 'How are you doing'",
				"Duplicate Input ID was found and regenerated in the: 'Greeting'", "Duplicate Output ID was found and regenerated in the: 'Greeting'",
				"Duplicate Rule ID was found and regenerated in the: 'What is new'", "A new child rule: 'What is new' was added to the: 'Greeting' rule.",
				"Duplicate Rule ID was found and regenerated in the: 'Weather'", "A new rule: 'Weather' was added",
				"Duplicate Rule ID was found and regenerated in the: 'Thanks'", "Duplicate Rule ID was found and regenerated in the: 'No problem'" })
				Assert.Contains(step, log);

			tree.SelectedNode = greetingNode.Nodes[1];
			Assert.Contains("Not much.", Find<RichTextBox>(popup, "ruleDetailsRichTextBox").Text);
			Find<Button>(popup, "okButton").PerformClick();
			Assert.Equal(DialogResult.OK, popup.DialogResult);
		}

		[Fact]
		public void AFileThatCantBeReadShowsTheLoadErrorThenTheProblemBox()
		{
			KnowledgeBase kb;
			MergeKnowledgeBasesPopup popup = ShowMerge(out kb);

			// Opens face.xml, closes the load error box, then the problem box.
			Answer(Open(Samples.PathOf("face/face.xml")), Close(), Close());
			Find<Button>(popup, "mergeButton").PerformClick();

			Assert.Equal(new[] { "Error Loading File", "Problem Opening KnowledgeBases" }, captions);
			// The failed merge leaves the two rules loaded from dest.vkb unchanged.
			Assert.Equal(2, kb.Rules.Count);
			Find<Button>(popup, "cancelButton").PerformClick();
			Assert.Equal(DialogResult.Cancel, popup.DialogResult);
		}
	}
}

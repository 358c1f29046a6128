// Stand-in for the host's preferences tree and its preferences dialog.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using torneTec.SystemDesk.Components;

namespace torneTec.SystemDesk.HostStandIn
{
    public class PreferenceTreeNode : IPreferenceTreeNode
    {
        public string Name { get; set; }

        public ConfigurationBaseControl Control { get; set; }
    }

    public class PreferenceTreeNodeList : List<IPreferenceTreeNode>, IPreferenceTreeNodeList
    {
        public IPreferenceTreeNode CreateTreeNode(string name, string toolTip, ConfigurationBaseControl control)
        {
            return new PreferenceTreeNode { Name = name, Control = control };
        }
    }

    public class Preferences : IPreference
    {
        public bool PreferencesModified { get; set; }

        public IPreferenceTreeNodeList TreeNodeList { get; } = new PreferenceTreeNodeList();

        // Opens the page registered under nodeName; the caller shows it with Show() or ShowDialog(), which initializes the page.
        public PreferencesDialog CreateDialog(string nodeName)
        {
            return new PreferencesDialog(TreeNodeList.OfType<PreferenceTreeNode>().First(n => n.Name == nodeName).Control);
        }
    }

    public class PreferencesDialog : Form
    {
        public PreferencesDialog(ConfigurationBaseControl page)
        {
            Page = page;
            Text = page.Title;
            Width = 640;
            ClientSize = new System.Drawing.Size(ClientSize.Width, page.Height + 36); // room for the whole page above the buttons
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttons.Controls.Add(NewButton("Help", Help, page.HelpButtonEnabled));
            buttons.Controls.Add(NewButton("Apply", Apply, true));
            buttons.Controls.Add(NewButton("Cancel", Cancel, true));
            buttons.Controls.Add(NewButton("OK", Ok, true));
            page.Dock = DockStyle.Fill;
            Controls.Add(page);
            Controls.Add(buttons);
        }

        public ConfigurationBaseControl Page { get; }

        // The page is initialized as it is shown, with its controls created.
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Page.Initialize();
        }

        public void Ok()
        {
            Page.Ok();
            if (Page.CanClose())
            {
                Close();
            }
        }

        public void Apply()
        {
            Page.Apply();
        }

        public void Cancel()
        {
            Page.Cancel();
            Close();
        }

        public void Help()
        {
            Page.Help();
        }

        // The page belongs to its preferences node and outlives the dialog.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Controls.Remove(Page);
            }
            base.Dispose(disposing);
        }

        private static Button NewButton(string text, Action click, bool visible)
        {
            var button = new Button { Text = text, Visible = visible };
            button.Click += (sender, e) => click();
            return button;
        }
    }
}

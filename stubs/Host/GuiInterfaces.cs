// Stand-in for the host's GUI, preference, output and project service interfaces.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using torneTec.SystemDesk.Entities.Projects;

namespace torneTec.SystemDesk.Components
{
    public delegate void ModifyContextMenuEventHandler(object sender, IContextMenuItems contextMenuItems, object contextObject, Point point);

    public static class ContextMenuHelperEnums
    {
        public enum StandardEntryOrder
        {
            Properties,
            EDrive,
            Internet
        }
    }

    public interface IBarKeeper
    {
        IContextMenuHelper ContextMenuHelper { get; }

        IGuiCommands GuiCommands { get; }

        IStatusbar Statusbar { get; }

        IMenu Menu { get; }

        IToolbars Toolbars { get; }

        Form ApplicationWindow { get; }
    }

    public interface IGuiCommand
    {
        bool Enabled { get; set; }

        event EventHandler PrimaryEventHandler;
    }

    public interface IGuiCommands
    {
        IGuiCommand CreateOrGetContextCommand(string name, string caption, string tooltip, string description, int id, Image image = null);

        IGuiCommand CreateOrGet(string name, string caption, string tooltip, string description, int order, Image icon, Keys shortcut = Keys.None);
    }

    public interface IContextMenuHelper
    {
        void AddEventHandler(Type type, ModifyContextMenuEventHandler handler);

        void AddBaseEventHandler(Type type, ModifyContextMenuEventHandler handler);
    }

    public interface IContextMenuItems
    {
        void CreateOrGetStandardMenuItem(string name, ContextMenuHelperEnums.StandardEntryOrder order, IGuiCommand command);
    }

    public interface IStatusbar
    {
        IStatusBarItems StatusBarItems { get; }
    }

    public interface IStatusBarItems
    {
        ITextStrip CreateOrGetTextStrip(string name, int width, int order);

        IProgressBar CreateOrGetProgressBar(string name, int width, int order);
    }

    public interface ITextStrip
    {
        bool Visible { set; }

        string Text { set; }
    }

    public interface IProgressBar
    {
        int Minimum { set; }

        int Maximum { set; }

        int ProgressValue { set; }

        bool Visible { set; }
    }

    public interface IMenu
    {
        IMenuItems MenuItems { get; }
    }

    public interface IMenuItems
    {
        void CreateOrGetMainMenuItem(string name, string caption, int order);

        void CreateOrGetStandardMenuItem(string name, int order, IGuiCommand command);
    }

    public interface IToolbars
    {
        IToolbar CreateOrGet(string name, string caption, bool visible, bool docked);
    }

    public interface IToolbar
    {
        IToolbarButtons Buttons { get; }
    }

    public interface IToolbarButtons
    {
        void CreateOrGetStandardButton(string name, IGuiCommand command, bool showText);
    }

    public interface IOutputWindow
    {
        void Write(string text);

        void WriteLine(string text);

        void Clear();
    }

    public interface IProjectManager
    {
        IProjects Projects { get; }
    }

    public interface IProjects
    {
        Project Active { get; }

        event EventHandler ProjectClosed;

        void SelectInProjectExplorer(object element);
    }

    public interface IPreference
    {
        bool PreferencesModified { set; }

        IPreferenceTreeNodeList TreeNodeList { get; }
    }

    public interface IPreferenceTreeNodeList : ICollection<IPreferenceTreeNode>
    {
        IPreferenceTreeNode CreateTreeNode(string name, string toolTip, ConfigurationBaseControl control);
    }

    public interface IPreferenceTreeNode
    {
    }

    public class ConfigurationBaseControl : UserControl
    {
        public ConfigurationBaseControl(string controlTitle)
        {
            Title = controlTitle;
        }

        public string Title { get; }

        public bool HelpButtonEnabled { get; set; }

        public virtual void Initialize()
        {
        }

        public virtual void Ok()
        {
        }

        public virtual void Apply()
        {
        }

        public virtual void Cancel()
        {
        }

        public virtual bool CanClose()
        {
            return true;
        }

        public virtual void Help()
        {
        }
    }
}

// Stand-in for the host's bar keeper: commands, menus, toolbars, status bar and context menus.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Entities.SoftwareSystems;

namespace torneTec.SystemDesk.HostStandIn
{
    public class NamedItems<T> : Dictionary<string, T>
    {
        public T CreateOrGet(string name, Func<T> create)
        {
            T item;
            if (!TryGetValue(name, out item))
            {
                item = create();
                Add(name, item);
            }
            return item;
        }
    }

    public class BarKeeper : IBarKeeper
    {
        public Form ApplicationWindow { get; } = new Form { Text = "Host" };

        public GuiCommandList GuiCommands { get; } = new GuiCommandList();

        public ContextMenuHelper ContextMenuHelper { get; } = new ContextMenuHelper();

        public StatusBarItems Statusbar { get; } = new StatusBarItems();

        public MenuBar Menu { get; } = new MenuBar();

        public ToolbarList Toolbars { get; } = new ToolbarList();

        IGuiCommands IBarKeeper.GuiCommands => GuiCommands;

        IContextMenuHelper IBarKeeper.ContextMenuHelper => ContextMenuHelper;

        IStatusbar IBarKeeper.Statusbar => Statusbar;

        IMenu IBarKeeper.Menu => Menu;

        IToolbars IBarKeeper.Toolbars => Toolbars;
    }

    public class GuiCommand : IGuiCommand
    {
        public string Caption { get; set; }

        public bool Enabled { get; set; } = true;

        public event EventHandler PrimaryEventHandler;

        public void Click()
        {
            if (Enabled && PrimaryEventHandler != null)
            {
                PrimaryEventHandler(this, EventArgs.Empty);
            }
        }
    }

    public class GuiCommandList : NamedItems<GuiCommand>, IGuiCommands
    {
        public IGuiCommand CreateOrGetContextCommand(string name, string caption, string tooltip, string description, int id, Image image = null)
        {
            return CreateOrGet(name, caption, tooltip, description, id, image);
        }

        public IGuiCommand CreateOrGet(string name, string caption, string tooltip, string description, int order, Image icon, Keys shortcut = System.Windows.Forms.Keys.None)
        {
            return CreateOrGet(name, () => new GuiCommand { Caption = caption });
        }
    }

    // A menu entry, toolbar button or context-menu item.
    public class MenuEntry
    {
        public GuiCommand Command { get; set; }
    }

    public class MenuBar : NamedItems<MenuEntry>, IMenu, IMenuItems
    {
        public IMenuItems MenuItems => this;

        public void CreateOrGetMainMenuItem(string name, string caption, int order)
        {
            CreateOrGet(name, () => new MenuEntry());
        }

        public void CreateOrGetStandardMenuItem(string name, int order, IGuiCommand command)
        {
            CreateOrGet(name, () => new MenuEntry { Command = command as GuiCommand });
        }
    }

    public class ToolbarList : NamedItems<Toolbar>, IToolbars
    {
        public IToolbar CreateOrGet(string name, string caption, bool visible, bool docked)
        {
            return CreateOrGet(name, () => new Toolbar());
        }
    }

    public class Toolbar : NamedItems<MenuEntry>, IToolbar, IToolbarButtons
    {
        public IToolbarButtons Buttons => this;

        public void CreateOrGetStandardButton(string name, IGuiCommand command, bool showText)
        {
            CreateOrGet(name, () => new MenuEntry { Command = command as GuiCommand });
        }
    }

    public class TextStrip : ITextStrip
    {
        public bool Visible { get; set; } = true;

        public string Text { get; set; }
    }

    public class StatusProgressBar : IProgressBar
    {
        public int Minimum { get; set; }

        public int Maximum { get; set; } = 100;

        public int ProgressValue { get; set; }

        public bool Visible { get; set; } = true;
    }

    public class StatusBarItems : IStatusbar, IStatusBarItems
    {
        public NamedItems<TextStrip> TextStrips { get; } = new NamedItems<TextStrip>();

        public NamedItems<StatusProgressBar> ProgressBars { get; } = new NamedItems<StatusProgressBar>();

        IStatusBarItems IStatusbar.StatusBarItems => this;

        public ITextStrip CreateOrGetTextStrip(string name, int width, int order)
        {
            return TextStrips.CreateOrGet(name, () => new TextStrip());
        }

        public IProgressBar CreateOrGetProgressBar(string name, int width, int order)
        {
            return ProgressBars.CreateOrGet(name, () => new StatusProgressBar());
        }
    }

    public class ContextMenuItems : NamedItems<MenuEntry>, IContextMenuItems
    {
        public void CreateOrGetStandardMenuItem(string name, ContextMenuHelperEnums.StandardEntryOrder order, IGuiCommand command)
        {
            CreateOrGet(name, () => new MenuEntry { Command = command as GuiCommand });
        }
    }

    public class ContextMenuHelper : IContextMenuHelper
    {
        private readonly List<Tuple<Type, bool, ModifyContextMenuEventHandler>> handlers = new List<Tuple<Type, bool, ModifyContextMenuEventHandler>>();

        public void AddEventHandler(Type type, ModifyContextMenuEventHandler handler)
        {
            handlers.Add(Tuple.Create(type, false, handler));
        }

        public void AddBaseEventHandler(Type type, ModifyContextMenuEventHandler handler)
        {
            handlers.Add(Tuple.Create(type, true, handler));
        }

        public ContextMenuItems OpenContextMenu(object element)
        {
            var items = new ContextMenuItems();
            foreach (var h in handlers)
            {
                if (h.Item2 ? h.Item1.IsInstanceOfType(element) : element.GetType() == h.Item1)
                {
                    h.Item3(this, items, element, Point.Empty);
                }
            }
            if (element is SoftwareSystem && SoftwareSystemTreeNode.AddVfbContextMenu != null)
            {
                SoftwareSystemTreeNode.AddVfbContextMenu(new object[] { items, element });
            }
            return items;
        }
    }
}

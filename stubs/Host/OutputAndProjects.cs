// Stand-in for the host's output window, project manager and help viewer.
using System;
using System.Text;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.Projects;

namespace torneTec.SystemDesk.HostStandIn
{
    public class OutputWindow : IOutputWindow
    {
        private readonly StringBuilder text = new StringBuilder();

        public string Text
        {
            get { return text.ToString(); }
        }

        public void Write(string value)
        {
            text.Append(value);
            Console.Write(value);
        }

        public void WriteLine(string value)
        {
            text.AppendLine(value);
            Console.WriteLine(value);
        }

        public void Clear()
        {
            text.Clear();
        }
    }

    public class ProjectManager : IProjectManager, IProjects
    {
        public IProjects Projects => this;

        public Project Active { get; set; }

        public object Selected { get; private set; }

        public event EventHandler ProjectClosed;

        public void SelectInProjectExplorer(object element)
        {
            Selected = element;
            var entity = element as BaseElement;
            Console.WriteLine("Selected in project explorer: " + (entity != null ? entity.Name : Convert.ToString(element)));
        }

        public void RaiseProjectClosed()
        {
            if (ProjectClosed != null)
            {
                ProjectClosed(this, EventArgs.Empty);
            }
        }
    }

    public class HelpContext : IHelpContext
    {
        public HelpContext(string helpId)
        {
            HelpId = helpId;
        }

        public string HelpId { get; }

        public void Show()
        {
            Console.WriteLine("Help: " + HelpId);
        }
    }
}

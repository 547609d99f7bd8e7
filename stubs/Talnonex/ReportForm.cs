// Stand-in for the host's Talnonex.GUILibrary library: a window that shows a report's text.
using System.Windows.Forms;

namespace Talnonex.GUILibrary
{
    public class ReportForm : Form
    {
        private readonly TextBox report = new TextBox();

        public ReportForm()
        {
            Text = "Report";
            report.Multiline = true;
            report.ReadOnly = true;
            report.ScrollBars = ScrollBars.Both;
            report.Dock = DockStyle.Fill;
            Controls.Add(report);
        }

        public string ReportText
        {
            get { return report.Text; }
            set { report.Text = value; }
        }
    }
}

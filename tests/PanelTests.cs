using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Talnonex;
using Talnonex.ConversionInterfaces;
using Talnonex.GUILibrary;
using Talnonex.RegistryKit;
using Xunit;

public class PanelTests : IDisposable
{
    private const string Settings = @"Software\Talnonex\Investronica_Wrapper";
    /// <summary>
    /// The host loads plug-ins from this folder, and dumpexp.exe must be in it too. The path ends
    /// with a separator, so file names are appended to it directly.
    /// </summary>
    private static readonly string Folder = AMRegistryKit.GetFolderExe("dumpexp.exe");
    // Under the home folder: Mono's folder dialog opens only there at the folder it is given.
    private readonly string temp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Path.GetRandomFileName());
    private readonly Form window;

    public PanelTests()
    {
        Directory.CreateDirectory(temp);
        // Clears settings left by an earlier run before fresh ones are written; false means an
        // absent key raises no error.
        Registry.CurrentUser.DeleteSubKeyTree(Settings, false);
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Settings + @"\Import"))
            key.SetValue("DestinationPath", temp);
        // A different value under Export lets the layout test tell that the panel reads the Import
        // key and not this one.
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Settings + @"\Export"))
            key.SetValue("DestinationPath", "export");
        // Single fails the test unless exactly one import plug-in is found in the folder.
        window = Program.CreateWindow(Program.LoadPlugins(Folder).Single());
        // Shown without a modal loop, so the constructor returns and the tests can work the panel
        // directly.
        window.Show();
    }

    /// <summary>
    /// Runs after each test and removes the settings and the temporary folder, with everything the
    /// tests wrote into it.
    /// </summary>
    public void Dispose()
    {
        window.Dispose();
        Registry.CurrentUser.DeleteSubKeyTree(Settings, false);
        Directory.Delete(temp, true);
    }

    private T Get<T>(string name) where T : Control
    {
        // Searches all nested controls by name; Single fails if the name is missing or appears
        // twice.
        return (T)window.Controls.Find(name, true).Single();
    }

    // Presses the button; the first window it opens is handed to drive, then closed, and its
    // caption and its message or report are returned.
    private string[] Press(string button, Action<Form> drive = null)
    {
        // Stays null if no other window opens before the click returns.
        string[] seen = null;
        // The click blocks inside the modal dialog's own message loop, and that loop keeps the
        // ticks firing every 100 ms.
        Timer timer = new Timer { Interval = 100 };
        timer.Tick += delegate
        {
            // ToList takes a snapshot of OpenForms, so the collection is not enumerated while
            // forms open or close.
            Form opened = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f != window);
            if (opened == null)
                return;
            // Stopped first, so later ticks cannot catch the same dialog again while drive runs or
            // the close completes.
            timer.Stop();
            // A message box's text is read from its non-public msgbox_text field. On a form
            // without that field, message is null and the second element becomes null.
            FieldInfo message = opened.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            seen = new[] { opened.Text, opened is ReportForm ? ((ReportForm)opened).ReportText : (string)message?.GetValue(opened) };
            try
            {
                drive?.Invoke(opened);
            }
            finally
            {
                // Closing in finally ends the modal loop even when drive's assertions throw, so
                // PerformClick can return.
                opened.Close();
            }
        };
        timer.Start();
        Get<Button>(button).PerformClick();
        // Disposed once the click returns, so a timer that never found a dialog stops ticking.
        timer.Dispose();
        return seen;
    }

    private static void Click(Form dialog, string text)
    {
        // Looks only at the dialog's direct controls and matches the button by its caption.
        dialog.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();
    }

    [Fact]
    public void HostFindsThePluginByItsAttribute()
    {
        ImportPluginWrapper plugin = Program.LoadPlugins(Folder).Single();
        Assert.Equal("Investronica", plugin.GetGUIName());
    }

    [Fact]
    public void PanelIsLaidOutReadablyAndReadsTheImportSettings()
    {
        Assert.Equal(temp, Get<TextBox>("DestinationPath").Text);
        // For the panel and its group box, every child must lie inside its parent and no two
        // siblings may overlap. Each control other than a TextBox must have text between one pixel
        // and its own width wide.
        foreach (Control parent in new Control[] { Get<Control>("GUIConvertOptions"), Get<GroupBox>("groupBox1") })
        {
            foreach (Control control in parent.Controls)
            {
                Assert.True(parent.ClientRectangle.Contains(control.Bounds), control.Name);
                Assert.False(parent.Controls.Cast<Control>().Any(other => other != control && other.Bounds.IntersectsWith(control.Bounds)), control.Name);
                if (!(control is TextBox))
                    Assert.InRange(TextRenderer.MeasureText(control.Text, control.Font).Width, 1, control.Width);
            }
        }
    }

    [Fact]
    public void SourceBrowseOpensAtTheCurrentFileWithTheFilterAndTakesTheChoice()
    {
        string current = Path.Combine(temp, "current.zip"), chosen = Path.Combine(temp, "chosen.zip");
        File.WriteAllText(current, "");
        File.WriteAllText(chosen, "");
        Get<TextBox>("SourceFileName").Text = current;
        Press("SourceFileLookUpBtn", dialog =>
        {
            ComboBox[] boxes = dialog.Controls.OfType<ComboBox>().ToArray();
            // The file-name box shows the current file's name, so the dialog opened on that file.
            Assert.Contains(boxes, b => b.Text == "current.zip");
            Assert.Contains(boxes, b => b.Items.Contains("Investronica archives (*.zip)") && b.Items.Contains("All files (*.*)"));
            // Typing the other file's full path and pressing Open must put that path into the
            // source field.
            boxes.Single(b => b.Text == "current.zip").Text = chosen;
            Click(dialog, "Open");
        });
        Assert.Equal(chosen, Get<TextBox>("SourceFileName").Text);
    }

    [Fact]
    public void DestinationBrowseOpensAtTheCurrentFolderAndTakesTheChoice()
    {
        Directory.CreateDirectory(Path.Combine(temp, "sub"));
        Press("DestPathLookUpBtn", dialog =>
        {
            TreeView tree = dialog.Controls.OfType<TreeView>().Single();
            // The selected node is the temporary folder that the constructor stored as
            // DestinationPath.
            Assert.Equal(Path.GetFileName(temp), tree.SelectedNode.Text);
            tree.SelectedNode.Expand();
            tree.SelectedNode = tree.SelectedNode.Nodes.Cast<TreeNode>().Single(n => n.Text == "sub");
            Click(dialog, "OK");
        });
        Assert.Equal(Path.Combine(temp, "sub"), Get<TextBox>("DestinationPath").Text);
    }

    [Fact]
    public void UnpackReportsMarkersAndPiecesIntoANewFolder()
    {
        // Both folder levels are missing at first, so unpacking must create them.
        string archive = Path.Combine(temp, "cut.zip"), destination = Path.Combine(temp, "new", "folder");
        using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            foreach (string entry in new[] { "MARCADAS/m1.mrk", "MARCADAS/m2.mrk", "PIEZAS/p1.pcs", "PIEZAS/p2.pcs" })
                zip.CreateEntry(entry);
        Get<TextBox>("SourceFileName").Text = archive;
        Get<TextBox>("DestinationPath").Text = destination;
        string[] report = Press("buttonDumpExp");
        // Markers come first, then pieces, each with its total; the two blocks are split by an
        // empty line and joined with CRLF.
        Assert.Equal(string.Join("\r\n", "Unpacked markers:", "m1.mrk", "m2.mrk", "Total markers: 2", "",
            "Unpacked pieces:", "p1.pcs", "p2.pcs", "Total pieces: 2"), report[1]);
        Assert.Equal(new[] { "m1.mrk", "m2.mrk", "p1.pcs", "p2.pcs" }, Directory.GetFiles(destination).Select(Path.GetFileName).OrderBy(n => n));

        // A folder path that ends in a backslash, as a drive root does, reaches dumpexp whole.
        Get<TextBox>("DestinationPath").Text = destination += "\\";
        // Same caption and text as the first run, and the four files are overwritten rather than
        // added to.
        Assert.Equal(report, Press("buttonDumpExp"));
        Assert.Equal(4, Directory.GetFiles(destination).Length);
    }

    [Fact]
    public void UnpackErrorPaths()
    {
        string destination = Path.Combine(temp, "out"), archive = Path.Combine(temp, "bad.zip");
        Get<TextBox>("DestinationPath").Text = destination;
        Get<TextBox>("SourceFileName").Text = "";
        // An empty source gives an Information box. It creates no folder and moves focus to the
        // source browse button.
        Assert.Equal("Information", Press("buttonDumpExp")[0]);
        Assert.False(Directory.Exists(destination));
        Assert.True(Get<Button>("SourceFileLookUpBtn").Focused);

        File.WriteAllText(archive, "not a zip");
        Get<TextBox>("SourceFileName").Text = archive;
        string[] box = Press("buttonDumpExp");
        Assert.Equal("Error", box[0]);
        // The text comes from the exception that dumpexp prints when the file is not a zip
        // archive.
        Assert.Contains("Central Directory", box[1]);

        // Folder ends with a separator, so this is the tool's full path, which the error message
        // must name.
        string tool = Folder + "dumpexp.exe";
        File.Move(tool, tool + ".away");
        try
        {
            box = Press("buttonDumpExp");
        }
        finally
        {
            // Moved back in finally so that later tests still find the tool.
            File.Move(tool + ".away", tool);
        }
        Assert.Equal(new[] { "Error", "dumpexp.exe was not found at " + tool }, box);
    }

    [Fact]
    public void RestoreDefaultsEmptiesTheFields()
    {
        Get<TextBox>("SourceFileName").Text = "archive.zip";
        // No dialog opens here, so the button is clicked directly instead of through Press.
        Get<Button>("RestoreDefaults").PerformClick();
        Assert.Equal("", Get<TextBox>("SourceFileName").Text);
        Assert.Equal("", Get<TextBox>("DestinationPath").Text);
    }
}

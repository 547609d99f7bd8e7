/*
 * Provides an options panel where the user picks a source file and an optional destination folder,
 * runs the external dumpexp.exe on them, and sees what it unpacked. The constructor builds the
 * controls, loads saved values, and prepares one hidden Process with redirected output; the dump
 * button reuses that Process on every click, setting only its arguments and file name. The tool's
 * standard output is split into lines, and FilterReport extracts the lines tagged <MARCADAS> and
 * <PIEZAS> for listing, with counts, in a ReportForm. A non-zero exit code shows the raw output as
 * an error instead.
 */
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;
using Talnonex.Options;
using Talnonex.ConversionUtility.DataTypes;
using Talnonex.RegistryKit;
using Talnonex.GUILibrary;
using System.IO;


namespace Investronica_Wrapper
{
    public class GUIConvertOptions : GUIOptions
    {
        #region Fields
        /// <summary>
        /// The executable name is used both to look up its folder and, appended to that folder, as
        /// the full path, so the folder string must carry its own trailing separator.
        /// </summary>
        private const string DumpExp = "dumpexp.exe";
	
        private System.ComponentModel.IContainer components;
        private Button buttonDumpExp;
        private ToolTip toolTipInvestronica;
        private ErrorProvider errorProviderInvestronica;
    	private Label label2;
    	private Label label1;
    	private TextBox SourceFileName;
    	private Label label3;
    	private TextBox DestinationPath;
    	private Button SourceFileLookUpBtn;
    	private Button DestPathLookUpBtn;
    	private GroupBox groupBox1;
        private Button RestoreDefaults; 
        /// <summary>
        /// Created once in the constructor and reused for each dump run, so it lives as long as the
        /// control.
        /// </summary>
        private Process dumpexpProc;
        #endregion
        #region Constructor & dispose & initialize component
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The Process is not registered in the designer container, so it needs its own
            // disposal here.
            if (disposing && (dumpexpProc != null))
            {
                dumpexpProc.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GUIConvertOptions));
            this.buttonDumpExp = new System.Windows.Forms.Button();
            this.toolTipInvestronica = new System.Windows.Forms.ToolTip(this.components);
            this.errorProviderInvestronica = new System.Windows.Forms.ErrorProvider(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SourceFileName = new System.Windows.Forms.TextBox();
            this.DestinationPath = new System.Windows.Forms.TextBox();
            this.SourceFileLookUpBtn = new System.Windows.Forms.Button();
            this.DestPathLookUpBtn = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.RestoreDefaults = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderInvestronica)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonDumpExp
            // 
            resources.ApplyResources(this.buttonDumpExp, "buttonDumpExp");
            this.buttonDumpExp.Name = "buttonDumpExp";
            this.buttonDumpExp.UseVisualStyleBackColor = true;
            this.buttonDumpExp.Click += new System.EventHandler(this.buttonDumpExp_Click);
            // 
            // toolTipInvestronica
            // 
            this.toolTipInvestronica.IsBalloon = true;
            // 
            // errorProviderInvestronica
            // 
            this.errorProviderInvestronica.ContainerControl = this;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // SourceFileName
            // 
            resources.ApplyResources(this.SourceFileName, "SourceFileName");
            this.SourceFileName.Name = "SourceFileName";
            // 
            // DestinationPath
            // 
            resources.ApplyResources(this.DestinationPath, "DestinationPath");
            this.DestinationPath.Name = "DestinationPath";
            // 
            // SourceFileLookUpBtn
            // 
            resources.ApplyResources(this.SourceFileLookUpBtn, "SourceFileLookUpBtn");
            this.SourceFileLookUpBtn.Name = "SourceFileLookUpBtn";
            this.SourceFileLookUpBtn.UseVisualStyleBackColor = true;
            this.SourceFileLookUpBtn.Click += new System.EventHandler(this.SourceFileLookUpBtn_Click);
            // 
            // DestPathLookUpBtn
            // 
            resources.ApplyResources(this.DestPathLookUpBtn, "DestPathLookUpBtn");
            this.DestPathLookUpBtn.Name = "DestPathLookUpBtn";
            this.DestPathLookUpBtn.UseVisualStyleBackColor = true;
            this.DestPathLookUpBtn.Click += new System.EventHandler(this.DestPathLookUpBtn_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.DestinationPath);
            this.groupBox1.Controls.Add(this.DestPathLookUpBtn);
            this.groupBox1.Controls.Add(this.buttonDumpExp);
            this.groupBox1.Controls.Add(this.SourceFileLookUpBtn);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.SourceFileName);
            this.groupBox1.Controls.Add(this.label3);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // RestoreDefaults
            // 
            resources.ApplyResources(this.RestoreDefaults, "RestoreDefaults");
            this.RestoreDefaults.Name = "RestoreDefaults";
            this.RestoreDefaults.UseVisualStyleBackColor = true;
            this.RestoreDefaults.Click += new System.EventHandler(this.RestoreDefaults_Click);
            // 
            // GUIConvertOptions
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.RestoreDefaults);
            this.Controls.Add(this.groupBox1);
            this.Name = "GUIConvertOptions";
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderInvestronica)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Returns the control itself, which is what Investronica.GetGUIOptions hands to the host.
        /// </summary>
        public GUIConvertOptions OptionsForm
        {
            get { return this; }
        }

        public GUIConvertOptions(PluginType pt)
            : base(pt, "Investronica_Wrapper")
        {
            InitializeComponent();
            // For settings before loading the read options - also, this should be set before reading options
            PluginTypeDll = pt;

            		
            //Load from registry.
            ReadValues();
            // Only the settings that stay the same between runs are fixed here; FileName and
            // Arguments are filled in on each click.
            dumpexpProc = new Process();
            dumpexpProc.StartInfo.WorkingDirectory = AMRegistryKit.GetFolderExe(DumpExp);
            dumpexpProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            dumpexpProc.StartInfo.CreateNoWindow = true;
            // Output redirection requires the shell not to be used, so these two settings go
            // together.
            dumpexpProc.StartInfo.UseShellExecute = false;
            dumpexpProc.StartInfo.RedirectStandardOutput = true;
        }
        #endregion
        #region RestoreDefaults
        private void RestoreDefaults_Click(object sender, System.EventArgs e)
        {
            RestoreDefaultValues();
        }
        #endregion
        #region Button handlers
        private void buttonDumpExp_Click(object sender, System.EventArgs e)
        {
            try
            {
                // With no source file, nothing runs; the user is told and focus moves to the
                // browse button.
                if (string.IsNullOrEmpty(SourceFileName.Text))
                {
                    MessageBox.Show(this, Properties.Resources.SelectFile, Properties.Resources.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    SourceFileLookUpBtn.Focus();
                    return;
                }
                // A missing destination folder is created before the tool starts; an empty
                // destination means only the source argument is passed.
                if (!string.IsNullOrEmpty(DestinationPath.Text))
                {
                    if (!Directory.Exists(DestinationPath.Text))
                    {
                        Directory.CreateDirectory(DestinationPath.Text);
                    }
                }
                string path = AMRegistryKit.GetFolderExe(DumpExp) + DumpExp;
                if (File.Exists(path))
                {
                	// Quoting keeps paths with spaces as a single argument.
                	dumpexpProc.StartInfo.Arguments = "\"" + SourceFileName.Text + "\"";
                	if (!string.IsNullOrEmpty(DestinationPath.Text))
                    {
                		// Backslashes before the closing quote are doubled, or the last would escape it.
                		dumpexpProc.StartInfo.Arguments += " \"" + System.Text.RegularExpressions.Regex.Replace(DestinationPath.Text, @"\\+$", "$0$0") + "\"";
                    }
                	dumpexpProc.StartInfo.FileName = path;
                	dumpexpProc.Start();
                    // The whole output is read before waiting, so the child cannot block on a full
                    // pipe while this thread waits for it to exit.
                    string Result = dumpexpProc.StandardOutput.ReadToEnd();
                    dumpexpProc.WaitForExit();
                    // Splitting on '\r' and '\n' separately leaves an empty entry for every CRLF
                    // pair; FilterReport ignores those because they are not longer than a tag.
                    string[] ResultReport = Result.Split("\r\n".ToCharArray());

                    if (dumpexpProc.ExitCode == 0)
                    {
                    	string[] unpackedPieces = FilterReport(ResultReport, "<PIEZAS>");
                        string[] unpackedMarkers = FilterReport(ResultReport, "<MARCADAS>");                        
                        string reportMessage = string.Empty;
                        string delimiter = "\r\n";
                        // Markers are listed before pieces, with a blank line between the
                        // sections. If neither tag matched, the report form still opens with empty
                        // text.
                        if (unpackedMarkers.GetLength(0) > 0)
                        {
                            reportMessage += Properties.Resources.UnpackedMarkers + delimiter;
                            for (int i = 0; i < unpackedMarkers.GetLength(0); i++)
                            {
                                reportMessage += unpackedMarkers[i] + delimiter;
                            }
                            reportMessage += string.Format(Properties.Resources.TotalMarkers, unpackedMarkers.GetLength(0)) + delimiter;
                            reportMessage += delimiter;
                        }
                        if (unpackedPieces.GetLength(0) > 0)
                        {
                            reportMessage += Properties.Resources.UnpackedPieces + delimiter;
                            for (int i = 0; i < unpackedPieces.GetLength(0); i++)
                            {
                                reportMessage += unpackedPieces[i] + delimiter;
                            }
                            // No delimiter follows the pieces total, so the report does not end
                            // with a blank line.
                            reportMessage += string.Format(Properties.Resources.TotalPieces, unpackedPieces.GetLength(0));
                        }
                        ReportForm rf = new ReportForm();
                        rf.ReportText = reportMessage;
                        rf.ShowDialog();
                        rf.Dispose();
                    }
                    else
                    {
                        // On failure, the tool's entire standard output becomes the error text.
                        MessageBox.Show(this, Result, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show(string.Format(Properties.Resources.WrongPathToDumpExp, path), Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (System.Exception ex)
            {
                // Failures from folder creation or process start land here and are both logged to
                // the console and shown.
                System.Console.WriteLine(ex.Message);
                MessageBox.Show(ex.Message, Properties.Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }          
        }
        
        /// <summary>
        /// Keeps lines that start with the tag and are longer than it. The character right after
        /// the tag is always skipped, then one leading space or tab, one '&lt;' and one trailing
        /// '&gt;' are stripped. For example, "&lt;PIEZAS&gt; &lt;A12&gt;" becomes "&lt;A12&gt;"
        /// after the skip, then "A12". A line of "&lt;PIEZAS&gt;x" leaves nothing and is dropped.
        /// </summary>
        private string[] FilterReport(string[] UnfiltredReportItems, string itemType)
        {
        	string filteredItem;
        	System.Collections.ArrayList filteredReport = new System.Collections.ArrayList() ;
        	if (UnfiltredReportItems != null && UnfiltredReportItems.GetLength(0) > 0)
            {
        		for (int i = 0; i < UnfiltredReportItems.GetLength(0); i++)
                {
        			// Requiring the line to be longer than the tag keeps Substring(itemType.Length
        			// + 1) within range.
        			if(UnfiltredReportItems[i].Length > itemType.Length && UnfiltredReportItems[i].Substring(0,itemType.Length) == itemType)
        			{
        				filteredItem = UnfiltredReportItems[i].Substring(itemType.Length + 1);
        				if (filteredItem.Length > 0 && (filteredItem[0]==' ' || filteredItem[0] == '\t'))
        				{
        					filteredItem = filteredItem.Remove(0,1);
        				}
        				if (filteredItem.Length > 0 && filteredItem[0] == '<')
        				{
        					filteredItem = filteredItem.Remove(0,1);
        				}
        				if (filteredItem.Length > 0 && filteredItem[filteredItem.Length-1] == '>')
        				{
        					filteredItem = filteredItem.Remove(filteredItem.Length - 1, 1);
        				}        				
        				if (filteredItem.Length > 0)
        				{
        					filteredReport.Add(filteredItem);
        				}
        			}
                }        		
            }
            // Returns an empty array, not null, when the input is null or nothing matched, so
            // callers can test the length directly.
            return (string[])filteredReport.ToArray(typeof(string));
        }  
        
        #endregion
        #region Lookup Handlers
        void SourceFileLookUpBtn_Click(object sender, System.EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = Properties.Resources.InvestronicaFileFilter;
            // The dialog opens on the currently entered file, and the text box changes only when
            // the user confirms.
            openFileDialog.FileName = SourceFileName.Text;
            openFileDialog.Multiselect = false;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                SourceFileName.Text = openFileDialog.FileName;
            }
        }
       
        void DestPathLookUpBtn_Click(object sender, System.EventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.ShowNewFolderButton = true;
            // Starts browsing at the current destination; a cancelled dialog leaves the text
            // unchanged.
            folderBrowserDialog.SelectedPath = DestinationPath.Text;
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                DestinationPath.Text = folderBrowserDialog.SelectedPath;
            }
        }
        #endregion
    }
}

/*
 * Runs the FireClone main window, which copies a module's memory to an image file and back over a
 * serial link. Settings are loaded from FireClone.bin at start-up and rewritten from the Settings
 * menu, and the serial port name they hold gates both copy operations. Reading opens a session
 * through a Strelec object, pulls 64-byte blocks into a MemoryImage and serializes it to a file.
 * Writing deserializes an image, checks the target, writes each row, then sets an access code and
 * resets. Apart from the missing-port check, every exit from an operation calls the private Close,
 * which disposes the Strelec and re-enables both buttons.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;

namespace FireClone
{
	/// <summary>
	/// Functions and data members for dialog class CFireCloneDlg.
	/// </summary>
	public class FireCloneDlg : Form
	{
		private Button ReadBtn;
		private Button WriteBtn;
		private TextBox LogEditBox;
		private MenuStrip MainMenu;
		private ToolStripMenuItem fileToolStripMenuItem;
		private ToolStripMenuItem exitToolStripMenuItem;
		private ToolStripMenuItem optionsToolStripMenuItem;
		private ToolStripMenuItem settingsToolStripMenuItem;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Link object for the current copy operation; each click handler creates a new one from
		/// fc.SerialPortName, and Close disposes it.
		/// </summary>
		private Strelec st;
		/// <summary>
		/// Memory image filled by a read or taken from a file for a write; it is replaced on every
		/// operation.
		/// </summary>
		private MemoryImage mi;
		/// <summary>
		/// Path picked in the last save or open dialog, also shown in the final status text.
		/// </summary>
		private string ImageFileName;
		/// <summary>
		/// Settings loaded in the constructor and rewritten by the Settings menu; its
		/// SerialPortName and DebugLevel steer both copy handlers.
		/// </summary>
		private FireCloneConfig fc;
		/// <summary>
		/// Determinate bar advanced one step per memory block; it is set up and stepped only when
		/// DebugLevel is 0.
		/// </summary>
		private ProgressBar progressBar;
		private Label Running_label;
		private Label Progress_label;
		private ToolTip toolTip1;
		/// <summary>
		/// Busy indicator, switched to Marquee while an operation runs and back to Blocks by Close.
		/// </summary>
		private ProgressBar progressBar1;
		private Label TextString;

		public string  				SerialPortName;
			
		/*
		 * Constructor
		 */ 
		public FireCloneDlg()
		{
			// Must run first, since everything below touches the controls it creates.
			InitializeComponent();

			Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
			Version version = assembly.GetName().Version;
			Text = String.Format("FireClone Rel: {0}.{1}", version.Major, version.Minor);

			// Button pictures are looked up next to the executable and are optional; a missing
			// file leaves the button without an image.
			string appPath = Path.GetDirectoryName(Application.ExecutablePath);

			string fileName = Path.Combine(appPath, "Read.gif");
			if(File.Exists(fileName))
			{
				ReadBtn.Image = Image.FromFile(fileName);
				ReadBtn.ImageAlign = ContentAlignment.MiddleRight;
			}

			fileName = Path.Combine(appPath, "Write.gif");
			if (File.Exists(fileName))
			{
				WriteBtn.Image = Image.FromFile(fileName);
				WriteBtn.ImageAlign = ContentAlignment.MiddleRight;
			}

			// Starting from defaults keeps fc non-null even when the file is absent or unreadable.
			// The relative name resolves against the current working directory, not appPath, and
			// it is the same path the Settings menu writes.
			fc = new FireCloneConfig();
			if (File.Exists("FireClone.bin"))
			{
				BinaryFormatter bFormat = new BinaryFormatter();   
				FileStream inFile = File.OpenRead("FireClone.bin");
				try
				{
					fc=(FireCloneConfig)bFormat.Deserialize(inFile);
				}
				catch (Exception)
				{
					// A settings file that cannot be read leaves the defaults.
				}
				inFile.Close();
			}

			// DebugLevel 0 shows the progress view, and any other value shows the log box instead.
			// The views are chosen only here, so a DebugLevel changed later takes effect at the
			// next start.
			if (fc.DebugLevel == 0)
			{
				LogEditBox.Visible = false;
				progressBar.Visible = true;
				TextString.Visible = true;
				Running_label.Visible = true;
				Progress_label.Visible = true;
			}
			else
			{
				LogEditBox.Visible = true;
				progressBar.Visible = false;
				TextString.Visible = false;
				Running_label.Visible = false;
				Progress_label.Visible = false;
			}
		}

		/// <summary>
		/// Creates and lays out every control and wires the click handlers; layout is suspended
		/// while properties are set and resumed at the end.
		/// </summary>
		public void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			ReadBtn = new Button();
			WriteBtn = new Button();
			LogEditBox = new TextBox();
			MainMenu = new MenuStrip();
			fileToolStripMenuItem = new ToolStripMenuItem();
			exitToolStripMenuItem = new ToolStripMenuItem();
			optionsToolStripMenuItem = new ToolStripMenuItem();
			settingsToolStripMenuItem = new ToolStripMenuItem();
			progressBar = new ProgressBar();
			Running_label = new Label();
			Progress_label = new Label();
			toolTip1 = new ToolTip(components);
			progressBar1 = new ProgressBar();
			TextString = new Label();
			MainMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// ReadBtn
			// 
			ReadBtn.Location = new Point(11, 27);
			ReadBtn.Name = "ReadBtn";
			ReadBtn.Size = new Size(160, 100);
			ReadBtn.TabIndex = 0;
			toolTip1.SetToolTip(ReadBtn, "Create image file from an existing system");
			ReadBtn.UseVisualStyleBackColor = true;
			ReadBtn.Click += new EventHandler(ReadBtn_Click);
			// 
			// WriteBtn
			// 
			WriteBtn.Location = new Point(180, 27);
			WriteBtn.Name = "WriteBtn";
			WriteBtn.Size = new Size(160, 100);
			WriteBtn.TabIndex = 1;
			toolTip1.SetToolTip(WriteBtn, "Create a system from an existing image file");
			WriteBtn.UseVisualStyleBackColor = true;
			WriteBtn.Click += new EventHandler(WriteBtn_Click);
			// 
			// LogEditBox
			// 
			LogEditBox.BackColor = SystemColors.Window;
			LogEditBox.Location = new Point(363, 129);
			LogEditBox.Multiline = true;
			LogEditBox.Name = "LogEditBox";
			LogEditBox.ReadOnly = true;
			LogEditBox.ScrollBars = ScrollBars.Vertical;
			LogEditBox.Size = new Size(332, 127);
			LogEditBox.TabIndex = 2;
			// 
			// MainMenu
			// 
			MainMenu.Items.AddRange(new ToolStripItem[] {
				fileToolStripMenuItem,
				optionsToolStripMenuItem});
			MainMenu.Location = new Point(0, 0);
			MainMenu.Name = "MainMenu";
			MainMenu.Size = new Size(353, 24);
			MainMenu.TabIndex = 3;
			MainMenu.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				exitToolStripMenuItem});
			fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			fileToolStripMenuItem.Size = new Size(35, 20);
			fileToolStripMenuItem.Text = "File";
			// 
			// exitToolStripMenuItem
			// 
			exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			exitToolStripMenuItem.Size = new Size(92, 22);
			exitToolStripMenuItem.Text = "Exit";
			exitToolStripMenuItem.Click += new EventHandler(exitToolStripMenuItem_Click);
			// 
			// optionsToolStripMenuItem
			// 
			optionsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				settingsToolStripMenuItem});
			optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
			optionsToolStripMenuItem.Size = new Size(56, 20);
			optionsToolStripMenuItem.Text = "Options";
			// 
			// settingsToolStripMenuItem
			// 
			settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
			settingsToolStripMenuItem.Size = new Size(113, 22);
			settingsToolStripMenuItem.Text = "Settings";
			settingsToolStripMenuItem.Click += new EventHandler(settingsToolStripMenuItem_Click);
			// 
			// progressBar
			// 
			progressBar.Location = new Point(12, 157);
			progressBar.Name = "progressBar";
			progressBar.Size = new Size(328, 31);
			progressBar.TabIndex = 3;
			// 
			// Running_label
			// 
			Running_label.AutoSize = true;
			Running_label.Location = new Point(9, 201);
			Running_label.MaximumSize = new Size(332, 30);
			Running_label.Name = "Running_label";
			Running_label.Size = new Size(50, 13);
			Running_label.TabIndex = 4;
			Running_label.Text = "Running:";
			Running_label.Visible = false;
			// 
			// Progress_label
			// 
			Progress_label.AutoSize = true;
			Progress_label.Location = new Point(9, 141);
			Progress_label.Name = "Progress_label";
			Progress_label.Size = new Size(51, 13);
			Progress_label.TabIndex = 2;
			Progress_label.Text = "Progress:";
			// 
			// progressBar1
			// 
			progressBar1.Location = new Point(11, 217);
			progressBar1.Name = "progressBar1";
			progressBar1.Size = new Size(329, 23);
			progressBar1.TabIndex = 5;
			progressBar1.Click += new EventHandler(progressBar1_Click);
			// 
			// TextString
			// 
			TextString.AutoSize = true;
			TextString.Location = new Point(15, 243);
			TextString.Name = "TextString";
			TextString.Size = new Size(0, 13);
			TextString.TabIndex = 8;
			// 
			// FireCloneDlg
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(353, 290);
			this.Controls.Add(TextString);
			this.Controls.Add(progressBar1);
			this.Controls.Add(Progress_label);
			this.Controls.Add(Running_label);
			this.Controls.Add(progressBar);
			this.Controls.Add(LogEditBox);
			this.Controls.Add(WriteBtn);
			this.Controls.Add(ReadBtn);
			this.Controls.Add(MainMenu);
			this.FormBorderStyle = FormBorderStyle.Fixed3D;
			this.MainMenuStrip = MainMenu;
			this.Name = "FireCloneDlg";
			this.Text = "FireClone";
			MainMenu.ResumeLayout(false);
			MainMenu.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Logs the name of the command that st.GetCommand() reports and is called right after each
		/// successful session, access-code or reset call. Any value outside the listed cases logs
		/// "Command not implemented". st must already be assigned.
		/// </summary>
		private void  UpdateLogEditBox ()
		{
			string message = "";
  			switch (st.GetCommand())
  			{
  				case CommandType.READ_RAM:            message = "READ_RAM";                             break;
  				case CommandType.READ_ROM:            message = "READ_ROM";                             break; 
				case CommandType.WRITE_RAM:           message = "WRITE_RAM";                            break; 
				case CommandType.WRITE_ROM:           message = "WRITE_ROM";                            break; 
				case CommandType.PROGRAM_MODE:        message = "PROGRAM_MODE";                         break; 
				case CommandType.NORMAL_MODE:         message = "NORMAL_MODE";                          break; 
				case CommandType.STOP_PC_SESSION:     message = "STOP_PC_SESSION";                      break; 
				case CommandType.START_PC_SESSION:    message = "START_PC_SESSION";                     break; 
  				case CommandType.RESET:               message = "RESET";                                break; 
  				default: message = "Command not implemented";                                           break; 										
			}

			LogEditBox.AppendText(message);
			LogEditBox.AppendText("\r\n");
		}	


   
		/***************************************************************************
		-- function: ReadBtn_Click
		--
		-- NOTES:	
		-- Read the module memory and save it to an image file.
		****************************************************************************/
		private void ReadBtn_Click(object sender, EventArgs e)
		{
			string message;
			string caption;
			int address;
			SaveFileDialog saveFileDialog1 = null;
			MessageBoxButtons buttons = MessageBoxButtons.OK;
			FileStream outFile = null;
			BinaryFormatter bFormat = null;
			byte[] romData = null;

			// The previous result text and the bar are cleared before any check, so a rejected
			// attempt still shows a clean state.
			TextString.Visible = false;
  			// Set current progress bar position to 0
  			progressBar.Value = 0;
			progressBar1.Style = ProgressBarStyle.Blocks;

			// Check if COM port is selected
			if(string.IsNullOrEmpty(fc.SerialPortName))
			{
				message = "Select serial port";
				caption = "ERROR";       // Give the MessageBox a caption
				MessageBox.Show(this, message, caption, buttons);
				// No Strelec exists yet on this path, so the buttons are re-enabled directly
				// instead of through Close.
				ReadBtn.Enabled = true;
				WriteBtn.Enabled = true;
				return;
			}

			// The link object is created before the file dialog, so a cancelled dialog still goes
			// through Close to dispose it.
			st = new Strelec(fc.SerialPortName);

			// Create a new SaveFileDialog
			saveFileDialog1 = new SaveFileDialog();

			//Set the default extension to FireClone files (*.fcl)
			saveFileDialog1.Filter = "FireClone files (*.fcl)|*.fcl|All files (*.*)|*.*";
			saveFileDialog1.FilterIndex = 1;
			saveFileDialog1.RestoreDirectory = true;

			// Show the dialog and get result.
			if (saveFileDialog1.ShowDialog() == DialogResult.OK) // Test result.
			{
				ImageFileName = saveFileDialog1.FileName;
			}
			else
			{
				Close();
				return;
			}

			// Both buttons stay locked for the whole transfer; every later return unlocks them
			// through Close.
			ReadBtn.Enabled = false;
			WriteBtn.Enabled = false;
 			progressBar1.Style = ProgressBarStyle.Marquee;
			// Repaints now so the disabled buttons and the marquee appear before the blocking
			// serial calls start.
			this.Refresh();
			LogEditBox.Text = "";
  			// Try to read from module.
  			LogEditBox.AppendText("Start PC Session");
			LogEditBox.AppendText("\r\n");
			
			// Start PC Session
			if(st.StartPcSession(0x11112222u) == 0)	
			{
				UpdateLogEditBox();
				LogEditBox.AppendText("PC Session Opened");
				LogEditBox.AppendText("\r\n");
  				LogEditBox.AppendText("Read RAM");
				LogEditBox.AppendText("\r\n");
			}
  			else
  			{
  				// Close runs before the message box, so the port is released and the buttons are
  				// enabled while the error is shown.
  				Close();
				message = "PC Session fail!!!";
				caption = "ERROR";       // Give the MessageBox a caption
				MessageBox.Show(this, message, caption, buttons);
				LogEditBox.AppendText(message);
				LogEditBox.AppendText("\r\n");
				return;
  			}

			// Any nonzero result aborts the read before any memory is requested.
			if (st.IsExpander() != 0)
			{
				LogEditBox.AppendText("Not an Expander!!!");
				LogEditBox.AppendText("\r\n");
				Close();
				return;
			}

			mi = new MemoryImage();

  			// Try to read from module.
  			if (fc.DebugLevel == 0)
  			{
  				// The loop below performs 128 steps, and PerformStep never goes past Maximum, so
  				// the bar stays full for the last step.
  				progressBar.Maximum = 0x007F;
  				progressBar.Minimum = 0;
  				progressBar.Step = 1;
  			}

			// Reads 64 bytes at a time from 0x6000 up to the block starting at 0x7FC0, which ends
			// at 0x7FFF. That is (0x7FC0 - 0x6000) / 64 + 1 = 128 blocks, or 8192 bytes in all.
			for (address = 0x6000; address <= 0x7FC0; address = address + 64)
			{
				if(st.ReadRom((ushort)address, 64) == 0)
				{
					LogEditBox.AppendText(
						"Read address 0x" +
						address.ToString("X") + 
						"\r\n");

					// GetAnswer returns the bytes of the ReadRom just issued, so it is fetched
					// before the next read. Each block is stored under its start address.
					romData = st.GetAnswer();
					mi.AddRow(address, romData);

					if (fc.DebugLevel == 0)
					{
						progressBar.PerformStep();
					}
					// DoEvents keeps the window painting during the loop; the 100 ms pause per
					// block adds at least 12.8 s over the 128 blocks.
					Application.DoEvents();
					System.Threading.Thread.Sleep(100);
				}
				else
					
				{
					Close();
					message="FAILED to read address 0x" + address.ToString("X");
					caption = "ERROR";              
					MessageBox.Show(this, message, caption, buttons);
					LogEditBox.AppendText(message);
					return;
				}
			}

			// Create an instance of the BinaryFormatter class.
			bFormat = new BinaryFormatter();

			// The using block closes the file even when Serialize throws, and any failure here
			// discards the image that was read.
			try
			{
				// Open file for writing.
				using (outFile = File.Create(ImageFileName))
				{
					// Serialize memory image and write to file.
					bFormat.Serialize(outFile, mi);
				}
			}
			catch (Exception)
			{
				Close();
				message = "Write File Error!!!";
				caption = "ERROR";
				MessageBox.Show(this, message, caption, buttons);
				LogEditBox.AppendText(message);
				return;
			}
 
 			Close();
			message = "End of copy.";
			caption = "Copy to file";
			MessageBox.Show(this, message, caption, buttons);

			// Only the progress view gets the summary label; the log box always receives the same
			// text.
			if (fc.DebugLevel == 0)
			{
				TextString.Text = "System saved to:" + "\r\n" + ImageFileName;
				TextString.Visible = true;
			}

			LogEditBox.AppendText("End of copy!!!");
			LogEditBox.AppendText("\r\n");
			LogEditBox.AppendText("System saved to ");
			LogEditBox.AppendText(ImageFileName);
			LogEditBox.AppendText("\r\n");
		}


 
		/***************************************************************************
		-- function: WriteBtn_Click
		--
		-- NOTES:	
		-- Write a memory image from file to the module.
		****************************************************************************/
		private void WriteBtn_Click(object sender, EventArgs e)
		{
			string message;
			string caption;
			MessageBoxButtons buttons = MessageBoxButtons.OK;
			MemoryItem mItem = null;
			OpenFileDialog openFileDialog1 = null;
			int i,j;
			FileStream inFile = null;
			byte[] buffer = null;
			BinaryFormatter bFormat = null;

			TextString.Visible = false;
  			// Set current progress bar position to 0
  			progressBar.Value = 0;
			progressBar1.Style = ProgressBarStyle.Blocks;

			// Check if COM port is selected
			if(string.IsNullOrEmpty(fc.SerialPortName))
			{
				message = "Select serial port";
				caption = "ERROR";       // Give the MessageBox a caption
				MessageBox.Show(this, message, caption, buttons);
				progressBar1.Style = ProgressBarStyle.Blocks;
				ReadBtn.Enabled = true;
				WriteBtn.Enabled = true;
				return;
			}

			// As in the read path, the link is created before the file dialog and is disposed by
			// Close on cancel.
			st = new Strelec(fc.SerialPortName);

			// Create a new OpenFileDialog
			openFileDialog1 = new OpenFileDialog();
			// Set the default extension to FireClone files (*.fcl)
			openFileDialog1.Filter = "FireClone files (*.fcl)|*.fcl|All files (*.*)|*.*";
			openFileDialog1.FilterIndex = 1;
			openFileDialog1.RestoreDirectory = true;

			// Show the dialog and get result.
			if (openFileDialog1.ShowDialog() == DialogResult.OK) // Test result.
			{
				ImageFileName = openFileDialog1.FileName;
			}
			else
			{
				Close();
				return;
			}

			ReadBtn.Enabled = false;
			WriteBtn.Enabled = false;
			progressBar1.Style = ProgressBarStyle.Marquee;
			this.Refresh();

			// Overwritten by the deserialized image below; on a read error the method returns with
			// this empty image left in place.
			mi = new MemoryImage();

			// Create an instance of the BinaryFormatter class that makes only the types of an image.
			bFormat = new BinaryFormatter();
			bFormat.Binder = new MemoryImageBinder();

			// Any failure to open or decode the file ends the operation before the module is
			// contacted, including a file that holds another type and so fails the cast.
			try
			{
				// Deserialize memory image from file.  
				using (inFile = File.OpenRead(ImageFileName))
				{
					mi = (MemoryImage)bFormat.Deserialize(inFile);
				}
			}
			catch (Exception)
			{
				Close();
				message = "Read File Error!!!";
				caption = "ERROR";
				MessageBox.Show(this, message, caption, buttons);
				LogEditBox.AppendText(message);
				return;
			}

			LogEditBox.AppendText("Image File Read!!!");
			LogEditBox.AppendText("\r\n");
			
			// Start PC Session
			LogEditBox.AppendText("Start PC Session");
			LogEditBox.AppendText("\r\n");
			if (st.StartPcSession(0x11112222u) == 0)
			{
				UpdateLogEditBox();
				LogEditBox.AppendText("PC Session Opened");
				LogEditBox.AppendText("\r\n");
			}
			else
			{
				Close();
				message = "PC Session fail!!!";
				caption = "ERROR";       // Give the MessageBox a caption
				MessageBox.Show(this, message, caption, buttons);
				LogEditBox.AppendText(message);
				LogEditBox.AppendText("\r\n");
				return;
			}

			// A nonzero result asks the user. Only an explicit No aborts, and Yes carries on with
			// the write.
			if (st.IsClean() != 0)
			{
				message = "The Translator is not clean! Continue?";
				caption = "Translator not clean";
				buttons = MessageBoxButtons.YesNo;
				DialogResult dr = MessageBox.Show(this, message, caption, buttons);
				if (dr == DialogResult.No)
				{
					LogEditBox.AppendText("Abort by user!!!");
					LogEditBox.AppendText("\r\n");
					Close();
					return;
				}
			}

			// Later message boxes reuse this variable, so it goes back to a single OK button after
			// the Yes/No prompt.
			buttons = MessageBoxButtons.OK;

			// Start PC Session
			if (st.StartPcSession(0x11112222u) == 0)
			{
				UpdateLogEditBox();
				LogEditBox.AppendText("PC Session Opened");
				LogEditBox.AppendText("\r\n");
				LogEditBox.AppendText("Read RAM");
				LogEditBox.AppendText("\r\n");
			}
			else
			{
				Close();
				message = "PC Session fail!!!";
				caption = "ERROR";       // Give the MessageBox a caption
				MessageBox.Show(this, message, caption, buttons);
				LogEditBox.AppendText("PC Session FAIL!!!");
				LogEditBox.AppendText("\r\n");
				return;
			}

			// Try to write to device.
			if (fc.DebugLevel == 0)
			{
				// One step per row, so the bar reaches Maximum exactly when the last row is
				// written.
				progressBar.Maximum = mi.Size;
				progressBar.Minimum = 0;
				progressBar.Step = 1;
			}

			// Rows are written in the image's stored order. The first failure stops the loop, and
			// the rows before it stay written.
			for (i = 0; i < mi.Size; i++)
			{
				mItem = mi.GetRow(i);

				// The casts keep only the low bits, so an address must fit 0..0xFFFF and a length
				// 0..255; a length of 300 would be sent as 44.
				if (st.WriteRom((ushort)mItem.Address, (byte)mItem.DataLength, mItem.GetBuffer()) == 0)
				{
					buffer = mItem.GetBuffer();
					LogEditBox.AppendText("\r\n" + "Write at address 0x" + mItem.Address.ToString("X") + "\r\n");
					for (j = 0; j < mItem.DataLength; j++)
					{
						// Bytes are logged in hex without padding, so 0x0A shows as "A" and 0xFF
						// as "FF".
						LogEditBox.AppendText(buffer[j].ToString("X") + " ");
					}

					if (fc.DebugLevel == 0)
					{
						progressBar.PerformStep();
					}
				}
				else
  				{
  					Close();
					message="FAILED to write at address 0x" + mItem.Address.ToString("X");
					caption = "ERROR";              
					MessageBox.Show(this, message, caption, buttons);
					LogEditBox.AppendText(message);
					return;
  				}
				// DoEvents keeps the window responsive; no delay is added between rows here.
				Application.DoEvents();
			}

			// Runs only after every row has been written. This call and the reset below each abort
			// with their own message on failure.
			if (st.SetAccessCode(0x11112222u, 0x11112222u) == 0)
			{
				UpdateLogEditBox();
				LogEditBox.AppendText("Set Access Code");
				LogEditBox.AppendText("\r\n");
			}
			else
			{
				Close();
				message = "Set Access Code fail!!!";
				caption = "ERROR";       // Give the MessageBox a caption
				MessageBox.Show(this, message, caption, buttons);
				LogEditBox.AppendText("ACCESS CODE FAIL!!!");
				LogEditBox.AppendText("\r\n");
				return;
			}

			if (st.Reset() == 0)
			{
				UpdateLogEditBox();
				LogEditBox.AppendText("RESET");
				LogEditBox.AppendText("\r\n");
			}
			else
			{
				Close();
				message = "RESET fail!!!";
				caption = "ERROR";       // Give the MessageBox a caption
				MessageBox.Show(this, message, caption, buttons);
				LogEditBox.AppendText("RESET FAIL!!!");
				LogEditBox.AppendText("\r\n");
				return;
			}

			Close();
			message = "End of copy.";
			caption = "Copy from file";
			MessageBox.Show(this, message, caption, buttons);

			if (fc.DebugLevel == 0)
			{
				TextString.Text = "System copyed from:" + "\r\n" + ImageFileName;
				TextString.Visible = true;
			}

			LogEditBox.AppendText("End of copy!!!");
			LogEditBox.AppendText("\r\n");
		}

 

		/***************************************************************************
		-- function: exitToolStripMenuItem_Click
		--
		-- NOTES:
		-- Close FireClone application.
		****************************************************************************/
		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Ends the message loop for the whole application, unlike the private Close below,
			// which only ends an operation.
			Application.Exit();
		}



		/***************************************************************************
		-- function: settingsToolStripMenuItem_Click
		--
		-- NOTES:
		-- Show dialog for global settings.
		****************************************************************************/
		private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			FileStream out_file;
			MessageBoxButtons buttons;
			SettingsDlg settingsDlg = null;
			string caption = null; 
			string message = null; 
			BinaryFormatter bFormat = null;
			out_file = null;

			// The dialog gets the live settings object; only ComPort is copied back explicitly,
			// and only on OK.
			settingsDlg = new SettingsDlg(fc);

			if (settingsDlg.ShowDialog() == DialogResult.OK)
			{
				fc.SerialPortName = settingsDlg.ComPort;

				//  Try to serialize configuration to file.
				bFormat = new BinaryFormatter();

				// The whole settings object goes to the same relative FireClone.bin that the
				// constructor reads, so the port choice survives a restart. A failure only shows a
				// message and keeps the new values in memory.
				try
				{
					// Open file for writing.
					out_file = File.Create("FireClone.bin");

					// Serialize configuration and write to file.
					bFormat.Serialize(out_file, fc);
					out_file.Close();
				}
				catch (Exception )
				{
					buttons = MessageBoxButtons.OK;
					message = "Write File Error!!!";           
					caption = "ERROR";             
					MessageBox.Show(this, message, caption, buttons);
				}
			}
		}


  
		/***************************************************************************
		-- function: Close
		--
		-- NOTES:
		-- Release the serial connection and enable the buttons.
		****************************************************************************/
		void  Close()
		{
			// Declared without override, this method hides Form.Close, so every Close() call in
			// this class lands here and the window stays open. st is disposed but left assigned,
			// and each handler assigns a new one before use.
			if (st != null)
				st.Dispose();
			progressBar1.Style = ProgressBarStyle.Blocks;
			ReadBtn.Enabled = true;
			WriteBtn.Enabled = true;
		}

		private void progressBar1_Click(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Standard dispose pattern: the component container that holds the tool tip is released
		/// only on explicit disposal, and the base class always runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					if (components != null)
					{
						components.Dispose();
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
			else
			{
				base.Dispose(disposing);
			}
		}
	}
}

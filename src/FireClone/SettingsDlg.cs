/*
 * Lists the machine's serial ports in a combo box and preselects the one named in a
 * FireCloneConfig. On Ok, it copies the chosen name into the public ComPort field for the caller
 * to read afterwards. Ok and Cancel carry DialogResult values, which end a ShowDialog call. Cancel
 * leaves ComPort unchanged.
 */
using System;
using System.IO.Ports;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FireClone
{
    public class SettingsDlg : Form
    {
        private Label label1;

        private ComboBox ComPortCombo;

        private Button OkBtn;

        private Button CancelBtn;

        public string ComPort;

        private System.ComponentModel.Container components = null;

        private FireCloneConfig fc;

        public SettingsDlg(FireCloneConfig passed_fc)
        {
            // built stays false if InitializeComponent or PopulateComList throws, so the finally
            // block disposes the half-built form while the exception still propagates.
            bool built = false;
            try
            {
                this.InitializeComponent();
                // fc must be assigned before PopulateComList, which reads fc.SerialPortName.
                this.fc = passed_fc;
                this.PopulateComList();
                built = true;
            }
            finally
            {
                if (!built)
                {
                    this.Dispose(true);
                }
            }
        }

        private void DisposeComponents()
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.ComPortCombo = new System.Windows.Forms.ComboBox();
            this.OkBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(54, 51);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(50, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "ComPort:";
            // 
            // ComPortCombo
            // 
            this.ComPortCombo.FormattingEnabled = true;
            this.ComPortCombo.Location = new System.Drawing.Point(110, 48);
            this.ComPortCombo.Name = "ComPortCombo";
            this.ComPortCombo.Size = new System.Drawing.Size(108, 21);
            this.ComPortCombo.TabIndex = 1;
            // 
            // OkBtn
            // 
            this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkBtn.Location = new System.Drawing.Point(98, 159);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new System.Drawing.Size(75, 23);
            this.OkBtn.TabIndex = 2;
            this.OkBtn.Text = "Ok";
            this.OkBtn.UseVisualStyleBackColor = true;
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // CancelBtn
            // 
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Location = new System.Drawing.Point(231, 159);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(75, 23);
            this.CancelBtn.TabIndex = 3;
            this.CancelBtn.Text = "Cancel";
            this.CancelBtn.UseVisualStyleBackColor = true;
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // SettingsDlg
            // 
            this.AcceptButton = this.OkBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.CancelBtn;
            this.ClientSize = new System.Drawing.Size(404, 201);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.OkBtn);
            this.Controls.Add(this.ComPortCombo);
            this.Controls.Add(this.label1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingsDlg";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Settings";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void PopulateComList()
        {
            int index;
            string portName;
            string[] portnames = null;
            int selectedIndex = 0;
            try
            {
                portnames = SerialPort.GetPortNames();                
            }
            catch (Win32Exception)
            {
                return;
            }
            for (index = 0; index < portnames.Length; index++)
            {
                portName = portnames[index];
                this.ComPortCombo.Items.Add(portName);
                // Selects the saved port if present; otherwise the first listed port is selected,
                // since selectedIndex starts at 0.
                if (portName == this.fc.SerialPortName)
                {
                    selectedIndex = this.ComPortCombo.Items.Count - 1;
                }
            }
            // Setting SelectedIndex on an empty combo would throw, hence the count check.
            if (this.ComPortCombo.Items.Count > 0)
            {
                this.ComPortCombo.SelectedIndex = selectedIndex;
            }
        }

        private void OkBtn_Click(object sender, EventArgs e)
        {
            // With nothing selected, ComPort keeps its previous value, which is null if it was
            // never set.
            if (ComPortCombo.SelectedItem != null)
            {
                this.ComPort = ComPortCombo.SelectedItem.ToString();
            }
        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}

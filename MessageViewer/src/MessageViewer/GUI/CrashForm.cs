/*
 * Shows a crash report in a read-only memo inside a modal dialog and can mail it through Mapi to
 * recipients taken from settings. Callers set Text and then call Show. Show enables the send
 * checkbox only when Mapi.CanSend is true and ticks it by default. Pressing OK sends the report if
 * the box is ticked, shows an error if sending throws, and closes the dialog either way.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.XtraEditors;

using MessageViewer.Helpers;

namespace MessageViewer.GUI
{
	public class CrashForm : DevExpress.XtraEditors.XtraForm
	{
		
		private DevExpress.XtraEditors.MemoEdit _memotext;
		private DevExpress.XtraEditors.SimpleButton _button_ok;
		private DevExpress.XtraEditors.CheckEdit _can_send;

		/// <summary>
		/// Only the platform newline splits lines, and StringSplitOptions.None keeps empty lines,
		/// so "a" + NewLine + NewLine + "b" becomes three lines.
		/// </summary>
		private string[] _line_seps = {Environment.NewLine};
		/// <summary>
		/// Read once when the form is constructed; "x,y" yields two recipients, and spaces after
		/// commas are kept.
		/// </summary>
		private string[] _recipients = 
			Context.Settings.CrashReportRecipient.Split(',');
		
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public CrashForm()
		{
			InitializeComponent();
		}

		public void Show()
		{
			_can_send.Enabled = Mapi.CanSend;
			_can_send.Checked = _can_send.Enabled;
			// Blocks until the dialog closes.
			ShowDialog();
		}

		public string Text
		{
			get
			{
				return _memotext.Text;
			}
			set
			{
				_memotext.Lines = 
					value.Split(_line_seps, StringSplitOptions.None);
			}
		}


		private void _ButtonOk_Click(object sender, System.EventArgs e)
		{
			if(_can_send.Checked)
			{
				try
				{
					Mapi.Send(
						Text,
						Context.Settings.CrashReportSubject,
						_recipients);
				}
				catch
				{
					// Any exception from Mapi.Send ends up here, and the dialog still closes with
					// OK.
					Watcher.ShowError(LiteLocalizer.ErrCantSendErrorReport);
				}
			}
			DialogResult = DialogResult.OK;
		}

		private void CrashForm_Load(object sender, System.EventArgs e)
		{
			// Uses base.Text because Text is redefined in this class to mean the memo contents.
			base.Text = LiteLocalizer.FormCaptionCrash;
			_can_send.Text = LiteLocalizer.CtlTextSendReport;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CrashForm));
			_memotext = new DevExpress.XtraEditors.MemoEdit();
			_button_ok = new DevExpress.XtraEditors.SimpleButton();
			_can_send = new DevExpress.XtraEditors.CheckEdit();
			((System.ComponentModel.ISupportInitialize)(_memotext.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(_can_send.Properties)).BeginInit();
			SuspendLayout();
			// 
			// _memotext
			// 
			_memotext.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			_memotext.Location = new System.Drawing.Point(3, 3);
			_memotext.Name = "_memotext";
			_memotext.Properties.ReadOnly = true;
			_memotext.Size = new System.Drawing.Size(566, 301);
			_memotext.TabIndex = 0;
			// 
			// _button_ok
			// 
			_button_ok.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			_button_ok.Location = new System.Drawing.Point(483, 316);
			_button_ok.Name = "_button_ok";
			_button_ok.Size = new System.Drawing.Size(75, 23);
			_button_ok.TabIndex = 1;
			_button_ok.Text = "Ok";
			_button_ok.Click += new System.EventHandler(_ButtonOk_Click);
			// 
			// _can_send
			// 
			_can_send.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			_can_send.Location = new System.Drawing.Point(12, 315);
			_can_send.Name = "_can_send";
			_can_send.Properties.Caption = "Send report to support";
			_can_send.Size = new System.Drawing.Size(142, 19);
			_can_send.TabIndex = 2;

			
			
			// 
			// CrashForm
			// 
			AcceptButton = _button_ok;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(570, 345);
			Controls.Add(_can_send);
			Controls.Add(_button_ok);
			Controls.Add(_memotext);
			Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			Name = "CrashForm";
			base.Text = "CrashForm";
			Load += new System.EventHandler(CrashForm_Load);
			((System.ComponentModel.ISupportInitialize)(_memotext.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(_can_send.Properties)).EndInit();
			ResumeLayout(false);

		}
	}
}

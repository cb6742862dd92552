/*
 * Lays out a message view as a header control docked across the top above a body control that
 * fills the remaining space; the constructor only builds and arranges these two children.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Zaltenor.Mail;
using DevExpress.XtraEditors;
using Zaltenor.Toys;

namespace MessageViewer.GUI
{
	public class MessageViewControl : XtraUserControl
	{
		private MessageHeaderControl messageHeaderControl;
		/// <summary>
		/// Docked Fill and added before the header docked Top; in WinForms the control added last
		/// is docked first, so the header takes the top 165 pixels and the body fills the rest.
		/// </summary>
		private MessageBodyControl axMessageViewerCtl;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Layout stays suspended while both children are configured and added, then resumes
		/// without forcing an immediate layout pass.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageViewControl));
            this.messageHeaderControl = new MessageViewer.GUI.MessageHeaderControl();
            this.axMessageViewerCtl = new MessageViewer.GUI.MessageBodyControl();
            ((System.ComponentModel.ISupportInitialize)(this.axMessageViewerCtl)).BeginInit();
            this.SuspendLayout();
            // 
            // axMessageViewerCtl
            // 
            this.axMessageViewerCtl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axMessageViewerCtl.Enabled = true;
            this.axMessageViewerCtl.Location = new System.Drawing.Point(0, 165);
            this.axMessageViewerCtl.Name = "axMessageViewerCtl";
                        this.axMessageViewerCtl.Size = new System.Drawing.Size(488, 305);
            this.axMessageViewerCtl.TabIndex = 1;
            // 
            // messageHeaderControl
            // 
            this.messageHeaderControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.messageHeaderControl.IncludedAttachments = true;
            this.messageHeaderControl.Location = new System.Drawing.Point(0, 0);
            this.messageHeaderControl.Name = "messageHeaderControl";
            this.messageHeaderControl.Size = new System.Drawing.Size(488, 165);
            this.messageHeaderControl.TabIndex = 0;
            // 
            // MessageViewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.axMessageViewerCtl);
            this.Controls.Add(this.messageHeaderControl);
            this.Name = "MessageViewControl";
            this.Size = new System.Drawing.Size(488, 470);
            ((System.ComponentModel.ISupportInitialize)(this.axMessageViewerCtl)).EndInit();
            this.ResumeLayout(false);

        }
		private System.ComponentModel.IContainer components = null;
        public MessageViewControl()
        {
            InitializeComponent();
        }
    }
}

using Zaltenor.Mail;
using Zaltenor.MV.Actions;
using Zaltenor.Toys;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Localizer = MessageViewer.LiteLocalizer;

namespace Zaltenor.MV.Ribbon
{
    public class WebViewActionsHandler
    {
        /// <summary>
        /// Builds two context menus owned by the form's component container, so the container
        /// disposes them: an attachment menu (Open, Open With, separator, Save, Save As, Save All)
        /// and an address menu with one localized Copy item.
        /// </summary>
        public WebViewActionsHandler(IMailDisplayForm form)
        {
            _mailDisplayForm = form;

            _ctxMnuAtt = new ContextMenuStrip(form.Components);

            openToolStripMenuItem = new ToolStripMenuItem();
            openWithToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator = new ToolStripSeparator();
            saveToolStripMenuItem = new ToolStripMenuItem();
            saveAsToolStripMenuItem = new ToolStripMenuItem();
            saveAllToolStripMenuItem = new ToolStripMenuItem();

            _ctxMnuEmailAddress = new ContextMenuStrip(form.Components);
            copyToolStripMenuItem = new ToolStripMenuItem();

            _ctxMnuAtt.Items.AddRange(new ToolStripItem[]
            {
                this.openToolStripMenuItem,
                this.openWithToolStripMenuItem,
                this.toolStripSeparator,
                this.saveToolStripMenuItem,
                this.saveAsToolStripMenuItem,
                this.saveAllToolStripMenuItem
            });

            _ctxMnuAtt.Name = "_ctxMnuAtt";
            _ctxMnuAtt.Size = new System.Drawing.Size(138, 120);

            openToolStripMenuItem.Name = "openToolStripMenuItem";
            openToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            openToolStripMenuItem.Text = "Open";
            openToolStripMenuItem.Click += OpenToolStripMenuItem_Click;
            
            openWithToolStripMenuItem.Name = "openWithToolStripMenuItem";
            openWithToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            openWithToolStripMenuItem.Text = "Open With...";
            openWithToolStripMenuItem.Click += OpenWithToolStripMenuItem_Click;

            toolStripSeparator.Name = "toolStripSeparator";
            toolStripSeparator.Size = new System.Drawing.Size(134, 6);

            saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            saveToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            saveToolStripMenuItem.Text = "Save";
            saveToolStripMenuItem.Click += SaveToolStripMenuItem_Click;

            saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            saveAsToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            saveAsToolStripMenuItem.Text = "Save As...";
            saveAsToolStripMenuItem.Click += SaveAsToolStripMenuItem_Click;
            
            saveAllToolStripMenuItem.Name = "saveAllToolStripMenuItem";
            saveAllToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            saveAllToolStripMenuItem.Text = "Save All";
            saveAllToolStripMenuItem.Click += SaveAllToolStripMenuItem_Click;

            // _ctxMnuEmailAddress
            _ctxMnuEmailAddress.Items.AddRange(new ToolStripItem[]
            {
                this.copyToolStripMenuItem,
            });
            
            _ctxMnuEmailAddress.Name = "contextMenuStrip1";
            _ctxMnuEmailAddress.Size = new System.Drawing.Size(153, 48);
            
            copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            copyToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            copyToolStripMenuItem.Text = Localizer.ContextMenu_Copy;
            copyToolStripMenuItem.Click += CopyToolStripMenuItem_Click;
        }

        /// <summary>
        /// Every message is first read as MouseDownInfo to get its Key; a 'mouseclick' message is
        /// read a second time as MouseClickInfo to get the button number.
        /// </summary>
        public void HandleMessage(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            IMailItem mailItem = _mailDisplayForm.MailItem;

            var message = JsonSerializer.Deserialize<MouseDownInfo>(e.WebMessageAsJson);

            if(message.Key == "mousedown")
            {
                // Both menus are hidden before a new link is processed, so a menu from an earlier
                // click does not stay open.
                _ctxMnuAtt.Hide();
                _ctxMnuEmailAddress.Hide();
                ProcessLinkClick(mailItem, message.Value.Href, message.Value.X, message.Value.Y);
            }
            else if(message.Key == "mouseclick")
            {
                var clickMessage = JsonSerializer.Deserialize<MouseClickInfo>(e.WebMessageAsJson);
                mouseButton = clickMessage.Value.Button;
            }
            else if(message.Value.Href != null)
            {
                ProcessLinkClick(mailItem, message.Value.Href, message.Value.X, message.Value.Y);
            }
        }
        /// <summary>
        /// Does nothing for a null href. Attachment links take priority over mailto links; a mailto
        /// link reacts only to button 3, and any other link is ignored here.
        /// </summary>
        private void ProcessLinkClick(IMailItem mailItem, string href, int x, int y)
        {
            if (href == null) return;

            Regex attachmentLink = new Regex("attachment://(?<attachmentIndex>[0-9]*)");
            System.Text.RegularExpressions.Match attachmentMatch = attachmentLink.Match(href);

            Regex mailtoLink = new Regex("mailto:(?<address>.*)");
            System.Text.RegularExpressions.Match mailtoMatch = mailtoLink.Match(href);

            if (attachmentMatch.Success)
            {
                //a attachment link has been clicked
                int attIndex = int.TryParse(attachmentMatch.Groups["attachmentIndex"].Value, out int parsed) ? parsed : -1;
                // Indexes outside the current message's attachments, and links with no index or one
                // too large for an int, are ignored rather than passed on.
                if (attIndex >= 0 && attIndex < mailItem.AttachmentCount)
                {
                    // Button 1 opens the attachment directly and button 3 shows the menu; any
                    // other value, including 0 before the first click message, does nothing.
                    if (mouseButton == 1) //left mouse button
                    {
                        ProcessAttachment(OpenAttachmentType.Open, attIndex);
                    }
                    else if (mouseButton == 3)
                    {
                        // Open With is disabled when ShellExecute.IsExecFileName returns true for
                        // the attachment's file name.
                        openWithToolStripMenuItem.Enabled = !ShellExecute.IsExecFileName(mailItem.GetAttachmentFileName(attIndex));
                        // The menu item handlers read this Tag back and cast it to int.
                        _ctxMnuAtt.Tag = attIndex;
                        // x and y are used as coordinates relative to the WebView2 control.
                        _ctxMnuAtt.Show(_mailDisplayForm.WebView2, new Point(x, y));
                    }
                }
            }
            else if(mailtoMatch.Success && mouseButton == 3)
            {
                string email = mailtoMatch.Groups["address"].Value;
                _ctxMnuEmailAddress.Tag = email;
                _ctxMnuEmailAddress.Show(_mailDisplayForm.WebView2, new Point(x, y));
            }
        }

        /// <summary>
        /// Copies the address that ProcessLinkClick left in the menu's Tag.
        /// </summary>
        private void CopyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Clipboard.SetText((string)_ctxMnuEmailAddress.Tag);
        }
        /// <summary>
        /// Each attachment item reads the index left in the Tag when the menu was shown.
        /// </summary>
        private void OpenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ProcessAttachment(OpenAttachmentType.Open, (int)_ctxMnuAtt.Tag);
        }
        private void OpenWithToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ProcessAttachment(OpenAttachmentType.OpenWith, (int)_ctxMnuAtt.Tag);
        }
        private void SaveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ProcessAttachment(OpenAttachmentType.Save, (int)_ctxMnuAtt.Tag);
        }
        private void SaveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ProcessAttachment(OpenAttachmentType.SaveAs, (int)_ctxMnuAtt.Tag);
        }
        private void SaveAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ProcessAttachment(OpenAttachmentType.SaveAll);
        }

        /// <summary>
        /// Checks the index against the mail item the form holds at click time; an out-of-range
        /// index does nothing.
        /// </summary>
        private void ProcessAttachment(OpenAttachmentType type, int attindex)
        {
            if (attindex >= 0 && attindex < _mailDisplayForm.MailItem.AttachmentCount)
            {
                ActionProcessAttachment action = new ActionProcessAttachment(_mailDisplayForm.MailItem, attindex, type);
                action.Run();
            }
        }
        /// <summary>
        /// Save All takes no index and passes the whole mail item to ActionProcessAttachment.
        /// </summary>
        private void ProcessAttachment(OpenAttachmentType type)
        {
            ActionProcessAttachment action = new ActionProcessAttachment(_mailDisplayForm.MailItem, type);
            action.Run();
        }

        private readonly IMailDisplayForm _mailDisplayForm;
        private readonly ContextMenuStrip _ctxMnuAtt;
        private readonly ContextMenuStrip _ctxMnuEmailAddress;
        private readonly ToolStripMenuItem openToolStripMenuItem;
        private readonly ToolStripMenuItem openWithToolStripMenuItem;
        private readonly ToolStripMenuItem saveToolStripMenuItem;
        private readonly ToolStripMenuItem saveAsToolStripMenuItem;
        private readonly ToolStripSeparator toolStripSeparator;
        private readonly ToolStripMenuItem saveAllToolStripMenuItem;
        private readonly ToolStripMenuItem copyToolStripMenuItem;
        /// <summary>
        /// Last button number from a 'mouseclick' message (1 left, 3 right, as in the browser's
        /// event.which); 0 until the first such message arrives.
        /// </summary>
        private int mouseButton = 0;
    }

    /// <summary>
    /// JSON shape of the posted messages. System.Text.Json matches property names case-sensitively
    /// by default, so these names must match the keys the page script posts.
    /// </summary>
    public class MouseDownInfo
    {
        public MouseDownInfo() { }

        public string Key { get; set; }
        public MouseDownValue Value { get; set; }
    }

    public class MouseDownValue
    {
        public MouseDownValue() { }

        public int X { get; set; }
        public int Y { get; set; }
        public string Href { get; set; }
    }

    /// <summary>
    /// Second reading of the same message, taking Value.Button instead of position and link.
    /// </summary>
    public class MouseClickInfo
    {
        public MouseClickInfo() { }

        public string Key { get; set; }
        public MouseClickValue Value { get; set; }
    }

    public class MouseClickValue
    {
        public MouseClickValue() { }
        public int Button { get; set; }
    }
}

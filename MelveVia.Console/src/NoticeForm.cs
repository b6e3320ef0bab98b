/*
 * Shows a fixed-size dialog with a message, an optional link opened through the shell, and an OK
 * button returning DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using MelveVia.Migrate.Common.UI;

public sealed class NoticeForm : SingletonForm
{
    private string message;
    private bool showLink;
    private IContainer components;
    private Label messageLabel;
    private LinkLabel linkLabel;
    private Button okButton;
    /// <summary>
    /// Values are only stored here; the Load handler copies them into the label text and the link's
    /// visibility.
    /// </summary>
    public NoticeForm(string message, bool showLink)
    {
        InitializeComponent();
        this.message = message;
        this.showLink = showLink;
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NoticeForm));
        messageLabel = new Label();
        linkLabel = new LinkLabel();
        okButton = new Button();
        base.SuspendLayout();
        messageLabel.Location = new Point(12, 81);
        messageLabel.Name = StringResolver.GetString(232539702);
        messageLabel.Size = new Size(452, 36);
        messageLabel.TabIndex = 0;
        messageLabel.Text = StringResolver.GetString(232539653);
        linkLabel.AutoSize = true;
        linkLabel.Location = new Point(12, 117);
        linkLabel.Name = StringResolver.GetString(232540085);
        linkLabel.Size = new Size(101, 13);
        linkLabel.TabIndex = 1;
        linkLabel.TabStop = true;
        linkLabel.Text = StringResolver.GetString(232540036);
        linkLabel.Visible = false;
        linkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler((object sender, LinkLabelLinkClickedEventArgs e) =>
        {
            try
            {
                new Process()
                {
                    StartInfo = {
                        UseShellExecute = true,
                        FileName = StringResolver.GetString(232541071)
                    }
                }.Start();
            }
            catch (Exception ex)
            {
                base.ThreadSafeShowMessageBox(StringResolver.GetString(232541021) + Environment.NewLine + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        });
        okButton.DialogResult = DialogResult.OK;
        okButton.Location = new Point(389, 134);
        okButton.Name = StringResolver.GetString(232540060);
        okButton.Size = new Size(75, 23);
        okButton.TabIndex = 2;
        okButton.Text = StringResolver.GetString(232540015);
        okButton.UseVisualStyleBackColor = true;
        base.AutoScaleDimensions = new SizeF(6f, 13f);
        base.AutoScaleMode = AutoScaleMode.Font;
        base.ClientSize = new Size(477, 165);
        base.Controls.Add(okButton);
        base.Controls.Add(linkLabel);
        base.Controls.Add(messageLabel);
        base.Icon = (Icon)resources.GetObject(StringResolver.GetString(232540657));
        base.MaximizeBox = false;
        base.MinimizeBox = false;
        base.Name = StringResolver.GetString(232540020);
        base.ShowIcon = false;
        base.ShowInTaskbar = false;
        base.Sizable = false;
        base.StartPosition = FormStartPosition.CenterParent;
        this.Text = StringResolver.GetString(232539978);
        this.Load += new EventHandler((object sender, EventArgs e) =>
        {
            messageLabel.Text = message;
            linkLabel.Visible = showLink;
        });
        base.ResumeLayout(false);
        base.PerformLayout();
    }
}

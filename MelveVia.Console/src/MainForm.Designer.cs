using MelveVia.Migrate.Common;
using System.Windows.Forms;
using MaterialSkin.Controls;

partial class MainForm
{
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
        System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
        dataGridView = new System.Windows.Forms.DataGridView();
        updateCheckboxColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
        machine_name_Col = new System.Windows.Forms.DataGridViewTextBoxColumn();
        NameColumn = new System.Windows.Forms.DataGridViewImageColumn();
        ip_address_Col = new System.Windows.Forms.DataGridViewTextBoxColumn();
        updated_Col = new System.Windows.Forms.DataGridViewTextBoxColumn();
        version_Col = new System.Windows.Forms.DataGridViewTextBoxColumn();
        btn_Update = new System.Windows.Forms.Button();
        groupBox2 = new System.Windows.Forms.GroupBox();
        label4 = new System.Windows.Forms.Label();
        label3 = new System.Windows.Forms.Label();
        linkLabel2 = new System.Windows.Forms.LinkLabel();
        txt_Username = new System.Windows.Forms.TextBox();
        txt_Password = new System.Windows.Forms.TextBox();
        lbl_Username = new System.Windows.Forms.Label();
        lbl_Password = new System.Windows.Forms.Label();
        btn_Cancel = new System.Windows.Forms.Button();
        picLoading = new System.Windows.Forms.PictureBox();
        ((System.ComponentModel.ISupportInitialize)dataGridView).BeginInit();
        groupBox2.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)picLoading).BeginInit();
        SuspendLayout();
        // 
        // dataGridView
        // 
        dataGridView.AllowUserToAddRows = false;
        dataGridView.AllowUserToDeleteRows = false;
        dataGridViewCellStyle1.BackColor = System.Drawing.Color.WhiteSmoke;
        dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
        dataGridViewCellStyle1.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
        dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.WhiteSmoke;
        dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlText;
        dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        dataGridView.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
        dataGridView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
        dataGridView.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
        dataGridView.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
        dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
        dataGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
        dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
        dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { updateCheckboxColumn, machine_name_Col, NameColumn, ip_address_Col, updated_Col, version_Col });
        dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
        dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Window;
        dataGridViewCellStyle3.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
        dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
        dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Window;
        dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.ControlText;
        dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        dataGridView.DefaultCellStyle = dataGridViewCellStyle3;
        dataGridView.GridColor = System.Drawing.SystemColors.ControlLightLight;
        dataGridView.Location = new System.Drawing.Point(1, 181);
        dataGridView.Name = "dataGridView";
        dataGridView.RowHeadersVisible = false;
        dataGridViewCellStyle4.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
        dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        dataGridView.RowsDefaultCellStyle = dataGridViewCellStyle4;
        dataGridView.RowTemplate.DefaultCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
        dataGridView.RowTemplate.Height = 28;
        dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
        dataGridView.Size = new System.Drawing.Size(816, 271);
        dataGridView.TabIndex = 0;
        dataGridView.VirtualMode = true;
        dataGridView.CellValueNeeded += dataGridView_CellValueNeeded;
        // 
        // updateCheckboxColumn
        // 
        updateCheckboxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
        updateCheckboxColumn.DataPropertyName = "Update";
        updateCheckboxColumn.HeaderText = "Update";
        updateCheckboxColumn.Name = "Update";
        updateCheckboxColumn.Width = 54;
        // 
        // machine_name_Col
        // 
        machine_name_Col.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        machine_name_Col.DataPropertyName = "MachineName";
        machine_name_Col.FillWeight = 63.01185F;
        machine_name_Col.HeaderText = "Hostname";
        machine_name_Col.Name = "MachineName";
        machine_name_Col.ReadOnly = true;
        machine_name_Col.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        // 
        // NameColumn
        // 
        NameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
        NameColumn.HeaderText = "Status";
        NameColumn.Name = "NameColumn";
        NameColumn.ReadOnly = true;
        NameColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
        NameColumn.Width = 87;
        // 
        // ip_address_Col
        // 
        ip_address_Col.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
        ip_address_Col.DataPropertyName = "IpAddress";
        ip_address_Col.HeaderText = "IP Address";
        ip_address_Col.Name = "IpAddress";
        ip_address_Col.ReadOnly = true;
        ip_address_Col.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        // 
        // updated_Col
        // 
        updated_Col.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        updated_Col.DataPropertyName = "UpdateDetails";
        updated_Col.HeaderText = "Result";
        updated_Col.Name = "Results";
        updated_Col.ReadOnly = true;
        updated_Col.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        updated_Col.Width = 64;
        // 
        // version_Col
        // 
        version_Col.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.DisplayedCells;
        version_Col.DataPropertyName = "Version";
        dataGridViewCellStyle2.Format = "MMM dd yyyy HH:mm";
        dataGridViewCellStyle2.NullValue = null;
        version_Col.DefaultCellStyle = dataGridViewCellStyle2;
        version_Col.FillWeight = 70.27987F;
        version_Col.HeaderText = "Version";
        version_Col.Name = "Version";
        version_Col.ReadOnly = true;
        version_Col.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        version_Col.Width = 48;
        // 
        // btn_Update
        // 
        btn_Update.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        btn_Update.Location = new System.Drawing.Point(604, 458);
        btn_Update.Name = "btn_Update";
        btn_Update.Size = new System.Drawing.Size(101, 23);
        btn_Update.TabIndex = 1;
        btn_Update.Text = "Update";
        btn_Update.UseVisualStyleBackColor = true;
        btn_Update.Click += btn_Update_Click;
        // 
        // groupBox2
        // 
        groupBox2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        groupBox2.Controls.Add(label4);
        groupBox2.Controls.Add(label3);
        groupBox2.Controls.Add(linkLabel2);
        groupBox2.Controls.Add(txt_Username);
        groupBox2.Controls.Add(txt_Password);
        groupBox2.Controls.Add(lbl_Username);
        groupBox2.Controls.Add(lbl_Password);
        groupBox2.Location = new System.Drawing.Point(5, 67);
        groupBox2.Name = "groupBox2";
        groupBox2.Size = new System.Drawing.Size(810, 108);
        groupBox2.TabIndex = 11;
        groupBox2.TabStop = false;
        groupBox2.Text = "Settings";
        // 
        // label4
        // 
        label4.AutoSize = true;
        label4.Location = new System.Drawing.Point(10, 60);
        label4.Name = "label4";
        label4.Size = new System.Drawing.Size(507, 13);
        label4.TabIndex = 47;
        label4.Text = "Only Ip addresses are supported at this current time. If you select a hostname, please ensure they are reachable.";
        // 
        // label3
        // 
        label3.AutoSize = true;
        label3.Location = new System.Drawing.Point(10, 45);
        label3.Name = "label3";
        label3.Size = new System.Drawing.Size(570, 13);
        label3.TabIndex = 46;
        label3.Text = "You can use the username and password used to setup this machine to authenticate on remote machines.";
        // 
        // linkLabel2
        // 
        linkLabel2.AutoSize = true;
        linkLabel2.Location = new System.Drawing.Point(10, 80);
        linkLabel2.Name = "linkLabel2";
        linkLabel2.Size = new System.Drawing.Size(224, 13);
        linkLabel2.TabIndex = 45;
        linkLabel2.TabStop = true;
        linkLabel2.Text = "You can download the latests agent installer here.";
        linkLabel2.LinkClicked += linkLabel2_LinkClicked;
        // 
        // txt_Username
        // 
        txt_Username.Location = new System.Drawing.Point(116, 19);
        txt_Username.Name = "txt_Username";
        txt_Username.Size = new System.Drawing.Size(210, 20);
        txt_Username.TabIndex = 0;
        // 
        // txt_Password
        // 
        txt_Password.Location = new System.Drawing.Point(443, 19);
        txt_Password.Name = "txt_Password";
        txt_Password.PasswordChar = '*';
        txt_Password.Size = new System.Drawing.Size(210, 20);
        txt_Password.TabIndex = 1;
        // 
        // lbl_Username
        // 
        lbl_Username.AutoSize = true;
        lbl_Username.Location = new System.Drawing.Point(10, 22);
        lbl_Username.Name = "lbl_Username";
        lbl_Username.Size = new System.Drawing.Size(103, 13);
        lbl_Username.TabIndex = 1;
        lbl_Username.Text = "Remote Username:";
        // 
        // lbl_Password
        // 
        lbl_Password.AutoSize = true;
        lbl_Password.Location = new System.Drawing.Point(336, 22);
        lbl_Password.Name = "lbl_Password";
        lbl_Password.Size = new System.Drawing.Size(105, 13);
        lbl_Password.TabIndex = 0;
        lbl_Password.Text = "Remote Password:";
        // 
        // btn_Cancel
        // 
        btn_Cancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        btn_Cancel.Location = new System.Drawing.Point(711, 458);
        btn_Cancel.Name = "btn_Cancel";
        btn_Cancel.Size = new System.Drawing.Size(101, 23);
        btn_Cancel.TabIndex = 2;
        btn_Cancel.Text = "Close";
        btn_Cancel.UseVisualStyleBackColor = true;
        // 
        // picLoading
        // 
        picLoading.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        picLoading.BackColor = System.Drawing.Color.Transparent;
        picLoading.Image = Resources2.LoadPlaceholderBitmap();
        picLoading.Location = new System.Drawing.Point(12, 461);
        picLoading.Name = "picLoading";
        picLoading.Size = new System.Drawing.Size(220, 20);
        picLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
        picLoading.TabIndex = 44;
        picLoading.TabStop = false;
        picLoading.Visible = false;
        // 
        // MachineUpdateForm
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(821, 493);
        Controls.Add(picLoading);
        Controls.Add(btn_Cancel);
        Controls.Add(groupBox2);
        Controls.Add(btn_Update);
        Controls.Add(dataGridView);
        Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
        MinimizeBox = false;
        MinimumSize = new System.Drawing.Size(821, 493);
        Name = "MachineUpdateForm";
        ShowInTaskbar = false;
        SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "Machine Update";
        FormClosing += AgentUpdateForm_FormClosing;
        Load += AgentUpdateForm_Load;
        ((System.ComponentModel.ISupportInitialize)dataGridView).EndInit();
        groupBox2.ResumeLayout(false);
        groupBox2.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)picLoading).EndInit();
        ResumeLayout(false);
        PerformLayout();

    }


    #endregion
    private System.Windows.Forms.DataGridView dataGridView;
    private System.Windows.Forms.Button btn_Update;
    private System.Windows.Forms.GroupBox groupBox2;
    private System.Windows.Forms.TextBox txt_Username;
    private System.Windows.Forms.TextBox txt_Password;
    private System.Windows.Forms.Label lbl_Username;
    private System.Windows.Forms.Label lbl_Password;
    private System.Windows.Forms.DataGridViewCheckBoxColumn updateCheckboxColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn machine_name_Col;
    private System.Windows.Forms.DataGridViewImageColumn NameColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn ip_address_Col;
    private System.Windows.Forms.DataGridViewTextBoxColumn updated_Col;
    private System.Windows.Forms.DataGridViewTextBoxColumn version_Col;
    private System.Windows.Forms.LinkLabel linkLabel2;
    private System.Windows.Forms.Button btn_Cancel;
    private System.Windows.Forms.PictureBox picLoading;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label3;
}

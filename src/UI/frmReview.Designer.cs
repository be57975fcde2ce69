namespace GTClientNew.UI
{
    partial class frmReview
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmReview));
            lblSearchInfo = new System.Windows.Forms.Label();
            txtSearch = new System.Windows.Forms.TextBox();
            grpMessages = new System.Windows.Forms.GroupBox();
            rtbMessages = new System.Windows.Forms.RichTextBox();
            toolbarPanel = new System.Windows.Forms.TableLayoutPanel();
            btnFirst = new System.Windows.Forms.Button();
            btnPrev = new System.Windows.Forms.Button();
            btnNext = new System.Windows.Forms.Button();
            btnLast = new System.Windows.Forms.Button();
            btnReply = new System.Windows.Forms.Button();
            btnFlagged = new System.Windows.Forms.Button();
            btnMembers = new System.Windows.Forms.Button();
            btnPrint = new System.Windows.Forms.Button();
            btnSearch = new System.Windows.Forms.Button();
            btnExit = new System.Windows.Forms.Button();
            grpMessages.SuspendLayout();
            toolbarPanel.SuspendLayout();
            SuspendLayout();
            // 
            // lblSearchInfo
            // 
            lblSearchInfo.AutoSize = true;
            lblSearchInfo.Location = new System.Drawing.Point(11, 9);
            lblSearchInfo.Name = "lblSearchInfo";
            lblSearchInfo.Size = new System.Drawing.Size(156, 20);
            lblSearchInfo.TabIndex = 0;
            lblSearchInfo.Text = "Messages: 0 (0 shown)";
            // 
            // txtSearch
            // 
            txtSearch.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            txtSearch.Location = new System.Drawing.Point(247, 5);
            txtSearch.Name = "txtSearch";
            txtSearch.Size = new System.Drawing.Size(743, 27);
            txtSearch.TabIndex = 1;
            txtSearch.Visible = false;
            // 
            // grpMessages
            // 
            grpMessages.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            grpMessages.Controls.Add(rtbMessages);
            grpMessages.Location = new System.Drawing.Point(30, 39);
            grpMessages.Name = "grpMessages";
            grpMessages.Size = new System.Drawing.Size(949, 520);
            grpMessages.TabIndex = 2;
            grpMessages.TabStop = false;
            grpMessages.Text = "Review Messages";
            // 
            // rtbMessages
            // 
            rtbMessages.BackColor = System.Drawing.Color.White;
            rtbMessages.BorderStyle = System.Windows.Forms.BorderStyle.None;
            rtbMessages.Dock = System.Windows.Forms.DockStyle.Fill;
            rtbMessages.Location = new System.Drawing.Point(3, 23);
            rtbMessages.Margin = new System.Windows.Forms.Padding(21, 11, 10, 13);
            rtbMessages.Name = "rtbMessages";
            rtbMessages.ReadOnly = true;
            rtbMessages.Size = new System.Drawing.Size(943, 494);
            rtbMessages.TabIndex = 0;
            rtbMessages.Text = "";
            // 
            // toolbarPanel
            // 
            toolbarPanel.BackColor = System.Drawing.SystemColors.Control;
            toolbarPanel.ColumnCount = 10;
            toolbarPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            toolbarPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            toolbarPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            toolbarPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            toolbarPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            toolbarPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            toolbarPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            toolbarPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            toolbarPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            toolbarPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 10F));
            toolbarPanel.Controls.Add(btnFirst, 0, 0);
            toolbarPanel.Controls.Add(btnPrev, 1, 0);
            toolbarPanel.Controls.Add(btnNext, 2, 0);
            toolbarPanel.Controls.Add(btnLast, 3, 0);
            toolbarPanel.Controls.Add(btnReply, 4, 0);
            toolbarPanel.Controls.Add(btnFlagged, 5, 0);
            toolbarPanel.Controls.Add(btnMembers, 6, 0);
            toolbarPanel.Controls.Add(btnPrint, 7, 0);
            toolbarPanel.Controls.Add(btnSearch, 8, 0);
            toolbarPanel.Controls.Add(btnExit, 9, 0);
            toolbarPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            toolbarPanel.Location = new System.Drawing.Point(0, 565);
            toolbarPanel.Name = "toolbarPanel";
            toolbarPanel.RowCount = 1;
            toolbarPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            toolbarPanel.Size = new System.Drawing.Size(1002, 120);
            toolbarPanel.TabIndex = 3;
            // 
            // btnFirst
            // 
            btnFirst.BackColor = System.Drawing.Color.Transparent;
            btnFirst.Dock = System.Windows.Forms.DockStyle.Fill;
            btnFirst.FlatAppearance.BorderSize = 0;
            btnFirst.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnFirst.Image = (System.Drawing.Image)resources.GetObject("btnFirst.Image");
            btnFirst.Location = new System.Drawing.Point(3, 3);
            btnFirst.Name = "btnFirst";
            btnFirst.Size = new System.Drawing.Size(94, 114);
            btnFirst.TabIndex = 0;
            btnFirst.UseVisualStyleBackColor = false;
            btnFirst.Click += btnFirst_Click_1;
            // 
            // btnPrev
            // 
            btnPrev.BackColor = System.Drawing.Color.Transparent;
            btnPrev.Dock = System.Windows.Forms.DockStyle.Fill;
            btnPrev.FlatAppearance.BorderSize = 0;
            btnPrev.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnPrev.Image = (System.Drawing.Image)resources.GetObject("btnPrev.Image");
            btnPrev.Location = new System.Drawing.Point(103, 3);
            btnPrev.Name = "btnPrev";
            btnPrev.Size = new System.Drawing.Size(94, 114);
            btnPrev.TabIndex = 1;
            btnPrev.UseVisualStyleBackColor = false;
            // 
            // btnNext
            // 
            btnNext.BackColor = System.Drawing.Color.Transparent;
            btnNext.Dock = System.Windows.Forms.DockStyle.Fill;
            btnNext.FlatAppearance.BorderSize = 0;
            btnNext.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnNext.Image = (System.Drawing.Image)resources.GetObject("btnNext.Image");
            btnNext.Location = new System.Drawing.Point(203, 3);
            btnNext.Name = "btnNext";
            btnNext.Size = new System.Drawing.Size(94, 114);
            btnNext.TabIndex = 2;
            btnNext.UseVisualStyleBackColor = false;
            // 
            // btnLast
            // 
            btnLast.BackColor = System.Drawing.Color.Transparent;
            btnLast.Dock = System.Windows.Forms.DockStyle.Fill;
            btnLast.FlatAppearance.BorderSize = 0;
            btnLast.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnLast.Image = (System.Drawing.Image)resources.GetObject("btnLast.Image");
            btnLast.Location = new System.Drawing.Point(303, 3);
            btnLast.Name = "btnLast";
            btnLast.Size = new System.Drawing.Size(94, 114);
            btnLast.TabIndex = 3;
            btnLast.UseVisualStyleBackColor = false;
            // 
            // btnReply
            // 
            btnReply.BackColor = System.Drawing.Color.Transparent;
            btnReply.Dock = System.Windows.Forms.DockStyle.Fill;
            btnReply.FlatAppearance.BorderSize = 0;
            btnReply.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnReply.Image = (System.Drawing.Image)resources.GetObject("btnReply.Image");
            btnReply.Location = new System.Drawing.Point(403, 3);
            btnReply.Name = "btnReply";
            btnReply.Size = new System.Drawing.Size(94, 114);
            btnReply.TabIndex = 4;
            btnReply.UseVisualStyleBackColor = false;
            btnReply.Click += btnReply_Click_1;
            // 
            // btnFlagged
            // 
            btnFlagged.BackColor = System.Drawing.Color.Transparent;
            btnFlagged.Dock = System.Windows.Forms.DockStyle.Fill;
            btnFlagged.FlatAppearance.BorderSize = 0;
            btnFlagged.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnFlagged.Image = (System.Drawing.Image)resources.GetObject("btnFlagged.Image");
            btnFlagged.Location = new System.Drawing.Point(503, 3);
            btnFlagged.Name = "btnFlagged";
            btnFlagged.Size = new System.Drawing.Size(94, 114);
            btnFlagged.TabIndex = 5;
            btnFlagged.UseVisualStyleBackColor = false;
            // 
            // btnMembers
            // 
            btnMembers.BackColor = System.Drawing.Color.Transparent;
            btnMembers.Dock = System.Windows.Forms.DockStyle.Fill;
            btnMembers.FlatAppearance.BorderSize = 0;
            btnMembers.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnMembers.Image = (System.Drawing.Image)resources.GetObject("btnMembers.Image");
            btnMembers.Location = new System.Drawing.Point(603, 3);
            btnMembers.Name = "btnMembers";
            btnMembers.Size = new System.Drawing.Size(94, 114);
            btnMembers.TabIndex = 6;
            btnMembers.UseVisualStyleBackColor = false;
            btnMembers.Click += btnMembers_Click;
            // 
            // btnPrint
            // 
            btnPrint.BackColor = System.Drawing.Color.Transparent;
            btnPrint.Dock = System.Windows.Forms.DockStyle.Fill;
            btnPrint.FlatAppearance.BorderSize = 0;
            btnPrint.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnPrint.Image = (System.Drawing.Image)resources.GetObject("btnPrint.Image");
            btnPrint.Location = new System.Drawing.Point(703, 3);
            btnPrint.Name = "btnPrint";
            btnPrint.Size = new System.Drawing.Size(94, 114);
            btnPrint.TabIndex = 7;
            btnPrint.UseVisualStyleBackColor = false;
            // 
            // btnSearch
            // 
            btnSearch.BackColor = System.Drawing.Color.Transparent;
            btnSearch.Dock = System.Windows.Forms.DockStyle.Fill;
            btnSearch.FlatAppearance.BorderSize = 0;
            btnSearch.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnSearch.Image = (System.Drawing.Image)resources.GetObject("btnSearch.Image");
            btnSearch.Location = new System.Drawing.Point(803, 3);
            btnSearch.Name = "btnSearch";
            btnSearch.Size = new System.Drawing.Size(94, 114);
            btnSearch.TabIndex = 8;
            btnSearch.UseVisualStyleBackColor = false;
            // 
            // btnExit
            // 
            btnExit.BackColor = System.Drawing.Color.Transparent;
            btnExit.Dock = System.Windows.Forms.DockStyle.Fill;
            btnExit.FlatAppearance.BorderSize = 0;
            btnExit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            btnExit.Image = (System.Drawing.Image)resources.GetObject("btnExit.Image");
            btnExit.Location = new System.Drawing.Point(903, 3);
            btnExit.Name = "btnExit";
            btnExit.Size = new System.Drawing.Size(96, 114);
            btnExit.TabIndex = 9;
            btnExit.UseVisualStyleBackColor = false;
            btnExit.Click += btnExit_Click;
            // 
            // frmReview
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1002, 685);
            Controls.Add(toolbarPanel);
            Controls.Add(txtSearch);
            Controls.Add(lblSearchInfo);
            Controls.Add(grpMessages);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmReview";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Review Messages";
            grpMessages.ResumeLayout(false);
            toolbarPanel.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        private System.Windows.Forms.Label lblSearchInfo;
        private System.Windows.Forms.TextBox txtSearch;
        private System.Windows.Forms.GroupBox grpMessages;
        private System.Windows.Forms.RichTextBox rtbMessages;
        private System.Windows.Forms.TableLayoutPanel toolbarPanel;
        private System.Windows.Forms.Button btnExit;
        private System.Windows.Forms.Button btnFirst;
        private System.Windows.Forms.Button btnPrev;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnLast;
        private System.Windows.Forms.Button btnReply;
        private System.Windows.Forms.Button btnFlagged;
        private System.Windows.Forms.Button btnPrint;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.Button btnMembers;
    }
}

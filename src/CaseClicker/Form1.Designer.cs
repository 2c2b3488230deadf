namespace CaseClicker
{
    partial class Form1
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.dragBar = new System.Windows.Forms.Panel();
            this.closeWin = new System.Windows.Forms.Button();
            this.bunifuDragControl1 = new Bunifu.Framework.UI.BunifuDragControl(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.einstellungenBut = new System.Windows.Forms.Button();
            this.erfolgeBut = new System.Windows.Forms.Button();
            this.minigamesBut = new System.Windows.Forms.Button();
            this.inventarBut = new System.Windows.Forms.Button();
            this.kisteOeffnenBut = new System.Windows.Forms.Button();
            this.inventar1 = new CaseClicker.Inventar();
            this.kisten1 = new CaseClicker.Kisten();
            this.dragBar.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dragBar
            // 
            this.dragBar.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(12)))), ((int)(((byte)(14)))), ((int)(((byte)(45)))));
            this.dragBar.Controls.Add(this.closeWin);
            this.dragBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.dragBar.Location = new System.Drawing.Point(0, 0);
            this.dragBar.Name = "dragBar";
            this.dragBar.Size = new System.Drawing.Size(1366, 28);
            this.dragBar.TabIndex = 6;
            this.dragBar.Paint += new System.Windows.Forms.PaintEventHandler(this.dragBar_Paint);
            // 
            // closeWin
            // 
            this.closeWin.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("closeWin.BackgroundImage")));
            this.closeWin.FlatAppearance.BorderSize = 0;
            this.closeWin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.closeWin.ForeColor = System.Drawing.Color.Transparent;
            this.closeWin.Location = new System.Drawing.Point(1330, 0);
            this.closeWin.Name = "closeWin";
            this.closeWin.Size = new System.Drawing.Size(36, 28);
            this.closeWin.TabIndex = 7;
            this.closeWin.UseVisualStyleBackColor = true;
            this.closeWin.Click += new System.EventHandler(this.closeWin_Click);
            // 
            // bunifuDragControl1
            // 
            this.bunifuDragControl1.Fixed = true;
            this.bunifuDragControl1.Horizontal = true;
            this.bunifuDragControl1.TargetControl = this.dragBar;
            this.bunifuDragControl1.Vertical = true;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(12)))), ((int)(((byte)(14)))), ((int)(((byte)(45)))));
            this.panel1.Controls.Add(this.einstellungenBut);
            this.panel1.Controls.Add(this.erfolgeBut);
            this.panel1.Controls.Add(this.minigamesBut);
            this.panel1.Controls.Add(this.inventarBut);
            this.panel1.Controls.Add(this.kisteOeffnenBut);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(0, 28);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(192, 740);
            this.panel1.TabIndex = 8;
            // 
            // einstellungenBut
            // 
            this.einstellungenBut.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("einstellungenBut.BackgroundImage")));
            this.einstellungenBut.FlatAppearance.BorderSize = 0;
            this.einstellungenBut.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.einstellungenBut.Location = new System.Drawing.Point(0, 318);
            this.einstellungenBut.Name = "einstellungenBut";
            this.einstellungenBut.Size = new System.Drawing.Size(192, 48);
            this.einstellungenBut.TabIndex = 13;
            this.einstellungenBut.UseVisualStyleBackColor = true;
            this.einstellungenBut.Click += new System.EventHandler(this.einstellungen_Click);
            // 
            // erfolgeBut
            // 
            this.erfolgeBut.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("erfolgeBut.BackgroundImage")));
            this.erfolgeBut.FlatAppearance.BorderSize = 0;
            this.erfolgeBut.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.erfolgeBut.Location = new System.Drawing.Point(0, 258);
            this.erfolgeBut.Name = "erfolgeBut";
            this.erfolgeBut.Size = new System.Drawing.Size(192, 48);
            this.erfolgeBut.TabIndex = 12;
            this.erfolgeBut.UseVisualStyleBackColor = true;
            this.erfolgeBut.Click += new System.EventHandler(this.erfolge_Click);
            // 
            // minigamesBut
            // 
            this.minigamesBut.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("minigamesBut.BackgroundImage")));
            this.minigamesBut.FlatAppearance.BorderSize = 0;
            this.minigamesBut.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.minigamesBut.Location = new System.Drawing.Point(0, 198);
            this.minigamesBut.Name = "minigamesBut";
            this.minigamesBut.Size = new System.Drawing.Size(192, 48);
            this.minigamesBut.TabIndex = 11;
            this.minigamesBut.UseVisualStyleBackColor = true;
            this.minigamesBut.Click += new System.EventHandler(this.minigames_Click);
            // 
            // inventarBut
            // 
            this.inventarBut.BackgroundImage = global::CaseClicker.Properties.Resources.N_Inventar;
            this.inventarBut.FlatAppearance.BorderSize = 0;
            this.inventarBut.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.inventarBut.Location = new System.Drawing.Point(0, 138);
            this.inventarBut.Name = "inventarBut";
            this.inventarBut.Size = new System.Drawing.Size(192, 48);
            this.inventarBut.TabIndex = 10;
            this.inventarBut.UseVisualStyleBackColor = true;
            this.inventarBut.Click += new System.EventHandler(this.inventar_Click);
            // 
            // kisteOeffnenBut
            // 
            this.kisteOeffnenBut.BackgroundImage = global::CaseClicker.Properties.Resources.A_Kiste_öffnen;
            this.kisteOeffnenBut.FlatAppearance.BorderSize = 0;
            this.kisteOeffnenBut.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.kisteOeffnenBut.Location = new System.Drawing.Point(0, 78);
            this.kisteOeffnenBut.Name = "kisteOeffnenBut";
            this.kisteOeffnenBut.Size = new System.Drawing.Size(192, 48);
            this.kisteOeffnenBut.TabIndex = 9;
            this.kisteOeffnenBut.UseVisualStyleBackColor = true;
            this.kisteOeffnenBut.Click += new System.EventHandler(this.kisteOeffnen_Click);
            // 
            // inventar1
            // 
            this.inventar1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(4)))), ((int)(((byte)(0)))), ((int)(((byte)(30)))));
            this.inventar1.Location = new System.Drawing.Point(192, 28);
            this.inventar1.Name = "inventar1";
            this.inventar1.Size = new System.Drawing.Size(1174, 740);
            this.inventar1.TabIndex = 9;
            // 
            // kisten1
            // 
            this.kisten1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(4)))), ((int)(((byte)(0)))), ((int)(((byte)(30)))));
            this.kisten1.Location = new System.Drawing.Point(192, 28);
            this.kisten1.Name = "kisten1";
            this.kisten1.Size = new System.Drawing.Size(1174, 740);
            this.kisten1.TabIndex = 7;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(4)))), ((int)(((byte)(0)))), ((int)(((byte)(30)))));
            this.ClientSize = new System.Drawing.Size(1366, 768);
            this.Controls.Add(this.inventar1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.kisten1);
            this.Controls.Add(this.dragBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form1";
            this.dragBar.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.Panel dragBar;
        private System.Windows.Forms.Button closeWin;
        private Bunifu.Framework.UI.BunifuDragControl bunifuDragControl1;
        private Kisten kisten1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button einstellungenBut;
        private System.Windows.Forms.Button erfolgeBut;
        private System.Windows.Forms.Button minigamesBut;
        private System.Windows.Forms.Button inventarBut;
        private System.Windows.Forms.Button kisteOeffnenBut;
        private Inventar inventar1;
    }
}

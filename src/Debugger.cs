using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;


namespace WindowsFormsApplication1
{
    /// <summary>
    /// Log window that prefixes each line with a red timestamp and keeps the message text black.
    /// </summary>
    public class Debugger : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

         public Debugger()
        {
            InitializeComponent();

        }
         private void button1_Click(object sender, EventArgs e)
         {
             // Clearing empties only the text box; nothing else holds the log.
             debug_memo.Clear();
         }
  
        public void add_text(String str)
        {
            // SelectionColor applies to text appended after it, so the colour must be set before
            // each AppendText, with the caret moved to the end first so a user's selection is not
            // coloured; resetting to black keeps the message itself uncoloured.
            debug_memo.Select(debug_memo.TextLength, 0);
            debug_memo.SelectionColor = Color.Red;
            debug_memo.AppendText("["+DateTime.Now.ToLongTimeString()+"]");
            debug_memo.SelectionColor = Color.Black;
            debug_memo.AppendText(" " + str + "\r\n");
        }
        /// <summary>
        /// Clean up any resources being used.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.debug_memo = new System.Windows.Forms.RichTextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // debug_memo
            // 
            this.debug_memo.ForeColor = System.Drawing.Color.Black;
            this.debug_memo.Location = new System.Drawing.Point(0, 0);
            this.debug_memo.MaximumSize = new System.Drawing.Size(408, 293);
            this.debug_memo.MinimumSize = new System.Drawing.Size(408, 293);
            this.debug_memo.Name = "debug_memo";
            this.debug_memo.Size = new System.Drawing.Size(408, 293);
            this.debug_memo.TabIndex = 0;
            this.debug_memo.Text = "";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(1, 300);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(408, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Czyść terminal";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Debugger
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(409, 327);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.debug_memo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximumSize = new System.Drawing.Size(415, 351);
            this.MinimumSize = new System.Drawing.Size(415, 351);
            this.Name = "Debugger";
            this.Text = "Debugger";

        }

        #endregion

        private System.Windows.Forms.RichTextBox debug_memo;
        private System.Windows.Forms.Button button1;




    }
}

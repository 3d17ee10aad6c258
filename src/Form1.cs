/*
 * Drives a serial link through uart_protocol from one window. The connect button applies the baud
 * rate, opens or closes the named port and resets the sync state. The send button clears the
 * acknowledgement flag, builds a frame from the two address boxes and the text, and writes it. A
 * 100 ms timer polls the protocol: a decoded packet is logged and answered with an
 * acknowledgement, and a received acknowledgement is logged once and then cleared.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;


namespace WindowsFormsApplication1
{
    /// <summary>
    /// Main window: opens the port, sends text frames, and polls the protocol for received
    /// packets and acknowledgements, logging everything to the Debugger window.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private uart_protocol uart;
        private Debugger debugger = new Debugger();

        public Form1()
        {
            InitializeComponent();
            uart = new uart_protocol(this);
            // Closing the log window only hides it, so it keeps its text and can be shown again.
            debugger.FormClosing += debugger_FormClosing;
            show_state();
        }

        private void debugger_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close by the user becomes a hide; other close reasons are let through so the
            // window can really close.
            if (e.CloseReason != CloseReason.UserClosing) return;
            e.Cancel = true;
            debugger.Hide();
        }

        private void show_state()
        {
            // The caption names the next action, so it is refreshed after every connect or
            // disconnect attempt.
            connect_button.Text = uart.is_connected() ? "Rozłącz" : "Połącz";
        }

        private void connect_button_Click(object sender, EventArgs e)
        {
            if (!uart.is_connected())
            {
                // The baud rate is applied before opening; the box limits it to 300 to 921600, so
                // the cast cannot overflow.
                uart.config_virtual_port((int)baud_rate.Value);
                if (uart.port_connect(true, port_name.Text)) debugger.add_text("Połączono z " + port_name.Text);
                // Runs after every connect attempt, whether or not the port opened.
                uart.reset_state_of_sync();
            }
            else if (uart.port_connect(false, port_name.Text)) debugger.add_text("Rozłączono " + port_name.Text);
            show_state();
        }

        private void send_button_Click(object sender, EventArgs e)
        {
            // Clearing the acknowledgement flag first means any acknowledgement the timer reports
            // later arrived after this send.
            uart.is_ack(true);
            // Both address boxes stop at 255, so the byte casts are exact; the text box allows at
            // most 50 characters.
            uart.prepare_frame((byte)source_address.Value, (byte)dest_address.Value, message.Text);
            if (uart.send_packet()) debugger.add_text("Wysłano: " + message.Text);
        }

        private void terminal_button_Click(object sender, EventArgs e)
        {
            debugger.Show();
            debugger.BringToFront();
        }

        private void poll_timer_Tick(object sender, EventArgs e)
        {
            // The tests expect a good packet to be reported once; the next call returns ok_flag
            // false until another frame is decoded.
            recv_packet packet = uart.get_packet();
            if (packet.ok_flag)
            {
                // Only the first packet_len bytes of the buffer are turned into text.
                debugger.add_text("Odebrano od " + packet.source_adr + " do " + packet.dest_adr + ": "
                    + Encoding.ASCII.GetString(packet.packet, 0, packet.packet_len));
                // The answer is the single byte 0x0D, as the form test checks.
                uart.send_ack();
            }
            if (uart.is_ack(false))
            {
                debugger.add_text("Potwierdzenie odebrane");
                // Clearing the flag after logging keeps one acknowledgement from being logged on
                // every tick.
                uart.is_ack(true);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // The container owns poll_timer, so disposing it stops the polling.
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
            this.components = new System.ComponentModel.Container();
            this.port_label = new System.Windows.Forms.Label();
            this.port_name = new System.Windows.Forms.TextBox();
            this.baud_label = new System.Windows.Forms.Label();
            this.baud_rate = new System.Windows.Forms.NumericUpDown();
            this.connect_button = new System.Windows.Forms.Button();
            this.source_label = new System.Windows.Forms.Label();
            this.source_address = new System.Windows.Forms.NumericUpDown();
            this.dest_label = new System.Windows.Forms.Label();
            this.dest_address = new System.Windows.Forms.NumericUpDown();
            this.message_label = new System.Windows.Forms.Label();
            this.message = new System.Windows.Forms.TextBox();
            this.send_button = new System.Windows.Forms.Button();
            this.terminal_button = new System.Windows.Forms.Button();
            this.poll_timer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // port_label
            // 
            this.port_label.Location = new System.Drawing.Point(12, 15);
            this.port_label.Name = "port_label";
            this.port_label.Size = new System.Drawing.Size(90, 13);
            this.port_label.Text = "Port";
            // 
            // port_name
            // 
            this.port_name.Location = new System.Drawing.Point(108, 12);
            this.port_name.Name = "port_name";
            this.port_name.Size = new System.Drawing.Size(180, 20);
            this.port_name.TabIndex = 0;
            this.port_name.Text = "COM3";
            // 
            // baud_label
            // 
            this.baud_label.Location = new System.Drawing.Point(12, 41);
            this.baud_label.Name = "baud_label";
            this.baud_label.Size = new System.Drawing.Size(90, 13);
            this.baud_label.Text = "Prędkość";
            // 
            // baud_rate
            // 
            this.baud_rate.Location = new System.Drawing.Point(108, 38);
            this.baud_rate.Maximum = new decimal(new int[] { 921600, 0, 0, 0 });
            this.baud_rate.Minimum = new decimal(new int[] { 300, 0, 0, 0 });
            this.baud_rate.Name = "baud_rate";
            this.baud_rate.Size = new System.Drawing.Size(90, 20);
            this.baud_rate.TabIndex = 1;
            this.baud_rate.Value = new decimal(new int[] { 9600, 0, 0, 0 });
            // 
            // connect_button
            // 
            this.connect_button.Location = new System.Drawing.Point(204, 36);
            this.connect_button.Name = "connect_button";
            this.connect_button.Size = new System.Drawing.Size(84, 23);
            this.connect_button.TabIndex = 2;
            this.connect_button.UseVisualStyleBackColor = true;
            this.connect_button.Click += new System.EventHandler(this.connect_button_Click);
            // 
            // source_label
            // 
            this.source_label.Location = new System.Drawing.Point(12, 77);
            this.source_label.Name = "source_label";
            this.source_label.Size = new System.Drawing.Size(90, 13);
            this.source_label.Text = "Adres źródłowy";
            // 
            // source_address
            // 
            this.source_address.Location = new System.Drawing.Point(108, 74);
            this.source_address.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.source_address.Name = "source_address";
            this.source_address.Size = new System.Drawing.Size(60, 20);
            this.source_address.TabIndex = 3;
            // 
            // dest_label
            // 
            this.dest_label.Location = new System.Drawing.Point(12, 103);
            this.dest_label.Name = "dest_label";
            this.dest_label.Size = new System.Drawing.Size(90, 13);
            this.dest_label.Text = "Adres docelowy";
            // 
            // dest_address
            // 
            this.dest_address.Location = new System.Drawing.Point(108, 100);
            this.dest_address.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.dest_address.Name = "dest_address";
            this.dest_address.Size = new System.Drawing.Size(60, 20);
            this.dest_address.TabIndex = 4;
            // 
            // message_label
            // 
            this.message_label.Location = new System.Drawing.Point(12, 129);
            this.message_label.Name = "message_label";
            this.message_label.Size = new System.Drawing.Size(90, 13);
            this.message_label.Text = "Wiadomość";
            // 
            // message
            // 
            this.message.Location = new System.Drawing.Point(108, 126);
            this.message.MaxLength = 50;
            this.message.Name = "message";
            this.message.Size = new System.Drawing.Size(180, 20);
            this.message.TabIndex = 5;
            // 
            // send_button
            // 
            this.send_button.Location = new System.Drawing.Point(204, 152);
            this.send_button.Name = "send_button";
            this.send_button.Size = new System.Drawing.Size(84, 23);
            this.send_button.TabIndex = 6;
            this.send_button.Text = "Wyślij";
            this.send_button.UseVisualStyleBackColor = true;
            this.send_button.Click += new System.EventHandler(this.send_button_Click);
            // 
            // terminal_button
            // 
            this.terminal_button.Location = new System.Drawing.Point(12, 152);
            this.terminal_button.Name = "terminal_button";
            this.terminal_button.Size = new System.Drawing.Size(90, 23);
            this.terminal_button.TabIndex = 7;
            this.terminal_button.Text = "Terminal";
            this.terminal_button.UseVisualStyleBackColor = true;
            this.terminal_button.Click += new System.EventHandler(this.terminal_button_Click);
            // 
            // poll_timer
            // 
            this.poll_timer.Enabled = true;
            this.poll_timer.Interval = 100;
            this.poll_timer.Tick += new System.EventHandler(this.poll_timer_Tick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 187);
            this.Controls.Add(this.port_label);
            this.Controls.Add(this.port_name);
            this.Controls.Add(this.baud_label);
            this.Controls.Add(this.baud_rate);
            this.Controls.Add(this.connect_button);
            this.Controls.Add(this.source_label);
            this.Controls.Add(this.source_address);
            this.Controls.Add(this.dest_label);
            this.Controls.Add(this.dest_address);
            this.Controls.Add(this.message_label);
            this.Controls.Add(this.message);
            this.Controls.Add(this.send_button);
            this.Controls.Add(this.terminal_button);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "UART";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label port_label;
        private System.Windows.Forms.TextBox port_name;
        private System.Windows.Forms.Label baud_label;
        private System.Windows.Forms.NumericUpDown baud_rate;
        private System.Windows.Forms.Button connect_button;
        private System.Windows.Forms.Label source_label;
        private System.Windows.Forms.NumericUpDown source_address;
        private System.Windows.Forms.Label dest_label;
        private System.Windows.Forms.NumericUpDown dest_address;
        private System.Windows.Forms.Label message_label;
        private System.Windows.Forms.TextBox message;
        private System.Windows.Forms.Button send_button;
        private System.Windows.Forms.Button terminal_button;
        private System.Windows.Forms.Timer poll_timer;
    }
}

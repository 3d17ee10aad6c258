/*
 * Builds outgoing frames in a shared buffer and writes them to a serial port, and turns incoming
 * bytes into a recv_packet with a byte-by-byte state machine. A frame is two 0x3C sync bytes,
 * source, destination, request, request2, data length, the data, then a 16-bit CRC sent high byte
 * first and computed over every byte after the sync pair. A config_virtual_port overload must run
 * first, since it creates the port and the receive buffer. prepare_frame fills the buffer and cnt,
 * which send_packet then writes. A completed frame sets ok_flag for get_packet, and a lone 0x0D
 * outside a frame sets the acknowledgement flag read by is_ack.
 */
using System;
using System.Data;
using System.Text;
using System.IO.Ports;
using System.Windows.Forms;


namespace WindowsFormsApplication1
{
    public class uart_protocol
    {
        private Form1 f1;
        private SerialPort virtual_com;
        // Room for the longest frame: 255 data bytes (see prepare_frame for the layout).
        private byte[] send_buffer = new byte[4 + 3 + 255 + 2];
        /// <summary>
        /// Number of bytes filled in send_buffer; it is also the next write position while a frame
        /// is built.
        /// </summary>
        private int cnt = 0;
        private UInt16 calc_crc = 0;
        private UInt16 calc_crc_recv = 0;
        /// <summary>
        /// Receiver position: 0–1 wait for the sync pair, 2–6 read header bytes, 7 reads data, 8–9
        /// check the CRC high and low bytes.
        /// </summary>
        private byte state_of_sync = 0;
        private byte data_index = 0;
        private byte data_len = 0;
        private recv_packet recv_packet1;

        public uart_protocol()
        {

        }
        public uart_protocol(Form1 forma)
        {
            f1 = forma;
        }
        /// <summary>
        /// Returns false, after showing an error, when the frame could not be written.
        /// </summary>
        public Boolean send_packet()
        {
            try
            {
                // Writes exactly the cnt bytes of the last prepared frame. A port that is closed
                // or not yet created lands in the catch.
                virtual_com.Write(send_buffer, 0, cnt);
            }
            catch
            {
                MessageBox.Show("Error");
                return false;
            }
            return true;
        }
        public void reset_state_of_sync() { state_of_sync = 0; }

        public void prepare_frame(byte source_address, byte dest_address, string message) {
            // Non-ASCII characters become '?', and a surrogate pair may become a single '?', so the
            // data length is taken from the bytes, not from message.Length.
            Byte[] data = Encoding.ASCII.GetBytes(message);
            prepare_frame(source_address, dest_address, request_type.send_string_msg, 0, (byte)data.Length, data);
        }

        public Boolean is_ack(Boolean reset) {
            // With reset true the acknowledgement flag is cleared before it is read back.
            if (reset) recv_packet1.is_ack = false;
            return recv_packet1.is_ack;
        }

        /// <summary>
        /// Example: source 1, destination 2, two data bytes 'H','i' gives 3C 3C 01 02 request 00 02
        /// 48 69 then two CRC bytes, leaving cnt at 11. message must hold at least data_len bytes
        /// or the copy loop throws.
        /// </summary>
        public void prepare_frame(byte source_address, byte dest_address, request_type request, byte request2, byte data_len, byte[] message)
        {
            int ii;
            int bb;
            frame_first_bytes(source_address, dest_address);
            send_buffer[cnt++] = (byte)request;
            send_buffer[cnt++] = request2;
            send_buffer[cnt++] = data_len;
            for (ii = 0; ii < data_len; ii++) send_buffer[cnt++] = message[ii];
            // Seeding with 0xFFFF at index 2 leaves the sync bytes out of the CRC, matching the
            // receiver, which restarts its CRC at the source-address byte.
            calc_crc = UpdateCRC(send_buffer[2], 0xFFFF);
            for (bb = 3; bb < cnt; bb++) calc_crc = UpdateCRC(send_buffer[bb], calc_crc);
            // High byte goes first, so a CRC of 0x1A2B is sent as 0x1A then 0x2B, the order the
            // receiver's states 8 and 9 expect.
            send_buffer[cnt++] = (byte)((calc_crc >> 8) & 0xff);
            send_buffer[cnt++] = (byte)(calc_crc & 0xff);
        }
        private void frame_first_bytes(byte source_address, byte dest_address)
        {
            cnt = 0;
            send_buffer[cnt++] = 0x3C;
            send_buffer[cnt++] = 0x3C;
            send_buffer[cnt++] = source_address;
            send_buffer[cnt++] = dest_address;
        }
        /// <summary>
        /// Table-free CRC-16 update. It folds one byte into the running value and returns the new
        /// value, so a CRC is built by chaining calls from the 0xFFFF seed.
        /// </summary>
        private UInt16 UpdateCRC(byte znak, UInt16 crc)
        {
            znak ^= (byte)(crc & 0xFF);
            znak ^= (byte)(znak << 4);
            return (UInt16)((((UInt16)znak << 8) | (byte)(crc >> 8)) ^ (byte)(znak >> 4) ^ ((UInt16)znak << 3));
        }

        private void virtualport_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            int intByteCount;
            SerialPort sp = (SerialPort)sender;
            intByteCount = sp.BytesToRead;
            byte[] buffer1 = new byte[intByteCount];
            // Read can return fewer bytes than BytesToRead reported, so the loop uses the count it
            // returns.
            intByteCount = sp.Read(buffer1, 0, intByteCount);
            for (int ii = 0; ii < intByteCount; ii++)
            {
                // A 0x0D counts as an acknowledgement only while no output is pending and no
                // frame is being read, so a 0x0D in a frame's data or CRC is not one.
                if (virtual_com.BytesToWrite == 0)
                {
                    if (buffer1[ii] == 0x0d && state_of_sync < 2) recv_packet1.is_ack = true;
                }

                protocol_function_recv_int(buffer1[ii]);
                // Stopping here keeps ok_flag set for get_packet; the next byte would clear it,
                // because the state machine resets the flag on every byte.
                if (recv_packet1.ok_flag) return;
            }
        }

        public recv_packet get_packet() {
            recv_packet a = recv_packet1;
            // Clears the completion flag after the packet is taken.
            recv_packet1.ok_flag = false;
            return a;
        }

        private void protocol_function_recv_int(byte received_char)
        {
            // Cleared on every byte, so the flag is true only right after a frame's last CRC byte
            // matched.
            recv_packet1.ok_flag = false;
            switch (state_of_sync)
            {
                case 0:
                    if (received_char == 0x3C) //sync 
                    {
                        state_of_sync++;
                    }
                    else state_of_sync = 0;
                    break;
                case 1:
                    if (received_char == 0x3C)// sync 
                    {
                        state_of_sync++;
                    }
                    else state_of_sync = 0;
                    break;
                case 2: //source adress
                    if (received_char <= 255)
                    {
                        // The source address restarts the CRC from 0xFFFF, so a new frame's check
                        // never depends on an earlier one.
                        calc_crc_recv = UpdateCRC(received_char, 0xFFFF);
                        recv_packet1.source_adr = received_char;
                        state_of_sync++;
                    }
                    else state_of_sync = 0;
                    break;
                case 3: //dest adress
                    if (received_char <= 255)
                    {
                        calc_crc_recv = UpdateCRC(received_char, calc_crc_recv);
                        recv_packet1.dest_adr = received_char;
                        state_of_sync++;
                    }

                    else state_of_sync = 0;
                    break;
                case 4: //request
                    calc_crc_recv = UpdateCRC(received_char, calc_crc_recv);
                    recv_packet1.request = (request_type)received_char;
                    state_of_sync++;
                    break;
                case 5: //request2
                    calc_crc_recv = UpdateCRC(received_char, calc_crc_recv);
                    recv_packet1.request2 = received_char;
                    state_of_sync++;
                    break;
                case 6: // packet len
                    // Lengths above 50 make the receiver drop the frame and wait for a new sync
                    // pair.
                    if (received_char <= 50)
                    {
                        calc_crc_recv = UpdateCRC(received_char, calc_crc_recv);
                        data_len = received_char;
                        recv_packet1.packet_len = data_len;
                        data_index = 0;
                        state_of_sync++;
                        // With no data bytes the next byte is the CRC's high byte.
                        if (data_len == 0) state_of_sync++;
                    }
                    else state_of_sync = 0;
                    break;
                case 7: // read in packet
                    // Example with data_len 3: bytes go to indices 0, 1 and 2. When data_index
                    // reaches 3 the state moves to 8.
                    recv_packet1.packet[data_index++] = received_char;
                    // Keeps a zero after the last stored byte, so the data can be read as a
                    // terminated string. With at most 50 data bytes this index stays within the
                    // 200-byte buffer.
                    recv_packet1.packet[data_index] = 0;
                    calc_crc_recv = UpdateCRC(received_char, calc_crc_recv);
                    if (data_index == data_len) state_of_sync++;
                    else if (data_index > data_len) state_of_sync = 0;
                    break;
                case 8:
                    // A mismatched CRC byte silently restarts the search for a sync pair. No error
                    // is reported.
                    if (received_char == ((calc_crc_recv >> 8) & 0xff)) state_of_sync++;
                    else state_of_sync = 0;
                    break;
                case 9:
                    if (received_char == (calc_crc_recv & 0xff))
                    {
                        recv_packet1.ok_flag = true;
                        state_of_sync = 0;
                    }
                    else
                    {
                        state_of_sync = 0;
                    }
                    break;
                default:
                    state_of_sync = 0;
                    break;
            }

        }
        /// <summary>
        /// Sends the same single 0x0D byte that the receiver treats as an acknowledgement.
        /// </summary>
        public void send_ack()
        {
            byte[] c = new byte[1];
            c[0] = 0x0D;
            virtual_com.Write(c, 0, 1);
        }
        public void config_virtual_port(int baud, int data_bits, StopBits stop_b, Parity parity, Handshake handshake)
        {
            // Allocated before any byte arrives, because state 7 writes into this array.
            recv_packet1.packet = new byte[200];

            virtual_com = new SerialPort();
            virtual_com.BaudRate = baud;
            virtual_com.DataBits = data_bits;
            virtual_com.StopBits = stop_b;
            virtual_com.Parity = parity;
            virtual_com.Handshake = handshake;
        }

        public void config_virtual_port(int baud)
        {

            // Only this overload subscribes virtualport_DataReceived. Frames and acknowledgements
            // are received only when the port was configured here.
            recv_packet1.packet = new byte[200];
            virtual_com = new SerialPort();
            virtual_com.BaudRate = baud;
            virtual_com.DataBits = 8;
            virtual_com.StopBits = StopBits.One;
            virtual_com.Parity = Parity.None;
            virtual_com.Handshake = Handshake.None;
            virtual_com.DataReceived += new SerialDataReceivedEventHandler(virtualport_DataReceived);
        }

        /// <summary>
        /// mode true opens port_name and mode false closes the port. If the port is already in the
        /// requested state, it returns true and does nothing else; for example, asking to open an
        /// open port does not reopen it.
        /// </summary>
        public bool port_connect(bool mode, string port_name)
        {
            bool error_open = false;
            try
            {
                // Throws if neither config_virtual_port overload has created the port yet, which
                // leads to the "not initialised" message.
                if (virtual_com.IsOpen) error_open = true;
                else error_open = false;
            }
            catch
            {
                MessageBox.Show("Serial port niezainicjalizowany", "Virtual COM Class", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            if (mode == false && error_open == false) return true;
            if (mode == true && error_open == true) return true;

            try
            {
                if (mode == true)

                {
                    // The port is known to be closed here, so setting PortName before Open is
                    // allowed.
                    virtual_com.PortName = port_name;
                    virtual_com.Open();
                }
                else
                {
                    virtual_com.Close();
                }
            }
            catch
            {
                MessageBox.Show("Błąd otwarcia / zamknięcia portu COM", "Virtual COM Class", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Also returns false when no port has been created, because the catch handles that case.
        /// </summary>
        public Boolean is_connected()
        {
            try
            {
                return virtual_com.IsOpen;
                
            }
            catch
            {
                return false;
            }
        }


    }
}

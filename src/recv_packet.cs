using System;


namespace WindowsFormsApplication1
{
    /// <summary>
    /// Request carried in a frame; it goes on the wire as one byte.
    /// </summary>
    public enum request_type : byte
    {
        send_string_msg
    }

    /// <summary>
    /// The decoder's state for the last frame. A struct, so get_packet hands out a copy.
    /// </summary>
    public struct recv_packet
    {
        public Boolean is_ack;
        public Boolean ok_flag;
        public byte source_adr;
        public byte dest_adr;
        public request_type request;
        public byte request2;
        public byte packet_len;
        public byte[] packet;
    }
}

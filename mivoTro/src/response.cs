/*
 * Holds a header byte, a fixed-length body and the Environment.TickCount at creation; Length adds
 * one for the header byte.
 */
using System;

namespace mivoTro
{
    public struct response
    {
        public long tick;

        public byte header;
        public byte[] body;
        public response(byte header, int length)
        {
            this.tick = System.Environment.TickCount;
            this.header = header;
            this.body = new byte[length];
        }
        public int Length
        {
            get { return this.body.Length + 1; }
        }
    }
}

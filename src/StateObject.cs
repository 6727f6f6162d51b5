/*
 * Holds the state of one receive chain: a one-byte read buffer, the bytes of a character not yet
 * decoded and the text of the current line.
 */
using System.Collections.Generic;
using System.Text;

namespace LormeLix
{
    public class StateObject
    {
        public const int BufferSize = 1;
        public byte[] Buffer = new byte[BufferSize];
        public List<byte> ByteList = new List<byte>();
        public StringBuilder Sb = new StringBuilder();
    }
}

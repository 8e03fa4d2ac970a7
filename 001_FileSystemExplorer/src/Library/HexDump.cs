using System.Text;

namespace Library.HexDump
{
    /// <summary>
    /// Turns bytes into the text of the hex panel.
    /// </summary>
    public static class HexDump
    {
        /// <summary>
        /// One line per bytesPerLine bytes: the offset, the bytes in hex and the bytes as ASCII,
        /// with a dot for each byte that is not printable.
        /// </summary>
        /// <param name="data">bytes to show</param>
        /// <param name="bytesPerLine">number of bytes on each line</param>
        /// <returns>hex-dump text</returns>
        public static string DumpHex( byte[] data, int bytesPerLine )
        {
            StringBuilder text = new StringBuilder();

            for ( int line = 0; line < data.Length; line += bytesPerLine )
            {
                text.Append( line.ToString( "X8" ) ).Append( "  " );

                for ( int i = line; i < line + bytesPerLine; i++ )
                {
                    text.Append( i < data.Length ? data[i].ToString( "X2" ) + " " : "   " );
                }

                text.Append( ' ' );

                for ( int i = line; i < line + bytesPerLine && i < data.Length; i++ )
                {
                    text.Append( data[i] >= 0x20 && data[i] < 0x7F ? (char)data[i] : '.' );
                }

                text.AppendLine();
            }

            return text.ToString();
        }
    }
}

using System.Text;

namespace WinProtocol.Protocols
{
    /// <summary>
    /// Collects received text and hands it back line by line. A line ends with LF; text after
    /// the last LF waits until a later Write completes it.
    /// </summary>
    public class MyParser
    {
        private StringBuilder buffer = new StringBuilder();

        public void Write(string data)
        {
            buffer.Append(data);
        }

        /// <summary>
        /// Returns the oldest complete line, or null while none is complete.
        /// </summary>
        public Sentence NextSentence()
        {
            string text = buffer.ToString();
            int ix = text.IndexOf('\n');
            if (ix < 0)
            {
                return null;
            }
            buffer.Remove(0, ix + 1);
            return new Sentence(text.Substring(0, ix + 1));
        }
    }
}

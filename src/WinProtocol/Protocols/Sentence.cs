namespace WinProtocol.Protocols
{
    /// <summary>
    /// One complete line as received, line ending included.
    /// </summary>
    public class Sentence
    {
        private string text;

        public Sentence(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }
    }
}

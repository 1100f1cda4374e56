/*
 * A StringWriter that starts an HTML page linking style.css from the executable's directory. Close
 * appends the closing tags, so text read before Close lacks them.
 */
using Domino;
using System.IO;

namespace Domino
{
    public class HtmlWriter : StringWriter
    {
        public HtmlWriter() : base()
        {
            WriteLine(@"<html><head>");

            WriteLine(@"<link rel=""stylesheet"" href=""{0}"">", Path.Combine(START.BinDirectory, "style.css"));

            WriteLine(@"</head><body>");
        }

        public override void Close()
        {
            WriteLine(@"</body></html>");
            base.Close();
        }
    }
}

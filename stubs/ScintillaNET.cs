// Stand-in for ScintillaNET's Scintilla editor control, which no registry here serves and which
// does not run under Mono on Linux: a plain multi-line text box.
using System.Drawing;
using System.Windows.Forms;

namespace ScintillaNET
{
    public class Scintilla : TextBox
    {
        public Scintilla()
        {
            Multiline = true;
            AcceptsTab = true;
            WordWrap = false;
            ScrollBars = ScrollBars.Both;
            Font = new Font(FontFamily.GenericMonospace, 10f);
        }
    }
}

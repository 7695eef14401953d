/*
 * Pairs a dialog result code with a text string in public fields.
 */
using System.Windows.Forms;

namespace FenmeRen
{
    class InputBoxResult
    {
        public DialogResult ReturnCode;
        public string Text;
    }
}

/*
 * A small modal prompt: the prompt text, a text box preset to the default and OK/Cancel. Show
 * returns which button closed it and the text entered.
 */
using System.Drawing;
using System.Windows.Forms;

namespace FenmeRen
{
    static class InputBox
    {
        /// <summary>
        /// The dialog is modal and blocks until it closes; the using disposes it once the result
        /// has been read.
        /// </summary>
        internal static InputBoxResult Show(string prompt, string title, string defaultText)
        {
            using (var form = new Form())
            {
                var label = new Label { Text = prompt, Location = new Point(10, 10), Size = new Size(300, 40) };
                var textBox = new TextBox { Text = defaultText, Location = new Point(10, 55), Size = new Size(300, 20) };
                // Each button carries a DialogResult, so clicking it closes the modal form with
                // that result and no click handler is needed.
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(154, 85) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 85) };
                form.Text = title;
                form.ClientSize = new Size(320, 120);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                // Enter presses OK and Esc presses Cancel.
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.Controls.AddRange(new Control[] { label, textBox, ok, cancel });

                var result = new InputBoxResult();
                result.ReturnCode = form.ShowDialog();
                // The text is read before the form is disposed and is filled on Cancel too, so
                // callers must check ReturnCode; closing the window by its title bar also gives
                // Cancel.
                result.Text = textBox.Text;
                return result;
            }
        }
    }
}

/*
 * Subclasses the WinForms text box so that pressing Ctrl+A selects all of its text.
 */
using System.Windows.Forms;

namespace dorvevia
{
	class TextBox : System.Windows.Forms.TextBox
	{
		public TextBox()
		{
			KeyDown += TextBox_KeyDown;
		}

		void TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if(e.KeyCode == Keys.A && e.Control)
			{
				base.SelectAll();
			}
		}
	}
}

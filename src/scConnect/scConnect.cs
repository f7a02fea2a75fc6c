/*
 * Appends text to a TextBox through DispMsg, whose signature matches myDelegate_Disp.
 */
using System.Windows.Forms;

namespace scConnect
{
  internal delegate void myDelegate_Disp(TextBox textbox, string str);
  internal class DLGT_DISP
  {
    public void DispMsg(TextBox textbox, string str)
    {
      // Adds str after existing text.
      textbox.AppendText(str);
    }
  }

}

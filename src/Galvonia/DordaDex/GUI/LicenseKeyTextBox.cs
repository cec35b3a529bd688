using System;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using AlroVo;

namespace Galvonia.DordaDex.GUI
{
  /// <summary>
  /// Text box for 20 hex character licence keys: 16 data characters and then a 4 character
  /// checksum.
  /// </summary>
  [ToolboxBitmap(typeof(MaskedTextBox),"app.bmp")]
  public class LicenseKeyTextBox : System.Windows.Forms.TextBox
  {
    private System.Windows.Forms.ErrorProvider errorProvider;
    private  System.ComponentModel.IContainer components = null;
  
    public LicenseKeyTextBox()
    {
      InitializeComponent();
    }

    #region CRC stuff

    /// <summary>
    /// Pads with zeros and cuts to 16 characters, so shorter input still yields 8 bytes for the
    /// checksum.
    /// </summary>
    private string CrcStuff(string s)
    {
      string tmpString = s + "00000000000000000000"; // dummy bytes to make tmpString at least 20 bytes long 
      tmpString = tmpString.Substring(0, 16);
      byte[] whatsInLicense = ToByteArray(tmpString); 
      // The bytes are swapped before the CRC is taken, and the two CRC bytes are written high byte
      // first.
      byte[] arr = AlroVo.Checksum.swap(whatsInLicense);
      byte[] crc = AlroVo.Checksum.crc(arr, 1);
                 
      StringBuilder crcAsString = new StringBuilder();
                      // the crc is calculated backwards, swap the order 
      crcAsString.Append(crc[1].ToString("X2"));
      crcAsString.Append(crc[0].ToString("X2"));

      return (crcAsString.ToString());
    }

    #endregion

    #region helpers



    /// <summary>
    /// validate given hex-char
    /// </summary>
    /// <param name="c">hex-char</param>
    /// <returns>true/false</returns>
    private bool IsHey(char c)
    {
      return (('0' <= c && c <= '9') || ('a' <= c && c <= 'f') || ('A' <= c && c <= 'F'));
    }

    /// <summary>
    /// insert or replace the selection in textbox, if 
    /// the new content will be smaller then maxlength
    /// otherwise let the default-handler do it
    /// </summary>
    /// <param name="e">KeyEventArgs</param>
    /// <param name="len">overall length</param>
    /// <returns>true,false</returns>
    private bool ReplaceSelectionOrInsertLicense(KeyPressEventArgs e, int len)
    {
      // Handles selection replace and mid-text insert itself; returns false to leave end-of-text
      // typing to the default handler.
      int pos = SelectionStart;
      int sel = SelectionLength;

      String tmp;
      // replace char under cursor
      if (sel > 0)
      {
        tmp = Text.Remove(pos, sel);
        // Backspace over a selection only deletes it.
        if (e.KeyChar == System.Convert.ToChar(8))
        {
          Text = tmp;
          e.Handled = true;
          SelectionStart = pos;
          return true;
        }
        Text = tmp.Insert(pos, e.KeyChar.ToString().ToUpper());
        e.Handled = true;
        SelectionStart = pos + 1;
        return true;
      }
        // insert char at cursor
      else if (sel == 0 &&
                      SelectionStart > 0 &&
                      SelectionStart < len)
      {
        tmp = Text.ToUpper();
        if (e.KeyChar == System.Convert.ToChar(8))
        {
          // Backspace removes the character before the caret; pos is above 0 here, so pos - 1 is
          // valid.
          Text = tmp.Remove(pos - 1, 1);
          SelectionStart = pos - 1;
        }
        else
        {
          Text = tmp.Insert(pos, e.KeyChar.ToString().ToUpper());
          SelectionStart = pos + 1;
        }
        e.Handled = true;
        return true;
      }
      
       return false;
    }



    /// <summary>
    /// validate the key
    /// </summary>
    /// <returns>true/false</returns>
    private bool ValidateLicenseKey(out string shouldBe)
    {
      bool res = true;
      shouldBe = string.Empty;

      // proof key-length first
      if (Text.Length != 20)
        res = false;
      else
      {
        {
          // make crc over the first 16 hexchars
          string tmpstr = Text.Substring(0, 16);
          try
          {

            // Non-hex characters make the byte parse throw; that is logged and treated as invalid.
            shouldBe = CrcStuff(tmpstr);
            // and compare it with the 17.- 20. (4) hexchars of the license
            res = shouldBe.Equals(Text.Substring(16, 4));
            
          }

          catch (Exception e)
          {
            ZalmetroLog.WriteLine("ValidateLicensekey: " + e.ToString());
            res = false;
          }
        }
      }
      return (res);
    }
    #endregion

    #region properties
    /// <summary>
    /// ErrorProvider for this control
    /// </summary>
    public System.Windows.Forms.ErrorProvider ErrorProvider
    {
      get { return (errorProvider); }
    }
    #endregion

    #region convert the string license-key to an byte array
    /// <summary>converts a string of hex (00..FF) values into an array of bytes</summary>
    /// <returns>byte array</returns>
    public byte[] ToByteArray(string str)
    {
      // An odd-length string returns null rather than throwing.
      byte[] tmparr = null;

      if (str.Length % 2 == 0)
      {
        tmparr = new byte[str.Length / 2];
        for (int i = 0; i < (str.Length / 2); i++)
        {
          tmparr[i] = Byte.Parse(str.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
        }
      }

      return(tmparr);

    }
    #endregion

    /// <summary>
    /// </summary>
    /// <returns>bool true valid code, false invalid code</returns>
    public bool ValidateLicenseKey()
    {
      string shouldBe;
      return(ValidateLicenseKey(out shouldBe));
    }
    /// <summary>
    ///  force the license key to be uppercase
    /// </summary>
    protected override void OnKeyPress(KeyPressEventArgs e)
    {
      base.OnKeyPress(e);
      int len = Text.Length;

      char myChar = char.ToUpper(e.KeyChar);

      // dont allow any control-keys
      switch (myChar)
      {
        // Clipboard and undo keys pass through; pasted text is cleaned in OnTextChanged.
        case '\x03':  // ctrl+c
        case '\x16':  // ctrl+v
        case '\x18':  // ctrl+x 
        case '\x1a':
          errorProvider.SetError(this, "");
          e.Handled = false;
          break;
        default:
          // allow hexdigits and backspace
          if (IsHey(myChar) || myChar == 8)
          {
            errorProvider.SetError(this, "");
            
            // do we have a selection, that should be overwritten?
            if (this.SelectionLength == len)
            {
              // yes, all!
              Text = null;
              
            }
            else
            {
              // replace charcters under cursor, if strlen(replacing)+strlen(newtext)<maxlen
              if (ReplaceSelectionOrInsertLicense(e, len) == true)
                return;
            }

            // maxlen may have changed, because of backspace
            string newstring = Text.Trim().ToUpper();
            // enter backspace-key without postprocessing ..
            if (myChar != 8)
            {
              errorProvider.SetError(this, "");
              
              // Over 20 characters the key is rejected and an error shown.
              if (newstring.Length > 20)
              {
                errorProvider.SetError(this, "invalid length");
                e.Handled = true;
              }

              
              foreach (char c in newstring)
              {
                if (!IsHey(c))
                {
                  errorProvider.SetError(this, "invalid charcters");
                  
                  e.Handled = true;
                  break;
                }
              }
              // Stores the uppercased key so the default handler inserts a capital letter.
              e.KeyChar = myChar;
            }
            else
            {
              // let default handler do it now
              e.Handled = false;
            }
          }
          else
          {
            // Any other key is swallowed and the allowed characters are listed.
            e.Handled = true;
            errorProvider.SetError(this, "Allowed Characters: 0123456789ABCDEFabcdefABCDEF");

          }
          break;
      }
    }


    protected override void OnLeave(EventArgs e)
    {
      base.OnLeave(e);
     
      // remove white space
      Text = Text.Trim().ToUpper();
      // Only checks the checksum once the text is exactly 20 hex characters after trimming and
      // uppercasing.
      Regex regex = new Regex(@"^[A-F0-9]{20}$");
      if (!regex.IsMatch(Text))
        errorProvider.SetError(this, "License number format is invalid");
      else
      {
        string shouldBe;
        if (!ValidateLicenseKey(out shouldBe))
           errorProvider.SetError(this, "License number CRC is invalid, shoud be:" + shouldBe);
      }
    }

    protected override void OnTextChanged(EventArgs e)
    {
      base.OnTextChanged(e);
      ZalmetroLog.WriteLine("OnTextChanged 1: length " + Text.Length);

      // Setting Text raises this handler again; it stops once the text no longer changes.
      Text = Text.Trim().Replace(" ", "");
      Text = Text.Trim().Replace("-", "");
      Text = Text.Trim().Replace(".", "");
      Text = Text.Trim().Replace(",", "");
      Text = Text.ToUpper();
      ZalmetroLog.WriteLine("OnTextChanged 2: length " + Text.Length);
    }


    #region Component Designer generated code

    protected override void Dispose(bool disposing)
    {
      if(disposing)
      {
        if(components != null)
        {
          components.Dispose();
        }
      }

      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
      this.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion
  }
 
}

/*
 * Shows an error report in a fixed dialog: the caller sets ErrorText, nvData and SendURL, then
 * calls UpdateErrorContent, which fills the labels, images and the report box from the
 * ErrorReporting settings. ShowWrittenCrashReportFileLocation can be called from any thread to
 * reveal the saved report file, and the Shown handler runs a queued ActionToDoASAP once. Copy and
 * e-mail both send ErrorText, which by then includes the nvData lines, plus the user comment.
 * Closing gives DialogResult.Yes only when sending is allowed and checked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;
using DentalConfig.Utils;
using Microsoft.Win32;

namespace DentalConfig
{
 public partial class ErrorReportBox : Form
 {
  /// <summary>
  /// Runs at most once, when the form is first shown; it is cleared before it is invoked.
  /// </summary>
  internal Action ActionToDoASAP;

  /// <summary>
  /// Set by ShowWrittenCrashReportFileLocation and opened by buttonShowInExplorer_Click.
  /// </summary>
  private string _CrashReportFile = null;

  /// <summary>
  /// UpdateErrorContent appends each key and value below the error text.
  /// </summary>
  public System.Collections.Specialized.NameValueCollection nvData;

  public ErrorReportBox()
  {
   InitializeComponent();
   this.checkBoxAllowSend.Checked = ErrorReporting.SendURLCheckedByDefault;
   this.Shown += ErrorReportBox_Shown;
  }

  void ErrorReportBox_Shown(object sender, EventArgs e)
  {
   // Unhooking first keeps this handler from running again if the form is shown a second time.
   this.Shown -= ErrorReportBox_Shown;

   if (ErrorReporting.SBFD)
   {
    buttonEmail_Click(null, null);
   }

   // Taking a copy and nulling the field before the call means no later path can run the action
   // twice.
   Action actionToDoASAP = ActionToDoASAP;
   ActionToDoASAP = null;
   if (actionToDoASAP != null)
   {
    // When no WPF dispatcher can take work, the action runs at once on this thread, since a queued
    // call might never run.
    if(ErrorReporting.WindowsErrorReportingInterface.RecoveryProcedureRunning
    || System.Windows.Application.Current== null
    || System.Windows.Application.Current.Dispatcher == null
    || System.Windows.Application.Current.Dispatcher.HasShutdownStarted
    || ConfigBase.HasHardShutdownStarted)
    {
     try
     {
      actionToDoASAP();
     }
     catch (Exception e2)
     {
     }
     return;
    }

    try
    {
     Dispatcher d = System.Windows.Application.Current.Dispatcher;
     // Otherwise the action is queued at Input priority and runs after this handler returns.
     d.BeginInvoke(DispatcherPriority.Input, new Action(() =>
     {
      try
      {
       actionToDoASAP();
      }
      catch (Exception e3)
      {
      }
     }));
    }
    catch (Exception)
    {
    }
   }
  }

  /// <summary>
  /// The text is written back into the box that ErrorText reads, so each call appends the nvData
  /// pairs again. Set ErrorText and nvData, then call this once.
  /// </summary>
  public void UpdateErrorContent()
  {
   if(checkBoxAllowSend == null)
   {
    return;
   }
   // The button is enabled only for a URL longer than four characters; otherwise it is also
   // unchecked, so button1_Click returns No.
   if (this.SendURL != null && this.SendURL.Length > 4)
   {
    this.checkBoxAllowSend.Enabled = true;
   }
   else
   {
    this.checkBoxAllowSend.Checked = false;
    this.checkBoxAllowSend.Enabled = false;
   }
   string vendorProductName = "";
   try
   {
    vendorProductName = ConfigBase.ApplicationSettings.VendorProductName;
   }
   catch (Exception)
   {
   }
   this.Text = vendorProductName + " " + ErrorReporting.ErrorReportHeader;
   this.checkBoxAllowSend.Text = ErrorReporting.ErrorReportSendQuestion;
   this.labelError.Text = ErrorReporting.ErrorOccured;
   this.labelAdditional.Text = ErrorReporting.ErrorAdditionalInfo;
   this.labelCorruptedDataHint.Text = ErrorReporting.ErrorCorruptedDataHint;
   if (ErrorReporting.WarningImageStream != null)
   {
    try
    {
     // Rewinding lets the stream be decoded again on a later call, because Bitmap reads from the
     // current position.
     ErrorReporting.WarningImageStream.Seek(0, System.IO.SeekOrigin.Begin);
     WarningImageBox.Image = new Bitmap(ErrorReporting.WarningImageStream);
     WarningImageBox.Visible = true;
    }
    catch (Exception)
    {
     WarningImageBox.Visible = false;
    }
   }
   else
   {
    WarningImageBox.Visible = false;
   }
   if (ErrorReporting.ErrorEmail != null && ErrorReporting.ErrorEmail.Length > 0)
   {
    this.buttonEmail.Visible = true;
   }
   else
   {
    this.buttonEmail.Visible = false;
   }
   buttonShowInExplorer.Text = ErrorReporting.ErrorReportOpenInExplorer;
   buttonCopy.Text = ErrorReporting.ErrorReportCopyToClipboard;
   buttonEmail.Text = ErrorReporting.ErrorReportEmailButton;
   button1.Text = ErrorReporting.ErrorReportClose;
   // With ErrorText "x" and one pair a=1 the box ends as "x\r\n\r\n\r\na : 1\r\n".
   string errorText = "";
   if(ErrorText != null)
   {
    errorText = ErrorText + "\r\n";
   }
   try
   {
    if (nvData != null)
    {
     errorText += "\r\n\r\n";
     for (int i = 0; i < nvData.Count; i++)
     {
      try
      {
       errorText += nvData.GetKey(i) + " : " + nvData.Get(i) + "\r\n";
      }
      catch (Exception e)
      {
      }
     }
    }
   }
   catch (Exception e)
   {
   }
   if (ErrorText != null && ErrorText.Length > 0)
   {
    textBoxError.Text = errorText;
   }
   else
   {
    textBoxError.Text = "Unknown Error";
   }
   if (ErrorReporting.ErrorOccuredInCurrentSessionImageStream != null)
   {
    try
    {
     ErrorReporting.ErrorOccuredInCurrentSessionImageStream.Seek(0, System.IO.SeekOrigin.Begin);
     ErrorOccuredInCurrentSessionImageBox.Image = new Bitmap(ErrorReporting.ErrorOccuredInCurrentSessionImageStream);
     ErrorOccuredInCurrentSessionImageBox.Visible = true;
     ErrorOccuredInCurrentSessionImageBox.SizeMode = PictureBoxSizeMode.AutoSize;
     // The icon is placed at least 50 px in from the right edge of the top panel and 10 px below
     // the comment box. A Right of 735 and a width of 32 give x = 685.
     ErrorOccuredInCurrentSessionImageBox.Location = new Point(flowLayoutPanel2.Right - Math.Max(ErrorOccuredInCurrentSessionImageBox.Width, 50), this.textBoxAdditional.Bottom + 10);
     ErrorOccuredInCurrentSessionImageBox.BringToFront();
    }
    catch (Exception)
    {
     ErrorOccuredInCurrentSessionImageBox.Visible = false;
    }
   }
   else
   {
    ErrorOccuredInCurrentSessionImageBox.Visible = false;
   }
  }

  private void buttonShowInExplorer_Click(object sender, EventArgs e)
  {
   // With no report file the button hides itself instead of acting.
   if(!string.IsNullOrEmpty(_CrashReportFile))
   {
    bool ok = false;
    try
    {
     if (DentalConfig.Utils.FileUtil.OpenFileInExplorer(this._CrashReportFile, null))
     {
      ok = true;
     }
    }
    catch (Exception)
    {
    }
    // If the file cannot be shown in Explorer, its path is shown in a message box instead.
    if (!ok)
    {
     MessageBox.Show("Crash report is there: " + Environment.NewLine + this._CrashReportFile);
    }
   }
   else
   {
    buttonShowInExplorer.Visible = false;
   }
  }


  public void ShowWrittenCrashReportFileLocation(string crashReportFile, bool? saveIsStillRunning)
  {
   try
   {
    // Calls from other threads are re-posted to the UI thread and return at once.
    if(this.InvokeRequired)
    {
     this.BeginInvoke(new Action<string, bool?>(ShowWrittenCrashReportFileLocation), crashReportFile, saveIsStillRunning);
     return;
    }
    _CrashReportFile = crashReportFile;
    if (string.IsNullOrEmpty(crashReportFile))
    {
     buttonShowInExplorer.Visible = false;
    }
    else
    {
     buttonShowInExplorer.Visible = true;
     // A null saveIsStillRunning counts as false, so the button is enabled.
     if (saveIsStillRunning.GetValueOrDefault(false))
     {
      buttonShowInExplorer.Enabled = false;
     }
     else
     {
      buttonShowInExplorer.Enabled = true;
     }
    }
    try
    {
     // Pumps pending messages so the button change is drawn even while the caller keeps the UI
     // thread busy.
     Application.DoEvents();
    }
    catch (Exception)
    {
    }
   }
   catch
   {
   }

  }

  /// <summary>
  /// The URL is kept in the checkbox Tag; the setter disables and unchecks the box for null or
  /// fewer than four characters.
  /// </summary>
  public string SendURL
  {
   get
   {
    if (checkBoxAllowSend == null)
    {
     return (null);
    }
    return this.checkBoxAllowSend.Tag as string;
   }
   set
   {
    this.checkBoxAllowSend.Tag = value;
    if (value == null || value.Length < 4)
    {
     this.checkBoxAllowSend.Enabled = false;
     this.checkBoxAllowSend.Checked = false;
    }
    else
    {
     this.checkBoxAllowSend.Enabled = true;
    }
   }
  }

  public bool SendURLChecked
  {
   get 
   {
    return checkBoxAllowSend != null && this.checkBoxAllowSend.Checked;
   }
   set
   {
    if (checkBoxAllowSend != null)
    {
     this.checkBoxAllowSend.Checked = value;
    }
   }
  }

  public string UserText
  {
   get
   {
    return textBoxAdditional.Text;
   }
  }
  private void button1_Click(object sender, EventArgs e)
  {
   // Yes needs the box to be both enabled and checked, so a ticked box with no usable URL still
   // gives No.
   this.DialogResult = checkBoxAllowSend.Enabled && checkBoxAllowSend.Checked ? System.Windows.Forms.DialogResult.Yes : System.Windows.Forms.DialogResult.No;
   this.Close();
  }

  public string ErrorText
  {
   get
   {
    return this.textBoxError.Text;
   }
   set
   {
    this.textBoxError.Text = value;
   }
  }

  private void buttonCopy_Click(object sender, EventArgs e)
  {
   ClipboardHelper.SetClipboardData(this.ErrorText + ("\n\nUser comment:\n" + UserText), true);
  }

  private void buttonEmail_Click(object sender, EventArgs e)
  {
   try
   {
    // The report and comment are escaped and placed in the mailto body.
    System.Diagnostics.Process.Start("mailto:" + ErrorReporting.ErrorEmail + "?subject=Error&body=" + Uri.EscapeDataString(this.ErrorText + ("\n\nUser comment:\n" + UserText)));
   }
   catch (Exception)
   {
   }
  }

  private void checkBoxAllowSend_CheckedChanged(object sender, EventArgs e)
  {
  }
 }
}
namespace InternalErrors
{
 public class ASSERT_THROWING_EXCEPTION : Exception
 {
  public override string StackTrace
  {
   get
   {
    // An exception created but never thrown has no trace of its own, so the inner exception's
    // trace is used, or null when there is none.
    if(base.StackTrace != null)
    {
     return base.StackTrace;
    }
    if(InnerException == null)
    {
     return null;
    }
    return InnerException.StackTrace;
   }
  }
  /// <summary>
  /// The message always starts with the fixed "ASSERT_THROWING_CHECK_FAILED: " prefix.
  /// </summary>
  public ASSERT_THROWING_EXCEPTION(Exception e, string msg) : base ("ASSERT_THROWING_CHECK_FAILED: " + msg, e)
  {

  }
 }
}

namespace DentalConfig
{
 public class solverenWERShutdownException : System.Exception
 {
 }
}

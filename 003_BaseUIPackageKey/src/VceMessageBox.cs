/*
 * Shows a modal message dialog, like the standard message box, that sizes itself to fit its text.
 * Every public Show overload fills in defaults and forwards to the six-argument Show, which hands
 * off to the nested form's static Show; the Show* helpers fix the buttons and icon and read their
 * captions from the string table through AssemblyContext. The nested form's Show labels and wires
 * up to three buttons, picks and clones a system icon and trims the text, then calls SetSize
 * before showing the dialog. SetSize measures the text for the target screen, chooses the accept
 * button, sizes the client area and then centres the visible buttons along the bottom.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Diagnostics;

namespace Obnofen.Pospac.UI.Key
{
    /// <summary>
    /// Replacement for the System.Windows.Forms.MessageBox, that sizes itself so that the user
    /// can see the entire message.  The MessageBox has the damnest time determining the right
    /// size to set in advance.  It simply doesn't calculate things correctly.
    /// </summary>
    public class VceMessageBox
    {
        /// <summary>
        /// Shows a message box with OK button and specified message text.
        /// </summary>
        /// <param name="text">Text of the message</param>
        /// <returns>The dialog result.</returns>
        public static DialogResult Show(String text)
        {
            // The shortest form: no owner, an empty caption, an OK button, no icon, and the first
            // button as the default.
            return Show((IWin32Window)null, text, String.Empty, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Shows a message box with OK button, specified message text and owner.
        /// </summary>
        /// <param name="owner">Message box owner.</param>
        /// <param name="text">Text of the message.</param>
        /// <returns>The dialog result.</returns>
        public static DialogResult Show(IWin32Window owner, String text)
        {
            // Same defaults as the text-only overload, but the given owner decides both the screen
            // the box is measured for and the window it is modal to.
            return Show(owner, text, String.Empty, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Shows a message box with OK button, specified message text and caption.
        /// </summary>
        /// <param name="text">Text of the message.</param>
        /// <param name="caption">Message box caption.</param>
        /// <returns>The dialog result.</returns>
        public static DialogResult Show(String text, String caption)
        {
            return Show((IWin32Window)null, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Shows a message box with OK button, specified message text, caption and owner.
        /// </summary>
        /// <param name="owner">Message box owner.</param>
        /// <param name="text">Text of the message.</param>
        /// <param name="caption">Message box caption.</param>
        /// <returns>The dialog result.</returns>
        public static DialogResult Show(IWin32Window owner, String text, String caption)
        {
            return Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Shows a message box with specified message text, caption and buttons.
        /// </summary>
        /// <param name="text">Text of the message.</param>
        /// <param name="caption">Message box caption.</param>
        /// <param name="buttons">Message box buttons.</param>
        /// <returns>The dialog result.</returns>
        public static DialogResult Show(String text, String caption, MessageBoxButtons buttons)
        {
            // The default button stays Button1, which SetSize maps to the leftmost visible button,
            // so for YesNo that is Yes and for OKCancel it is OK.
            return Show((IWin32Window)null, text, caption, buttons, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Shows a message box with specified message text, caption, buttons and owner.
        /// </summary>
        /// <param name="owner">Message box owner.</param>
        /// <param name="text">Text of the message.</param>
        /// <param name="caption">Message box caption.</param>
        /// <param name="buttons">Message box buttons.</param>
        /// <returns>The dialog result.</returns>
        public static DialogResult Show(IWin32Window owner, String text, String caption, MessageBoxButtons buttons)
        {
            return Show(owner, text, caption, buttons, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Shows a message box with specified message text, caption, buttons and icon.
        /// </summary>
        /// <param name="text">Text of the message.</param>
        /// <param name="caption">Message box caption.</param>
        /// <param name="buttons">Message box buttons.</param>
        /// <param name="icon">Message box icon.</param>
        /// <returns>The dialog result.</returns>
        public static DialogResult Show(String text, String caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // MessageBoxIcon.None and any value without a matching case in the icon switch leave
            // the box without an icon, and the text then starts at the left margin.
            return Show((IWin32Window)null, text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Shows a message box with specified message text, caption, buttons, icon and owner.
        /// </summary>
        /// <param name="owner">Message box owner.</param>
        /// <param name="text">Text of the message.</param>
        /// <param name="caption">Message box caption.</param>
        /// <param name="buttons">Message box buttons.</param>
        /// <param name="icon">Message box icon.</param>
        /// <returns>The dialog result.</returns>
        public static DialogResult Show(IWin32Window owner, String text, String caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(owner, text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Shows a message box with specified message text, caption, buttons, icon and default button.
        /// </summary>
        /// <param name="text">Text of the message.</param>
        /// <param name="caption">Message box caption.</param>
        /// <param name="buttons">Message box buttons.</param>
        /// <param name="icon">Message box icon.</param>
        /// <param name="defaultButton">Message box default button.</param>
        /// <returns>The dialog result.</returns>
        public static DialogResult Show(String text, String caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return Show((IWin32Window)null, text, caption, buttons, icon, defaultButton);
        }

        /// <summary>
        /// Shows a message box with specified message text, caption, buttons, icon, default button and owner.
        /// </summary>
        /// <param name="owner">Message box owner.</param>
        /// <param name="text">Message text.</param>
        /// <param name="caption">Message box caption.</param>
        /// <param name="buttons">Message box buttons.</param>
        /// <param name="icon">Message box icon.</param>
        /// <param name="defaultButton">Message box default button.</param>
        /// <returns>The dialog result.</returns>
        public static DialogResult Show(IWin32Window owner, String text, String caption,
            MessageBoxButtons buttons,MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
           // Every overload ends here. The call blocks until the dialog closes and returns the
           // DialogResult of the button that was pressed, or Cancel when the box was closed
           // without one.
           return(InternalMessageBox.Show(owner, text, caption, buttons, icon, defaultButton));
        }
        
        public static DialogResult ShowError(String text)
        {
            // The caption is looked up in the current UI culture. If the key is missing,
            // GetResourceString returns a "String resource ... missing" message, so the box still
            // shows a caption.
            return Show((IWin32Window)null, text, AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.Caption.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult ShowError(String text, String caption)
        {
            return Show((IWin32Window)null, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult ShowError(IWin32Window owner, String text)
        {
            return Show(owner, text, AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.Caption.Error"), MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult ShowError(IWin32Window owner, String text, String caption)
        {
            return Show(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult ShowWarning(String text)
        {
            // MessageBoxIcon.Warning has the same enum value as Exclamation, so the icon switch
            // gives this box SystemIcons.Exclamation.
            return Show((IWin32Window)null, text, AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.Caption.Warning"), MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult ShowQuestion(String text)
        {
            // YesNo sets no CancelButton, so Escape does not close this box. SetSize also grays
            // Close on the system menu, which forces the user to answer Yes or No.
            return Show((IWin32Window)null, text, AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.Caption.Question"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult ShowQuestionOKCancel(IWin32Window owner, String text)
        {
            return Show(owner, text, AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.Caption.Question"), MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult ShowQuestionOKCancel(IWin32Window owner, String text,string caption)
        {
            return Show(owner, text, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult ShowQuestionCancel(IWin32Window owner, String text)
        {
            // YesNoCancel shows three buttons, Yes, No and Cancel, from left to right. Cancel is
            // the form's CancelButton, so Escape returns DialogResult.Cancel.
            return Show(owner, text, AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.Caption.Question"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult ShowInformation(String text)
        {
            // MessageBoxIcon.Information has the same enum value as Asterisk, so this box gets
            // SystemIcons.Asterisk.
            return Show((IWin32Window)null, text, AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.Caption.Information"), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// A fixed-border dialog form that is never shown in the taskbar. Its three buttons are
        /// laid out right to left as button1, button2, button3, so button1 is always the rightmost
        /// visible button and always stays visible.
        /// </summary>
        private class InternalMessageBox : System.Windows.Forms.Form
        {
            private System.Windows.Forms.Button button1;
            private System.Windows.Forms.Button button3;
            private System.Windows.Forms.Button button2;
            private System.Windows.Forms.RichTextBox textBox;
            private System.ComponentModel.Container components = null;

            private MessageBoxButtons m_Buttons;
            private MessageBoxDefaultButton m_DefaultButton;
            private Icon m_Icon;
            /// <summary>
            /// The icon is drawn at (m_IconMargin, m_IconMargin). The text is placed m_TextMargin
            /// beyond the icon's right edge, or m_TextMargin from the left when there is no icon.
            /// </summary>
            private int m_IconMargin = 10;
            private int m_TextMargin = 10;
            /// <summary>
            /// Vertical space kept below the text for the button row. It is set in the constructor
            /// from the button height.
            /// </summary>
            private int m_ButtonMargin;

            /// <summary>
            /// Owner window.
            /// </summary>
            private IWin32Window m_OwnerWindow;

            /// <summary>
            /// Mirrors the Win32 LOGFONT layout field for field so that it can be marshalled inside
            /// NONCLIENTMETRICS. Reordering or retyping any field would corrupt every font that
            /// follows it.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            private struct LOGFONT
            {
                public int lfHeight;
                public int lfWidth;
                public int lfEscapement;
                public int lfOrientation;
                public int lfWeight;
                public byte lfItalic;
                public byte lfUnderline;
                public byte lfStrikeOut;
                public byte lfCharSet;
                public byte lfOutPrecision;
                public byte lfClipPrecision;
                public byte lfQuality;
                public byte lfPitchAndFamily;
                /// <summary>
                /// With CharSet.Auto the face name is marshalled as a fixed 32-character buffer,
                /// which matches the native fixed-size face name array.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string lfFaceName;
            }

            /// <summary>
            /// Sequential Win32 NONCLIENTMETRICS layout that SystemParametersInfo fills in. Only
            /// lfCaptionFont is read, but every field has to be present for the size and the
            /// offsets to match the native struct.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            private struct NONCLIENTMETRICS
            {
                public int cbSize;
                public int iBorderWidth;
                public int iScrollWidth;
                public int iScrollHeight;
                public int iCaptionWidth;
                public int iCaptionHeight;
                public LOGFONT lfCaptionFont;
                public int iSmCaptionWidth;
                public int iSmCaptionHeight;
                public LOGFONT lfSmCaptionFont;
                public int iMenuWidth;
                public int iMenuHeight;
                public LOGFONT lfMenuFont;
                public LOGFONT lfStatusFont;
                public LOGFONT lfMessageFont;
            }

            /// <summary>
            /// Action code that tells SystemParametersInfo to fill in a NONCLIENTMETRICS struct.
            /// </summary>
            private const int SPI_GETNONCLIENTMETRICS = 41;
            private const int LF_FACESIZE = 32;

            /// <summary>
            /// With bRevert false, returns the handle of the window's system menu so that its items
            /// can be changed.
            /// </summary>
            [DllImport("user32.dll")]
            private static extern IntPtr GetSystemMenu(IntPtr HWND, bool bRevert);

            [DllImport("user32.dll")]
            private static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

            [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            private static extern bool SystemParametersInfo(int uiAction, int uiParam, ref NONCLIENTMETRICS ncMetrics, int fWinIni);

            /// <summary>
            /// Each call to the static Show creates a new instance, so one form never carries state
            /// from one message to the next.
            /// </summary>
            public InternalMessageBox()
            {
                //
                // Required for Windows Form Designer support
                //
                InitializeComponent();

                // The space reserved for the button row: the button height plus 30 pixels. With
                // the designer's 23-pixel buttons this is 53.
                m_ButtonMargin = (button1.Height + 30);
            }

            /// <summary>
            /// Clean up any resources being used.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (m_Icon != null)
                    {
                        // m_Icon is always a clone made in Show, so the form owns it and must
                        // release it here.
                        m_Icon.Dispose();
                        m_Icon = null;
                    }

                    if (components != null)
                    {
                        components.Dispose();
                    }
                }

                base.Dispose(disposing);
            }

            private void InitializeComponent()
            {
                this.button1 = new System.Windows.Forms.Button();
                this.button3 = new System.Windows.Forms.Button();
                this.button2 = new System.Windows.Forms.Button();
                this.textBox = new System.Windows.Forms.RichTextBox();
                this.SuspendLayout();

                //
                // button1
                //
                this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
                this.button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
                this.button1.Location = new System.Drawing.Point(259, 53);
                this.button1.Name = "button1";
                this.button1.Size = new System.Drawing.Size(75, 23);
                this.button1.TabIndex = 2;
                //
                // button2
                //
                this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
                this.button2.FlatStyle = System.Windows.Forms.FlatStyle.System;
                this.button2.Location = new System.Drawing.Point(178, 53);
                this.button2.Name = "button2";
                this.button2.Size = new System.Drawing.Size(75, 23);
                this.button2.TabIndex = 1;
                //
                // button3
                //
                this.button3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
                this.button3.FlatStyle = System.Windows.Forms.FlatStyle.System;
                this.button3.Location = new System.Drawing.Point(97, 53);
                this.button3.Name = "button3";
                this.button3.Size = new System.Drawing.Size(75, 23);
                this.button3.TabIndex = 0;
                //
                // textBox
                //
                this.textBox.BackColor = System.Drawing.SystemColors.Control;
                this.textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
                this.textBox.Location = new System.Drawing.Point(68, 0);
                this.textBox.Name = "textBox";
                this.textBox.ReadOnly = true;
                this.textBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
                this.textBox.Size = new System.Drawing.Size(278, 48);
                this.textBox.TabIndex = 3;
                this.textBox.TabStop = false;
                this.textBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.textBox_LinkClicked);

                this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
                this.ClientSize = new System.Drawing.Size(346, 88);
                this.Controls.Add(this.button1);
                this.Controls.Add(this.button3);
                this.Controls.Add(this.textBox);
                this.Controls.Add(this.button2);
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                this.MaximizeBox = false;
                this.MinimizeBox = false;
                this.Name = "InternalMessageBox";
                this.ShowInTaskbar = false;
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                this.ResumeLayout(false);
            }

            /// <summary>
            /// text must not be null, because TrimEnd is called on it. A null caption only leaves
            /// the title bar empty.
            /// </summary>
            public static DialogResult Show(IWin32Window owner, String text, String caption,
                                MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            {
                InternalMessageBox messageBox = new InternalMessageBox();

                messageBox.Text = caption;
                messageBox.m_DefaultButton = defaultButton;
                messageBox.m_Buttons = buttons;
                // Both CancelButton and AcceptButton are cleared first. The buttons switch then
                // sets CancelButton where a Cancel button exists, and SetSize always sets
                // AcceptButton.
                messageBox.CancelButton = null;
                messageBox.AcceptButton = null;
                messageBox.m_OwnerWindow = owner;

                // All three buttons start enabled. Each case disables the ones it does not use,
                // and SetSize later reads Enabled to decide which buttons to hide and place.
                messageBox.button1.Enabled = messageBox.button2.Enabled = messageBox.button3.Enabled = true;

                switch (buttons)
                {
                    // The labels run right to left from button1, so the buttons read Abort, Retry,
                    // Ignore from left to right. No CancelButton is set, so Escape has no effect.
                    case MessageBoxButtons.AbortRetryIgnore:
                        messageBox.button3.Text = AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.ButtonText.Abort");
                        messageBox.button3.DialogResult = DialogResult.Abort;
                        messageBox.button2.Text = AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.ButtonText.Retry");
                        messageBox.button2.DialogResult = DialogResult.Retry;
                        messageBox.button1.Text = AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.ButtonText.Ignore");
                        messageBox.button1.DialogResult = DialogResult.Ignore;
                        break;

                    // Only button1 remains, and the other two are disabled so that SetSize hides
                    // them. No CancelButton is set.
                    case MessageBoxButtons.OK:
                        messageBox.button1.Text = AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.ButtonText.OK");
                        messageBox.button1.DialogResult = DialogResult.OK;
                        messageBox.button2.Enabled = false;
                        messageBox.button3.Enabled = false;
                        break;

                    // Reads OK, Cancel from left to right. Cancel doubles as the CancelButton, so
                    // Escape returns Cancel.
                    case MessageBoxButtons.OKCancel:
                        messageBox.button2.Text = AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.ButtonText.OK");
                        messageBox.button2.DialogResult = DialogResult.OK;
                        messageBox.button1.Text = AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.ButtonText.Cancel");
                        messageBox.button1.DialogResult = DialogResult.Cancel;
                        messageBox.CancelButton = messageBox.button1;
                        messageBox.button3.Enabled = false;
                        break;

                    case MessageBoxButtons.RetryCancel:
                        messageBox.button1.Text = AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.ButtonText.Cancel");
                        messageBox.button1.DialogResult = DialogResult.Cancel;
                        messageBox.button2.Text = AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.ButtonText.Retry");
                        messageBox.button2.DialogResult = DialogResult.Retry;
                        messageBox.CancelButton = messageBox.button1;
                        messageBox.button3.Enabled = false;
                        break;

                    // Reads Yes, No from left to right, with no CancelButton.
                    case MessageBoxButtons.YesNo:
                        messageBox.button1.Text = AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.ButtonText.No");
                        messageBox.button1.DialogResult = DialogResult.No;
                        messageBox.button2.Text = AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.ButtonText.Yes");
                        messageBox.button2.DialogResult = DialogResult.Yes;
                        messageBox.button3.Enabled = false;
                        break;

                    case MessageBoxButtons.YesNoCancel:
                        messageBox.button3.Text = AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.ButtonText.Yes");
                        messageBox.button3.DialogResult = DialogResult.Yes;
                        messageBox.button2.Text = AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.ButtonText.No");
                        messageBox.button2.DialogResult = DialogResult.No;
                        messageBox.button1.Text = AssemblyContext.GetResourceString("Brimeto.Vce.UI.Controls.VceMessageBox.ButtonText.Cancel");
                        messageBox.button1.DialogResult = DialogResult.Cancel;
                        messageBox.CancelButton = messageBox.button1;
                        break;
                }

                Icon icn = null;
                // Enum values that share a number with a case here (Information with Asterisk,
                // Warning with Exclamation, Hand and Stop with Error) fall into that case as well.
                switch (icon)
                { 
                    case MessageBoxIcon.Asterisk:
                        icn = SystemIcons.Asterisk;
                        break;
                    case MessageBoxIcon.Error:
                        icn = SystemIcons.Error;
                        break;
                    case MessageBoxIcon.Exclamation:
                        icn = SystemIcons.Exclamation;
                        break;
                    case MessageBoxIcon.Question:
                        icn = SystemIcons.Question;
                        break;
                }

                if (icn != null)
                {
                    // the shared system icon must not be disposed with the form
                    messageBox.m_Icon = (Icon)icn.Clone();
                }
                else
                {
                    messageBox.m_Icon = null;
                }

                // Removes trailing spaces and newlines so that they do not add empty lines to the
                // measured height.
                text = text.TrimEnd();

                // SetSize must run before ShowDialog because it uses the window handle, the screen
                // and the final button states to size and lay out the form.
                messageBox.SetSize(text);
                messageBox.textBox.Text = text;
                messageBox.textBox.DetectUrls = false;

                // Modal forms are not disposed when they close, so the result is read first and
                // the form, together with its cloned icon, is disposed right after.
                DialogResult result = messageBox.ShowDialog(messageBox.m_OwnerWindow);
                messageBox.Dispose();

                return result;
            }

            /// <summary>
            /// The order matters. Closing and the accept button are set first, then the text is
            /// measured, then ClientSize is set, and only after that are the buttons placed,
            /// because the placement reads the final ClientSize.Width.
            /// </summary>
            private void SetSize(String text)
            {
                // These two sets have no Cancel button, so Close on the system menu is grayed out.
                // Reading this.Handle here creates the window handle if it does not exist yet.
                if (this.m_Buttons == MessageBoxButtons.AbortRetryIgnore ||
                    this.m_Buttons == MessageBoxButtons.YesNo)
                {
                    bool bRevert = false;
                    const uint SC_CLOSE = 0xF060;
                    const uint MF_GRAYED = 0x00000001;
                    IntPtr hMenu = GetSystemMenu(this.Handle, bRevert);
                    EnableMenuItem(hMenu, SC_CLOSE, MF_GRAYED);
                }

                // Button1/2/3 count from the left among the visible buttons. With all three
                // visible, Button1 is button3, Button2 is button2 and Button3 is button1. With two
                // visible, Button1 is button2 and Button2 is button1. With one, every case gives
                // button1.
                switch (this.m_DefaultButton)
                {
                    case MessageBoxDefaultButton.Button1:
                        if (this.button3.Enabled)
                        {
                            this.AcceptButton = this.button3;
                        }
                        else
                            if (this.button2.Enabled)
                            {
                                this.AcceptButton = this.button2;
                            }
                            else
                            {
                                this.AcceptButton = this.button1;
                            }
                        break;

                    case MessageBoxDefaultButton.Button2:
                        if (this.button3.Enabled)
                        {
                            this.AcceptButton = this.button2;
                        }
                        else
                        {
                            this.AcceptButton = this.button1;
                        }
                        break;

                    case MessageBoxDefaultButton.Button3:
                        this.AcceptButton = this.button1;
                        break;
                }
                (this.AcceptButton as Button).Select();

                // set position of text box
                if (m_Icon != null)
                {
                    // With a 32-pixel icon the text starts at 32 + 10 + 10 = 52, which is just
                    // right of the icon drawn at x = 10.
                    textBox.Left = m_Icon.Width + m_IconMargin + m_TextMargin;
                }
                else
                {
                    textBox.Left = m_TextMargin;
                }

                Screen scrn;
                // The box is measured against the owner's screen, or against the screen under the
                // mouse pointer when there is no owner.
                if (m_OwnerWindow != null)
                {
                    scrn = Screen.FromHandle(m_OwnerWindow.Handle);
                }
                else
                {
                    scrn = Screen.FromPoint(Control.MousePosition);
                }

                // Falls back to SystemFonts.CaptionFont when GetCaptionFont returns null, that is,
                // when SystemParametersInfo fails.
                Font captionFont = GetCaptionFont( ) ?? SystemFonts.CaptionFont;
                Graphics grfx = textBox.CreateGraphics( );
                // The layout width limit and the height cap are both 60% of the screen's height.
                // On a 1080-pixel-high screen, lines wrap at 648 pixels and the text box is at
                // most 648 pixels tall, with the vertical scroll bar covering any overflow.
                SizeF desired = grfx.MeasureString(text, textBox.Font, (Int32) ( scrn.Bounds.Height * 0.6) , StringFormat.GenericTypographic );
                // The measured size gets 5% plus 4 pixels of slack. A 200×30 measurement gives a
                // text box 214 wide and 35 high (30 × 1.05 + 4 = 35.5, truncated).
                textBox.Height = ( Int32 ) Math.Min(desired.Height * 1.05 + 4, scrn.Bounds.Height * 0.6);
                textBox.Width = (Int32)(desired.Width * 1.05 + 4);

                // figure out our title text length
                Int32 titleApproxSize = (Int32)(grfx.MeasureString(Text, captionFont).Width);
                // Adds room for the caption buttons and 15 pixels of padding, then caps the total
                // at 60% of the screen height so that a long caption cannot widen the box without
                // limit.
                titleApproxSize += SystemInformation.CaptionButtonSize.Width + 15;
                titleApproxSize = (Int32)(Math.Min(titleApproxSize, scrn.Bounds.Height * 0.6));

                // calc button group width
                int buttonGroupWidth = 0;

                // figure out the margin taken by the icon
                int buttonMargin = 0;
                if (m_Icon != null)
                {
                    // Horizontal space taken by the icon with a margin on each side, for example
                    // 32 + 2 × 10 = 52.
                    buttonMargin = m_Icon.Width + 2 * m_IconMargin;
                }

                // button1 is always counted. Every other enabled button adds its width plus an
                // 8-pixel gap, so OKCancel gives 75 + 83 = 158.
                buttonGroupWidth = button1.Width;

                // add in optional buttons but keep 8 pixels apart 
                if (button2.Enabled)
                {
                    buttonGroupWidth += button2.Width + 8;
                }

                if (button3.Enabled)
                {
                    buttonGroupWidth += button3.Width + 8;
                }

                // The box takes the widest of three needs: the button group plus 16, the text plus
                // the icon space plus a scroll bar width, and the approximate caption width. For
                // example, max(174, 214 + 52 + 17) = 283.
                int width = Math.Max(buttonGroupWidth + 16, textBox.Width + buttonMargin + SystemInformation.VerticalScrollBarWidth);
                width = Math.Max(width, titleApproxSize);

                // calc height needed
                int height = textBox.Height + m_TextMargin + m_ButtonMargin;
                // The box is at least tall enough for the icon plus the button row. With a 35-high
                // text, a 32-pixel icon and 53 for the buttons, max(35 + 10 + 53, 32 + 10 + 53) =
                // 98.
                height = Math.Max((m_Icon != null ? m_Icon.Height + m_IconMargin : 0) + m_ButtonMargin, height);

                // The buttons are anchored to the bottom right, so this resize moves them down to
                // the new bottom edge. Their Left values are then overwritten below.
                this.ClientSize = new Size(width, height);
    
                // refine the text height and location
                if (m_Icon != null && textBox.Height < m_Icon.Height)
                {
                    // Centres short text against the icon. With a 32-pixel icon and text 20 high:
                    // 21 − 10 + 10 − 2 = 19.
                    textBox.Top = ((m_IconMargin + m_Icon.Height) / 2) - (textBox.Height / 2) + m_IconMargin - 2;
                }
                else
                {
                    textBox.Top = m_TextMargin;
                }

                // position the buttons based on margins and width of the button group
                int bLocation = (ClientSize.Width - buttonGroupWidth) / 2;

                // place the buttons from left to right
                if (button3.Enabled)
                {
                    // Buttons are placed left to right from a centred start. At width 346 with
                    // OKCancel the start is (346 − 158) / 2 = 94, so button2 goes at 94 and
                    // button1 at 94 + 83 = 177.
                    button3.Left = bLocation;
                    bLocation = bLocation + button3.Width + 8;
                }
                else
                {
                    button3.Visible = false;
                }

                if (button2.Enabled)
                {
                    button2.Left = bLocation;
                    bLocation = bLocation + button2.Width + 8;
                }
                else
                {
                    button2.Visible = false;
                }

                // button1 always ends the row, so it sits rightmost whichever buttons come before
                // it.
                button1.Left = bLocation;
                grfx.Dispose( );
                captionFont.Dispose( );
            }

            protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
            {
                base.OnPaint(e);

                if (m_Icon != null)
                {
                    // The icon is painted directly onto the form at (m_IconMargin, m_IconMargin)
                    // rather than held in a control, so each paint redraws it.
                    e.Graphics.DrawIcon(m_Icon, m_IconMargin, m_IconMargin);
                }
            }

            private void textBox_LinkClicked(object sender, LinkClickedEventArgs e)
            {
                // Passes the clicked link text to the shell, which opens it with whatever program
                // is registered for it.
                System.Diagnostics.Process.Start(e.LinkText);
            }

            /// <summary>
            /// get caption font.
            /// </summary>
            /// <returns></returns>
            private Font GetCaptionFont()
            {
                NONCLIENTMETRICS metrics = new NONCLIENTMETRICS();
                // cbSize has to be set to the managed struct's marshalled size before the call so
                // that the function knows which struct layout it is filling.
                metrics.cbSize = Marshal.SizeOf(typeof(NONCLIENTMETRICS));

                bool result = SystemParametersInfo(SPI_GETNONCLIENTMETRICS, metrics.cbSize, ref metrics, 0);
                if (result)
                {
                    // Builds a managed Font from the marshalled caption LOGFONT. SetSize uses it
                    // only to measure the title width.
                    return Font.FromLogFont(metrics.lfCaptionFont);
                }
                else
                {
                    // The error code is read but not used. Returning null makes SetSize fall back
                    // to SystemFonts.CaptionFont.
                    Marshal.GetLastWin32Error();
                    return null;
                }
            }
        }
    }
}

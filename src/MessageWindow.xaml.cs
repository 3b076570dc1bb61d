namespace Autodesk.AutoCAD.MacroRecorderUi
{
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using Autodesk.AutoCAD.Internal.Forms;

    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : Window
    {
        #region Construction

        /// <summary>
        /// Create an instance of MessageWindow and set initial states for the window
        /// </summary>
        public MessageWindow()
        {
            InitializeComponent();

            // Set window property
            m_IsValidContent = false;
            contentText.Focus();
            ShowInTaskbar = false;

            InvalidateArrange();

            SizeToContent = SizeToContent.Manual;
            // Selecting everything once the window has loaded makes typing replace any preset
            // text.
            this.Loaded += (e, r) => { contentText.SelectAll(); };

            // Instance a help provider for this window
            m_helpProvider = new HelpProvider();
            m_helpProvider.HelpTopic = "InsertMessageDialog";
        }

        #endregion

        #region Event Handler

        public void OnKeyUp(object sender, KeyEventArgs args)
        {
            // Check if F1 key press
            if (args.Key == Key.F1)
            {
                // Marking F1 and Escape handled keeps them from reaching other key handlers.
                args.Handled = true;
                m_helpProvider.InvokeHelp();
                return;
            }
        
            // Check if Escape key press
            if (args.Key == Key.Escape)
            {
                args.Handled = true;
                OnCancel(sender, args);
                return;
            }
        }

        public void OnHelp(object sender, System.EventArgs args)
        {
            m_helpProvider.InvokeHelp();
        }

        public void OnCancel(object sender, System.EventArgs args)
        {
            // Cancel and Escape both leave IsValidContent false, so callers treat the text as
            // discarded.
            m_IsValidContent = false;
            Close();
        }

        public void OnOk(object sender, System.EventArgs args)
        {
            // IsValidContent is true only after OK; closing the window any other way leaves it
            // false.
            m_IsValidContent = true;
            Close();
        }

        public void OnInput(object sender, System.EventArgs args)
        {
            // An empty box keeps OK disabled, so the window can never be confirmed with an empty
            // message.
            if (contentText.Text != "")
            {
                // Enable Ok button if there is something in the string
                okButton.IsEnabled = true;
                

                // Trim the input string if it reach the line count limitation
                if (contentText.LineCount > m_limitedLineCount)
                    TrimContentText(contentText.CaretIndex);
            }
            else
            {
                // Disable ok button if the input string is empty 
                okButton.IsEnabled = false;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get whether the content is valid(OK button is clicked).
        /// </summary>
        public bool IsValidContent
        {
            get { return m_IsValidContent; }
            set { m_IsValidContent = value; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Cuts the text back to the first m_limitedLineCount lines. Example with ten lines of "a"
        /// each ended by CRLF: line index 10 starts at 30, characters 28 and 29 are "\r\n", so the
        /// text becomes 28 characters with no trailing break.
        /// </summary>
        private void TrimContentText(int caretIndex)
        {
            // Get the character index where current line begin
            int charIndex = contentText.GetCharacterIndexFromLineIndex(m_limitedLineCount);

            // Trim the the end of line feed character if the cursor at the end of line
            if (contentText.Text.Substring(charIndex - 2, 2) == "\r\n")
                charIndex -= 2;

            // Limit the string to the beginning of current line and set the caret position
            contentText.Text = contentText.Text.Substring(0, charIndex);
            // Assigning Text moves the caret, so the caret index taken before the trim is put
            // back.
            contentText.CaretIndex = caretIndex;
        }

        #endregion

        #region Private Fields

        private const int m_limitedLineCount = 10;
        private bool m_IsValidContent;////// Whether the content input by user is valid(click ok).
        private HelpProvider m_helpProvider;  ////// Help provider instance for the message window

        #endregion
    }
}

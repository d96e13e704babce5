namespace MsgBoxEx
{
    /// <summary>
    /// Contains constants that specify the default button for a System.Windows.Forms.MessageBox.
    /// </summary>
    /// <remarks>
    /// Use the <b>MessageBoxButtonDefault</b> members to specify the default button for a System.Windows.Forms.MessageBox.
    /// </remarks>
    public enum MessageBoxButtonDefault
    {
        /// <summary>
        /// System.Windows.Forms.MessageBox.OK button is default.
        /// </summary>
        OK,
        /// <summary>
        /// System.Windows.Forms.MessageBox.Cancel button is default.
        /// </summary>
        Cancel,
        /// <summary>
        /// System.Windows.Forms.MessageBox.Yes button is default.
        /// </summary>
        Yes,
        /// <summary>
        /// System.Windows.Forms.MessageBox.No button is default.
        /// </summary>
        No,
        /// <summary>
        /// System.Windows.Forms.MessageBox.Abort button is default.
        /// </summary>
        Abort,
        /// <summary>
        /// System.Windows.Forms.MessageBox.Retry button is default.
        /// </summary>
        Retry,
        /// <summary>
        /// System.Windows.Forms.MessageBox.Ignore button is default.
        /// </summary>
        Ignore,
        /// <summary>
        /// First button on message box will be default.
        /// </summary>
        Button1,
        /// <summary>
        /// Second button on message box will be default.
        /// </summary>
        Button2,
        /// <summary>
        /// Third button on message box will be default.
        /// </summary>
        Button3,
        /// <summary>
        /// Button with positive result will be default.
        /// </summary>
        MostPositive,
        /// <summary>
        /// Button with negative result will be default.
        /// </summary>
        LeastPositive,
        /// <summary>
        /// System.Windows.Forms.MessageBoxDefaultButton.Button1 will be default.
        /// </summary>
        Forms,
        /// <summary>
        /// No button will be set to default.
        /// </summary>
        None
    } // END enum MessageBoxButtonDefault
}

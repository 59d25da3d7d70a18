namespace TeltaTro.MelsaNex.Base
{
    using System.Windows;

    /// <summary>
    /// This is the modal window that the dialogs derive from. They are shown with ShowDialog and
    /// close by setting DialogResult.
    /// </summary>
    public class WpfModalDialog : Window
    {
        #region Constructors

        /// <summary>
        /// The markup compiler needs this constructor for a XAML root that carries x:Name.
        /// </summary>
        public WpfModalDialog()
        {
        }

        /// <summary>
        /// controller is the host's controller that the dialog works for. This assembly cannot see
        /// its type, and the window itself does not use it.
        /// </summary>
        public WpfModalDialog(object controller) : this()
        {
        }

        #endregion
    }
}

using ZenriVel.UI.Controls;

namespace ZenriVel.Tray
{
    /// <summary>a window container that can be used to host any page</summary>
    public partial class DialogWindow : AppWindow
    {
        #region Constructor

        /// <summary>constructor</summary>
        public DialogWindow() : base()
        {
            // Loads the XAML whose DialogPresenter hosts the page.
            InitializeComponent();
        }

        #endregion
    }
}

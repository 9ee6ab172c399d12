/*
 * Code-behind for the start page; it only loads the content defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace JaldeBexGuiWpf
{
    /// <summary>
    /// Interaction logic for StartPageUserControl.xaml
    /// </summary>
    public partial class StartPageUserControl : UserControl
    {
        public StartPageUserControl()
        {
            InitializeComponent();
        }
    }
}

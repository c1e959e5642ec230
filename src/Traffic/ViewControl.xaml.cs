/*
 * A user control whose content comes entirely from its XAML, loaded by InitializeComponent.
 */
using System.Windows.Controls;

namespace Traffic
{
    public sealed partial class ViewControl : UserControl
    {
        public ViewControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the view that GetView returns; InitializeComponent loads its XAML.
 */
using System.Windows.Controls;

namespace Brimerel.MIP.UI.NewSessionModule.Views
{
    public partial class NewSessionView : UserControl
    {
        public NewSessionView()
        {
            this.InitializeComponent();
        }
    }
}

/*
 * Code-behind for a user control whose constructor only loads its markup-defined content.
 */
using System.Windows.Controls;

namespace MultiLayout.MainEdit
{
    
    public partial class UcMainBgMulti : UserControl
    {
        
        public UcMainBgMulti()
        {
            InitializeComponent();
        }
    }
}

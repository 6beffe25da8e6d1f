/*
 * Builds the row of four icon slots from its markup and sets no slot state, so every slot starts
 * in its static look.
 */
namespace Velvotro.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class BlankCollectionView : UserControl
    {
        public BlankCollectionView()
        {
            this.InitializeComponent();
        }
    }
}

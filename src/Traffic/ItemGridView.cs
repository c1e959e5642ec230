using System.Windows;
using System.Windows.Controls;

namespace Traffic
{
    public sealed class ItemGridView : GridView
    {
        private static readonly ResourceKey ListViewItemStyleKey;

        /// <summary>
        /// Item style key is scoped to the TreeControl type.
        /// </summary>
        static ItemGridView() => 
            ListViewItemStyleKey = new ComponentResourceKey(typeof(TreeControl), StringDecoder.GetString(1451456741));
        
        public ItemGridView()
        {
        }
        
        public static ResourceKey GetItemContainerKey() => 
            ListViewItemStyleKey;

        /// <summary>
        /// The same key for XAML, which keys the row style in Themes/Generic.xaml with x:Static.
        /// </summary>
        public static ResourceKey ItemContainerKey => GetItemContainerKey();
            
        /// <summary>
        /// ListView rows take the style under this key instead of the default ListViewItem style.
        /// </summary>
        protected override object ItemContainerDefaultStyleKey => 
            GetItemContainerKey();
    }
}

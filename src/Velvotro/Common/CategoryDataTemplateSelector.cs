/*
 * Picks FreeTemplate for category names Icons8Core reports as free and BasicTemplate for all
 * others; each item is cast to string, so other item types throw.
 */
using System.Windows;
using System.Windows.Controls;
using Velvotro.Core;

namespace Velvotro.Common
{
    public class CategoryDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BasicTemplate { get; set; }

        public DataTemplate FreeTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return Icons8Core.IsFreeCategory((string) item) ? FreeTemplate : BasicTemplate;
        }
    }
}

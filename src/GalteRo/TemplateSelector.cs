using System.Windows;
using System.Windows.Controls;

namespace GalteRo
{
    /// <summary>
    /// Abstract helper class for selecting a datatemplate in cs-code
    /// </summary>
    public abstract class TemplateSelector : ContentControl
    {

        /// <summary>
        /// applies a chosen DataTemplate to an item which gets displayed by a ContentControl | ListBox 
        /// </summary>
        /// <param name="item"> item to display by a ListBox or ContentControl </param>
        /// <param name="container"> Control instance </param>
        /// <returns> the final DataTemplate applied to the item</returns>
        public abstract DataTemplate SelectTemplate(object item, DependencyObject container);

        /// <summary>
        /// Picks a new template on every Content change, including a change to null, so the
        /// template always matches the current content.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // The base handling runs first; the template is swapped afterwards.
            ContentTemplate = SelectTemplate(newContent, this);
        }

    }
}

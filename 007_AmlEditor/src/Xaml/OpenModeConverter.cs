/*
 * Supplies a context menu's items from the object stored in its placement target's Tag. That
 * object is either a constraint sequence editor or a container part URL collection, and each
 * offers an AddibleItemsList. When the placement target is already resolved at binding time, the
 * list is returned directly. Otherwise the converter hooks the menu's Opening event and fills
 * ItemsSource there, once the target is known. Both paths make the menu open at the mouse point.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Aml.Editor.ViewModels.PropertyEditor;
using Infragistics.Controls.Menus;

namespace Aml.Editor.Xaml
{
    public class OpenModeConverter : IValueConverter
    {
        /// <summary>
        /// Runs each time a menu hooked by Convert opens. When the Tag is neither supported type,
        /// the existing ItemsSource is kept.
        /// </summary>
        private void Menue_Opening(object sender, OpeningEventArgs e)
        {
            if (sender is not XamContextMenu menu)
            {
                return;
            }


            if (menu.PlacementTargetResolved == null)
                return;

            menu.Placement = PlacementMode.MousePoint;


            var src = menu.PlacementTargetResolved.Tag;
            menu.ItemsSource = src switch
            {
                CAEXConstraintSequenceEditor seqEditor => seqEditor.AddibleItemsList,
                AMLContainerPartURLCollection urlSource => urlSource.AddibleItemsList,
                _ => menu.ItemsSource
            };


        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not XamContextMenu menu)
            {
                return null;
            }


            // A resolved target gives the list straight away; a Tag of any other type falls
            // through to null.
            if (menu.PlacementTargetResolved != null)
            {

                menu.Placement = PlacementMode.MousePoint;



                var src = menu.PlacementTargetResolved.Tag;
                switch (src)
                {
                    case CAEXConstraintSequenceEditor seqEditor:
                        return seqEditor.AddibleItemsList;
                    case AMLContainerPartURLCollection urlSource:
                        return urlSource.AddibleItemsList;
                }

            }
            else
            {
                // Removing the handler before adding it keeps at most one subscription from this
                // converter, even when Convert runs several times for the same menu.
                menu.Opening -= Menue_Opening;
                menu.Opening += Menue_Opening;

            }
            // Null is returned when the list has to wait for the Opening handler, or when the Tag
            // holds no supported type.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }


    }
}

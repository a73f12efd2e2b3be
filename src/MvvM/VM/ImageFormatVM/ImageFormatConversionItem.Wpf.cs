/*
 * Adds two bindable visibilities to the list item: the error view starts collapsed and the normal
 * view visible, each raising change notification through SetProperty.
 */
using System.Windows;

namespace DaltaDor.MvvM.VM.ImageFormatVM
{
    public partial class ImageFormatConversionItem
    {
        private Visibility _errorVis = Visibility.Collapsed;
        public Visibility ErrorVis
        {
            get => _errorVis;
            set => SetProperty(ref _errorVis, value);
        }

        private Visibility _normalVis = Visibility.Visible;
        public Visibility NormalVis
        {
            get => _normalVis;
            set => SetProperty(ref _normalVis, value);
        }
    }
}

/*
 * List button for one gadget factory. SetFactory shows the factory's display name and layers the
 * factory image under the label. OnDisplay disables the button for an unavailable factory, and
 * ArrangeOverride sizes the button to its content. SetFactory must run first, because the other
 * members read _factory and _element.
 */
using System.Windows;
using System.Windows.Controls;
using BulletinBoard.Gadget;

namespace BulletinBoard
{
    public partial class GadgetsListItem : Button
    {
        public GadgetsListItem()
        {
            InitializeComponent();
        }

        public void SetFactory(IGadgetFactory factory)
        {
            _factory = factory;
            this.label.Content = _factory.GetDisplayName();
            // A factory without an image (the LanteRix panel) gets an empty one.
            _element = _factory.GetGadgetImage() ?? new Grid();
            _element.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            _element.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            grid.Children.Add(_element);
            Grid.SetRow(_element, 0);
            Grid.SetColumn(_element, 0);
            Grid.SetRowSpan(_element, 2);
            // Putting the label one z-index above the image keeps the name drawn on top where the
            // two overlap in the grid.
            Panel.SetZIndex(this.label, Panel.GetZIndex(_element) + 1);
        }

        public void OnDisplay(IBulletinBoard board)
        {
            if (_factory.IsAvailable() == false)
            {
                // Nothing here sets IsEnabled back to true, so a disabled item stays disabled.
                this.IsEnabled = false;
            }
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            MyDebug.WriteLine("Factory [{0}] ({1}, {2}) ({3}, {4})", _factory.GetDisplayName(), this.grid.RowDefinitions[0].ActualHeight, this.grid.RowDefinitions[1].ActualHeight, _element.ActualWidth, _element.ActualHeight);

            Size result = base.ArrangeOverride(arrangeSize);

            // The button's Width is fixed to the width the base arrangement produced, while the
            // full requested size is still returned.
            this.Width = result.Width;

            return arrangeSize;
        }

        public IGadgetFactory GetFactory()
        {
            return _factory;
        }

        public FrameworkElement GetElement()
        {
            return _element;
        }

        IGadgetFactory _factory;
        FrameworkElement _element;
    }

}

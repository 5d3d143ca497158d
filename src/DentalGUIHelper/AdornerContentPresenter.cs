using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DentalGUIHelper
{
    /// <summary>
    /// Shows one element in the adorner layer of another, at the element's own size and its own margin offset.
    /// </summary>
    public class AdornerContentPresenter : Adorner
    {
        private readonly UIElement _content;

        public AdornerContentPresenter(UIElement adornedElement, UIElement content)
            : base(adornedElement)
        {
            _content = content;
            AddVisualChild(content);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _content;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _content.Measure(constraint);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _content.Arrange(new Rect(_content.DesiredSize));
            return finalSize;
        }
    }
}

/*
 * Draws a styled text label over a WPF element as an adorner with a single TextBlock child. The
 * label is measured against the available space, while the adorner reports the adorned element's
 * own desired size. The TextBlock is then stretched over the whole arranged area, so its style
 * decides where the text sits.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DentalGUIHelper
{
    public class TextBlockAdorner : Adorner
    {

        private readonly TextBlock adornerTextBlock;

        public TextBlockAdorner(System.Windows.UIElement adornedElement, string label, System.Windows.Style labelStyle) :
           base(adornedElement)
        {
            this.adornerTextBlock = new TextBlock() { Style = labelStyle, Text = label };
            base.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            this.adornerTextBlock.Measure(constraint);
            return base.AdornedElement.DesiredSize;
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            this.adornerTextBlock.Arrange(new System.Windows.Rect(finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            // The index is ignored; with a child count of 1, WPF only asks for index 0.
            return this.adornerTextBlock;
        }

        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }



    }


}

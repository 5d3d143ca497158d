/*
 * Draws a dashed frame inset 4 pixels inside a button and forwards mouse input to that button. A
 * left click raises the button's Click event, and entering or leaving sets IsMouseEntered on the
 * adorned SolverenButton.
 */
namespace DentalGUIHelper
{
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Documents;
	using System.Windows.Controls.Primitives;

	public class FocusAdorner : Adorner
	{
		public FocusAdorner(UIElement element)
		   : base(element)
		{
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			this.AdornedElement.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
			e.Handled = true;
		}

		/// <summary>
		/// Expects the adorned element to be a SolverenButton.
		/// </summary>
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			(AdornedElement as SolverenButton).IsMouseEntered = true;
			e.Handled = true;
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			(AdornedElement as SolverenButton).IsMouseEntered = false;
			e.Handled = true;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			Rect adornedElementRect = new Rect(this.AdornedElement.RenderSize);

			// Point is a struct, so Offset changes the copy passed in and the rectangle's corners
			// stay unchanged.
			OffsetBuilder offset = (entry, margin_x, margin_y) =>
			{
				entry.Offset(margin_x, margin_y);
				return entry;
			};
			// With a 100 × 30 element, the frame runs from (4, 4) to (96, 26).
			double mrg = 4;
			Brush brush = Application.Current.Resources["BrandBrush2"] as Brush;
			Pen renderPen = new Pen(brush, 2.0);
			// Dash lengths scale with the 2-pixel pen thickness, giving 2-pixel dashes with
			// 4-pixel gaps.
			renderPen.DashStyle = new System.Windows.Media.DashStyle();
			renderPen.DashStyle.Dashes.Add(1);
			renderPen.DashStyle.Dashes.Add(2);

			base.OnRender(drawingContext);

			drawingContext.DrawLine(renderPen, offset(adornedElementRect.TopLeft, mrg, mrg), offset(adornedElementRect.BottomLeft, mrg, -mrg));
			drawingContext.DrawLine(renderPen, offset(adornedElementRect.TopLeft, mrg, mrg), offset(adornedElementRect.TopRight, -mrg, +mrg));
			drawingContext.DrawLine(renderPen, offset(adornedElementRect.BottomRight, -mrg, -mrg), offset(adornedElementRect.TopRight, -mrg, +mrg));
			drawingContext.DrawLine(renderPen, offset(adornedElementRect.BottomRight, -mrg, -mrg), offset(adornedElementRect.BottomLeft, mrg, -mrg));
		}

		private delegate Point OffsetBuilder(Point entry, double margin_x, double margin_y);
	}
}

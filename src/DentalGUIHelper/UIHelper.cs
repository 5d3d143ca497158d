using DentalConfig;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace DentalGUIHelper
{
	/// <summary>
	/// This class have helping function that used from GUI windows
	/// </summary>
	public class UIHelper
	{
		/// <summary>
		/// This is the standard display resolution of Windows, in pixels per inch (DPI).
		/// </summary>
		public const int IMAGE_DPI = 96;


		/// <summary>
		///  This helper function take framework element and call measure and arrange on it before taking a snapshot of it, 
		///  this will make sure that the control will have a snapshot,this is important if user opened toolbar and didn't see it then close app and open it again without bringing the tool window to foreground, 
		///  this function take in consideration that control maybe not shown in ui we should handle it
		/// </summary>
		public static bool GenerateImageAlsoUnshown(FrameworkElement source, string fileName, double width, double height)
		{
			FrameworkElement elementToTakeSnapShotOf = source;
			Viewbox v = null;
			if (!source.IsLoaded && !(source is Viewbox))
			{
				v = new Viewbox() { Child = source };
				v.Measure(new Size(width, height));
				v.Arrange(new Rect(0, 0, width, height));
				v.UpdateLayout();
				elementToTakeSnapShotOf = v;
			}
			bool result = UIHelper.GenerateImage(elementToTakeSnapShotOf, fileName, elementToTakeSnapShotOf.ActualWidth, elementToTakeSnapShotOf.ActualHeight);
			if (v != null)
			{
				v.Child = null;
			}
			return result;
		}

		public static BitmapSource GenerateImage(FrameworkElement source, double width, double height)
		{
			var enc = GenerateImageCore(source, width, height);
			var result = enc.Success;
			if (result == false)
			{
				return null;
			}
			var image = new BitmapImage();
			try
			{
				using (var streamImage = new System.IO.MemoryStream())
				{
					enc.Result.Save(streamImage);
					streamImage.Position = 0;
					image.BeginInit();
					image.CacheOption = BitmapCacheOption.OnLoad;
					image.StreamSource = streamImage;
					image.EndInit();
				}
			}
			catch (Exception)
			{
				return null;
			}
			return image;
		}
		public static bool GenerateImage(FrameworkElement source, string fileName, double width, double height)
		{
			var enc = GenerateImageCore(source, width, height);
			var result = enc.Success;
			if (result == false)
			{
				return false;
			}
			try
			{
				using (var fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
				{
					enc.Result.Save(fileStream);
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		private static OpResult<BitmapEncoder> GenerateImageCore(FrameworkElement source, double width, double height)
		{
			if (height == 0 || width == 0)
			{
				return OpResult.FromError<BitmapEncoder>("invalid image size");
			}

			Size s = RetrieveDesiredSize(source);
			if (s.Height == double.MaxValue || s.Width == double.MaxValue)
			{
				s = RetrieveDesiredSize(source, width, height);
			}

			const int IMAGE_DPI = UIHelper.IMAGE_DPI;

			double desiredWidth = width;
			double desiredHeight = height;
			// the whole element is drawn as large as fits into the image, keeping its aspect ratio
			double scale = ScaleToFit(s.Width, s.Height, width, height);
			double currentWidth = s.Width * scale;
			double currentHeight = s.Height * scale;

			try
			{
				var renderTarget = new RenderTargetBitmap((int)desiredWidth,
				(int)desiredHeight, IMAGE_DPI, IMAGE_DPI, PixelFormats.Pbgra32);

				VisualBrush sourceBrush = new VisualBrush(source);

				DrawingVisual drawingVisual = new DrawingVisual();
				DrawingContext drawingContext = drawingVisual.RenderOpen();

				using (drawingContext)
				{
					drawingContext.DrawRectangle(sourceBrush, null, new Rect(new Point(0, 0), new Point(currentWidth, currentHeight)));
				}

				renderTarget.Render(drawingVisual);

				PngBitmapEncoder png = new PngBitmapEncoder();
				png.Frames.Add(BitmapFrame.Create(renderTarget));
				return OpResult.FromSuccess<BitmapEncoder>(png);
			}
			catch (Exception exp)
			{
				return OpResult.FromError<BitmapEncoder>(exp);
			}
		}

		/// <summary>
		/// The factor that makes a sourceWidth x sourceHeight area as large as fits into width x height without changing its aspect ratio.
		/// </summary>
		public static double ScaleToFit(double sourceWidth, double sourceHeight, double width, double height)
		{
			return Math.Min(width / sourceWidth, height / sourceHeight);
		}

		private static Size RetrieveDesiredSize(FrameworkElement control)
		{
			return RetrieveDesiredSize(control, double.MaxValue, double.MaxValue);
		}

		private static Size RetrieveDesiredSize(FrameworkElement control, double width, double height)
		{
			control.Measure(new System.Windows.Size(width, height));
			return control.DesiredSize;
		}

		/// <summary>
		/// return true if element name existed in one of children of root
		/// </summary>
		public static bool IsElementNameExistsInVisualTree(string name, DependencyObject obj)
		{
			bool found = false;
			if (obj is FrameworkElement && ((FrameworkElement)obj).Name.Equals(name))
			{
				return true;
			}
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				found |= IsElementNameExistsInVisualTree(name, VisualTreeHelper.GetChild(obj, i));
			}
			return found;
		}

		/// <summary>
		/// return true if elementToCheck existed in one of children of elementToLookIn
		/// </summary>
		public static bool IsElementExistsInVisualTree(FrameworkElement elementToCheck, DependencyObject elementToLookIn)
		{
			if (elementToCheck == null || elementToLookIn == null)
			{
				return false;
			}
			bool found = false;
			if (elementToLookIn is FrameworkElement && ((FrameworkElement)elementToLookIn) == elementToCheck)
			{
				return true;
			}
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(elementToLookIn); i++)
			{
				found |= IsElementExistsInVisualTree(elementToCheck, VisualTreeHelper.GetChild(elementToLookIn, i));
			}
			return found;
		}





		/// <summary>
		/// Search down the visual tree and return the first element of type T
		/// </summary>

		public static T FindElementOfClassTypeInVisualTreeAsT<T>(DependencyObject root)
			 where T : DependencyObject
		{
			return FindElementOfClassTypeInVisualTree<T>(root) as T;
		}
		/// <summary>
		/// Search down the visual tree and return the first element of type T
		/// </summary>
		public static DependencyObject FindElementOfClassTypeInVisualTree<T>(DependencyObject root)
		{
			if (!(root is Visual) && !(root is Visual3D))
			{
				Trace.WriteLine("Dear developer you can pass to FindElementOfClassTypeInVisualTree Visual or Visual3D only!");
				return root;
			}

			if (root is T)
			{
				return root;
			}

			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
			{
				var child = VisualTreeHelper.GetChild(root, i);//VisualTreeHelper.GetChild can work only with visual and nothing else!
				if (child is T)
				{
					return child;
				}
				var result = FindElementOfClassTypeInVisualTree<T>(child);
				if (result != null)
				{
					return result;
				}
			}
			return null;
		}


		/// <summary>
		/// Search down the visual tree and return all the element of type T
		/// </summary>
		public static IEnumerable<DependencyObject> FindElementsOfClassTypeInVisualTree<T>(DependencyObject depObj)
		{
			if (!(depObj is Visual) && !(depObj is Visual3D))
			{
				Trace.WriteLine("Dear developer you can pass to FindElementOfClassTypeInVisualTree Visual or Visual3D only!");
			}

			if (depObj is T)
			{
				yield return depObj;
			}

			if (depObj == null)
				yield break;

			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

				foreach (var childOfChild in FindElementsOfClassTypeInVisualTree<T>(child))
				{
					yield return childOfChild;
				}
			}
		}
		/// <summary>
		/// Search down the visual tree and return all the element of type T
		/// </summary>
		public static IEnumerable<T> FindElementsOfClassTypeInVisualTreeAsT<T>(DependencyObject depObj)
			where T : DependencyObject
		{
			if (!(depObj is Visual) && !(depObj is Visual3D))
			{
				Trace.WriteLine("Dear developer you can pass to FindElementOfClassTypeInVisualTree Visual or Visual3D only!");
			}

			if (depObj is T)
			{
				yield return depObj as T;
			}

			if (depObj == null)
				yield break;

			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

				foreach (var childOfChild in FindElementsOfClassTypeInVisualTreeAsT<T>(child))
				{
					yield return childOfChild;
				}
			}
		}




		/// <summary>
		/// Look for element with something of type T in the DepObj that have content template 
		/// </summary>

		public static T FindElementInContentTemplateOfDependencyObject<T>(string elementName, DependencyObject dob)
			where T : DependencyObject
		{
			var cp = FindElementOfClassTypeInVisualTree<ContentPresenter>(dob) as ContentPresenter;
			if (cp == null || cp.ContentTemplate == null)
			{
				return default(T);
			}
			DataTemplate dt = cp.ContentTemplate;
			return dt.FindName(elementName, cp) as T;
		}

		/// <summary>
		/// create a prioritized event handler on the object that was not created for this. 
		/// </summary>
		public static void AddPrioritizedEventHandler(object obj, string EventName, Delegate eventhandler)
		{
			if (obj == null)
			{
				throw new NullReferenceException("AddPrioritizedEventHandler called on invalid object");
			}
			if (string.IsNullOrEmpty(EventName))
			{
				throw new NullReferenceException("EventName must be set");
			}
			if (eventhandler == null)
			{
				throw new NullReferenceException("eventhandler must be set");
			}

			BindingFlags bFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
			System.Reflection.FieldInfo fieldInfo = null;
			// Check for event field with given name first, then backing store field
			for (int i = 0; i <= 1; ++i)
			{
				// Start search at the type declaring obj, followed by its base types
				Type ownerType = obj.GetType();
				while (fieldInfo == null)
				{
					fieldInfo = ownerType.GetField(i == 0 ? EventName : "<backing_store>" + EventName, bFlags);
					// Event not found: iterate through base types
					if (fieldInfo == null)
					{
						ownerType = ownerType.BaseType;
						if (ownerType == null)
						{
							break;
						}
					}
				}

				if (fieldInfo != null)
				{
					break;
				}
			}

			if (fieldInfo == null)
			{
				throw new System.InvalidProgramException("Event with name: " + EventName + " not found in object of type:" + obj.GetType());
			}


			MulticastDelegate dgEvent = (MulticastDelegate)fieldInfo.GetValue(obj);
			if (dgEvent == null)
			{
				// no handler yet: the new one is the only one
				fieldInfo.SetValue(obj, eventhandler);
				return;
			}

			Delegate[] oInvocationList = dgEvent.GetInvocationList();

			Delegate ResultinMulticastDelegate = dgEvent;

			// Remove all existing entries
			foreach (var possibleEventHandler in oInvocationList)
				ResultinMulticastDelegate = Delegate.RemoveAll(ResultinMulticastDelegate, possibleEventHandler);

			// Create new EventHandler
			Delegate MyPrioritizedHandler = eventhandler;

			Delegate[] delegates = new Delegate[oInvocationList.Length + 1];

			delegates[0] = MyPrioritizedHandler;

			Array.Copy(oInvocationList, 0, delegates, 1, oInvocationList.Length);

			ResultinMulticastDelegate = Delegate.Combine(delegates);

			fieldInfo.SetValue(obj, ResultinMulticastDelegate);
		}


		/// <summary>
		/// Searches a visual element's tree for a DependencyObject of the same type as type. Note: WPF Visuals include Media Visual and Media3D Visual.
		/// </summary>
		/// <param name="owner">If owner is null or not related to a visual tree, this method returns null.</param>
		/// <param name="type">Type must be set to find a dependency object.</param>
		/// <param name="checkForDerivedTypes">If checkForDerived is true the method will return any DependencyObject whose type is a subclass of type.</param>
		/// <param name="maxVisualTreeDepth">This method will stop looking for DependencyObjects when this depth is reached. This method will always look through owner itself.</param>
		/// <returns>Sucess: A DependencyObject of the same type as type, Failure: Null</returns>
		public static DependencyObject VisualTreeFindDependencyObjectOfSameType(DependencyObject owner, Type type, bool checkForDerivedTypes, int maxVisualTreeDepth)
		{
			var result = VisualTreeFindDependencyObjectsOfSameType(owner, type, checkForDerivedTypes, maxVisualTreeDepth, 1);
			return (result == null || result.Count == 0) ? null : result[0];
		}

		/// <summary>
		/// Searches a visual element's tree for a Dependency Objects of the same type as type. Note: WPF Visuals include Media Visual and Media3D Visual.
		/// </summary>
		/// <param name="owner">If owner is null or not related to a visual tree, this method returns null.</param>
		/// <param name="type">Type must be set to find a dependency object.</param>
		/// <param name="checkForDerivedTypes">If checkForDerived is true the method will return any DependencyObject whose type is a subclass of type.</param>
		/// <param name="maxVisualTreeDepth">This method will stop looking for DependencyObjects when this depth is reached. This method will always look through owner itself.</param>
		/// <param name="maxResults">This method will stop looking for Dependencis Objects when maxResults has been reached.</param>
		/// <returns>Found DependencyObjects are added to the return list. The return list may be empty.</returns>
		public static List<DependencyObject> VisualTreeFindDependencyObjectsOfSameType(DependencyObject owner, Type type, bool checkForDerivedTypes, int maxVisualTreeDepth, int maxResults)
		{
			Trace.Assert(maxResults > 0);
			Trace.Assert(maxVisualTreeDepth >= 0);
			Trace.Assert(owner != null);
			Trace.Assert(type != null);

			var results = new List<DependencyObject>();
			if (owner == null)
			{
				return results;
			}

			if (owner.GetType() == type || (checkForDerivedTypes && owner.GetType().IsSubclassOf(type)))
			{
				results.Add(owner);
				if (results.Count >= maxResults)
				{
					return results;
				}
			}

			if (maxVisualTreeDepth <= 0)
			{
				return results;
			}

			if (owner is Window)
			{
				var wnd = owner as Window;
				foreach (Window wndChild in wnd.OwnedWindows)
				{
					if (wndChild.Content is DependencyObject)
					{
						results.AddRange(VisualTreeFindDependencyObjectsOfSameType(wndChild.Content as DependencyObject, type, checkForDerivedTypes, maxVisualTreeDepth - 1, maxResults));
						if (results.Count >= maxResults)
						{
							return results; //matches
						}
					}
				}
			}

			// Pass control to the next child.
			for (int count = 0; count < VisualTreeHelper.GetChildrenCount(owner); ++count)
			{
				results.AddRange(VisualTreeFindDependencyObjectsOfSameType(VisualTreeHelper.GetChild(owner, count), type, checkForDerivedTypes, maxVisualTreeDepth - 1, maxResults));
				if (results.Count >= maxResults)
				{
					return results; //matches
				}
			}

			return results;
		}//function VisualTreeFindDependencyObjectsOfSameType

		/// <summary>
		/// Looking for window that contained specific control
		/// </summary>
		/// <param name="owner">The control whose window to find</param>
		public static Window FindWindowForControl(Type type, DependencyObject owner)
		{
			var window = VisualTreeFindDependencyObjectOfSameType(owner, type, false, 3);
			if (window == null)
			{
				return null;
			}
			return Window.GetWindow(window);
		}

		/// <summary>
		/// This function returns the tool window that contains specific UI type if control located inside this tool windows and marking this tool window as foreground window
		/// </summary>
		public static Window BringToolWindowToForegroundIfExistsAndReturn<T>(Type ofThisType, DependencyObject owner) where T : Window
		{
			var verticalRuler = FindWindowForControl(ofThisType, owner) as T;//by type we know the window it self but when we close it we just hide it!!
			if (verticalRuler != null)
			{
				var control = verticalRuler.Content as UserControl;
				if (control == null)
				{
					return null;
				}
				verticalRuler.Show();
				verticalRuler.Activate();
				return verticalRuler;
			}
			return null;
		}

		/// <summary>
		/// Receives a dependency object and searches its siblings for one of type T.
		/// </summary>

		public static T FindDependencyOfSameLevelWithType<T>(DependencyObject element) where T : DependencyObject
		{
			//get parent item
			DependencyObject parentObject = VisualTreeHelper.GetParent(element);
			//count the children
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parentObject); i++)
			{
				DependencyObject childObject = VisualTreeHelper.GetChild(parentObject, i);
				if (childObject is T && childObject != element)
				{
					return childObject as T;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets all text from a Visual, assuming that it has glyph runs.
		/// Used mainly for pixel sensitive tests for UI!
		/// </summary>
		/// <param name="v">Must be a FrameworkElement</param>
		public static string GetTextFromVisual(Visual v)
		{
			var drw = VisualTreeHelper.GetDrawing(v);
			List<PositionedGlyphs> glyphs = new List<PositionedGlyphs>();
			// Find glyphs.
			UIHelper.WalkDrawingForGlyphRuns(glyphs, Transform.Identity, drw);

			var glyphCollPerLine = glyphs.Select(glyph => new { baselineY = Math.Round(glyph.Position.Y, 1), pg = glyph })
				.OrderBy(a => a.baselineY)
				.ThenBy(a => a.pg.Position.X)
				.Select(a => new string(a.pg.Glyphs.GlyphRun.Characters.ToArray()));

			return string.Concat(glyphCollPerLine);
		}

		public struct PositionedGlyphs
		{
			public readonly Point Position;
			public readonly GlyphRunDrawing Glyphs;

			public PositionedGlyphs(Point position, GlyphRunDrawing grd)
			{
				Position = position;
				Glyphs = grd;
			}
		}

		static void WalkDrawingForGlyphRuns(List<PositionedGlyphs> glyphList, Transform tx, Drawing d)
		{
			var grd = d as GlyphRunDrawing;
			if (grd != null)
			{
				var pt = grd.GlyphRun.BaselineOrigin;
				var withTrans = tx.Transform(pt);
				glyphList.Add(new PositionedGlyphs(withTrans, grd));
				return;
			}

			var dg = d as DrawingGroup;
			if (dg != null)
			{
				var m = tx.Value;
				if (dg.Transform != null)
				{
					m.Append(dg.Transform.Value);
				}
				var mtx = new MatrixTransform(m);
				foreach (var child in dg.Children)
				{
					WalkDrawingForGlyphRuns(glyphList, mtx, child);
				}
			}
		}
	}
}

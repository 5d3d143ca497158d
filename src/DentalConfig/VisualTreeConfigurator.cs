/*
 * Post-processes WPF element trees and provides helpers for resources, icons, mouse-driven images
 * and hit testing. Walk recurses through visual children, items, headers, tooltips, popups and tab
 * content. Along the way it translates strings through ConfigBase.Translation, uppercases headers
 * per application settings and assigns ConfigBase.Icon bitmaps to named images, using a shared
 * visited set and an event marking entry and exit. LoadXAMLResource searches element and
 * application resources, then embedded theme dictionaries, caching results in a locked static
 * dictionary. AttachMouseEffects stores image sets in a second static dictionary that event
 * handlers read to swap images.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace DentalConfig {
   public class VisualTreeConfigurator {
      
      /// <summary>
      /// if this token is assigned to the member Tag of an element, the VisualTreeConfigurator does not try to do anything with this element
      /// ignore token is also applied to all subelements
      /// </summary>
		public class IgnoreToken {
        }

      /// <summary>
      /// Cache shared by LoadXAMLResource, guarded by locking on the dictionary itself. A key is
      /// either an assembly name, stored with a null value after that assembly failed to load, or
      /// an embedded resource name of the form "&lt;AssemblyName&gt;.Themes.Embedded.xaml". The
      /// second kind holds the parsed dictionary, or null when loading or parsing failed, so
      /// neither kind is attempted again.
      /// </summary>
      [NonSerialized]
      static Dictionary<string, ResourceDictionary> m_LoadedXAMLResources = new Dictionary<string, ResourceDictionary>();

      /// <summary>
      /// Parsed once in the static constructor and left null if parsing fails, because
      /// CreateObjectFromXamlString swallows errors. CreateAndConfigureImageSource assigns it when
      /// gray-scale icons are requested and a ButtonBase ancestor is found.
      /// </summary>
      static Style imageButtonStyle = null;

      public static Style ImageButtonStyle { get { return VisualTreeConfigurator.imageButtonStyle; } }

      static VisualTreeConfigurator()
      {         
         // The shared converter instances are created once here and exposed through the public
         // static fields further down.
         ConverterBooleanToCursorPen = new ConverterBooleanToCursorPen();
         ConverterBooleanToVisibilityHidden = new ConverterBooleanToVisibilityHidden();
         ConvertDateToTwoLineCompactString = new ConvertDateToTwoLineCompactString();
         ConverterRoundFloats = new ConverterRoundFloats();
         
			// The style fades an Image to 0.25 opacity whenever the nearest enclosing ButtonBase
			// has IsEnabled false, found through a RelativeSource binding. The one-argument parser
			// overload supplies the default and x namespaces this string relies on.
			imageButtonStyle = CreateObjectFromXamlString<Style>(@"
                           <Style TargetType=""{x:Type Image}"">
                               <Style.Triggers>                
                                   <DataTrigger Binding=""{Binding RelativeSource={RelativeSource AncestorType={x:Type ButtonBase}}, Path=IsEnabled}"" Value=""False"">
                                        <Setter Property=""Opacity"" Value=""0.25""></Setter>
                                   </DataTrigger>
                               </Style.Triggers>
                           </Style>");
      }
      
      /// <summary>
      /// loads a XAML resource: first via resource lookup of the element and of the application,
      /// then from the embedded resource "Themes.Embedded.xaml" of the given assemblies
      /// loaded resource dictionaries are cached
      /// </summary>
      /// <param name="forThisElement">if this is a framework element, standard WPF loading takes effect</param>
      public static object LoadXAMLResource(object forThisElement, string name, params string[] assemblyNames)
      {
         // The whole lookup, XAML parsing included, runs under the cache lock, so concurrent
         // callers are serialized and the check-then-store steps on the cache stay consistent.
         lock (m_LoadedXAMLResources)
         {
            if (string.IsNullOrEmpty(name))
                return null;

           if (!string.IsNullOrEmpty(name))
           {
               object result = null;

               // Lookup order is the element's own resource chain, then application resources,
               // then embedded theme dictionaries. An argument that is not a FrameworkElement
               // skips the first step.
               if (forThisElement is FrameworkElement)
               {
                   FrameworkElement fe = forThisElement as FrameworkElement;
                   result = fe.TryFindResource(name);
               }

               if (result == null && Application.Current != null)
                   result = Application.Current.TryFindResource(name);

               if (result == null)
               {
                   System.Diagnostics.Trace.WriteLine("VisualTreeConfigurator.LoadXAMLResource:" + name + " for " + forThisElement);

                   // Without explicit assemblies the search covers the DentalConfig assembly and
                   // then the assembly that defines the element's type, named by its full display
                   // name.
                   if (assemblyNames == null || assemblyNames.Length == 0)
                       assemblyNames = new string[] { "DentalConfig", forThisElement == null ? "" : forThisElement.GetType().Assembly.ToString() };

                   foreach (var assemblyName in assemblyNames)
                   {
                       // An assembly name stored with a null value marks an earlier load failure
                       // from the outer catch, so that assembly is skipped without another
                       // Assembly.Load.
                       if (m_LoadedXAMLResources.ContainsKey(assemblyName) && m_LoadedXAMLResources[assemblyName] == null)
                           continue;

                       try
                       {
                           var assembly = System.Reflection.Assembly.Load(assemblyName);

                           // The resource name is the assembly's simple name plus a fixed suffix,
                           // e.g. "DentalConfig.Themes.Embedded.xaml", and it doubles as the cache
                           // key for the parsed dictionary.
                           var rh = assembly.GetName().Name + ".Themes.Embedded.xaml";
                           // A cached entry means this dictionary was already attempted. A null
                           // entry, or a dictionary without the key, moves on to the next
                           // assembly; otherwise the value is returned straight from the cache.
                           if (m_LoadedXAMLResources.ContainsKey(rh))
                           {
                               var res = m_LoadedXAMLResources[rh];
                               if (res == null || !res.Contains(name))
                                   continue;
                               return res[name];
                           }
                           else
                               m_LoadedXAMLResources[rh] = null;

                           try
                           {
                               /// non-existing resource are treated as null
                               using (var resourceStream = assembly.GetManifestResourceStream(rh))
                               {
                                   // A manifest resource that does not exist yields a null stream,
                                   // which makes XamlReader.Load throw; the inner catch then keeps
                                   // the negative cache entry. A root element that is not a
                                   // ResourceDictionary is cached as null as well.
                                   object xamlDocument = System.Windows.Markup.XamlReader.Load(resourceStream);
                                   ResourceDictionary resourceDirectory = xamlDocument as ResourceDictionary;
                                   m_LoadedXAMLResources[rh] = resourceDirectory;

                                   if (resourceDirectory != null)
                                   {
                                       System.Diagnostics.Trace.WriteLine("VisualTreeConfigurator.LoadXAMLResource.LoadedResourceDirectory:" + rh + " for " + name + " for " + forThisElement);

                                       // The ResourceDictionary indexer returns null for an absent
                                       // key, so a dictionary lacking the name falls through to
                                       // the next assembly with result still null.
                                       result = resourceDirectory[name];
                                       if (result == null)
                                           System.Diagnostics.Trace.WriteLine("VisualTreeConfigurator.LoadXAMLResource.LoadedResourceDirectory:" + rh + " for " + name + " for " + forThisElement + " COULD NOT BE FOUND");
                                       if (result != null)
                                           return result;
                                   }
                               }
                           }
                           catch (Exception innerEx)
                           {
                               // Errors are reported only while a debugger is attached. Otherwise
                               // the failure is silent apart from the negative cache entry.
                               if (System.Diagnostics.Debugger.IsAttached)
                                   ErrorReporting.HandleException(innerEx);

                               m_LoadedXAMLResources[rh] = null;
                           }
                       }
                       catch (Exception ex)
                       {
                           if (System.Diagnostics.Debugger.IsAttached)
                               ErrorReporting.HandleException(ex);

                           m_LoadedXAMLResources[assemblyName] = null;
                           continue;
                       }
                   }
               }
               // Null here means none of the sources held the name.
               return result;
           }
         }  
         
         return null;
      }
      public static DataTemplate LoadDataTemplate(object forThisElement, string name, params string[] assemblyNames)
      {
         // Returns null both when nothing is found and when the resource found is not a
         // DataTemplate.
         return LoadXAMLResource(forThisElement, name, assemblyNames)as DataTemplate ;
      }
      public static void Walk(DependencyObject v)
      {
         // Nothing is changed in the designer. The two-argument overload starts a fresh visited
         // set.
         if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(v)) return;
         Walk(v, null);
      }
      /// <summary>
      /// Raised with true before an element is processed and with false from the finally block
      /// after its subtree, letting subscribers bracket each element.
      /// </summary>
      public static event VisualTreeConfiguratorWalkEventHandler OnVisualTreeConfiguratorWalk;

      public static void Walk(DependencyObject v, HashSet<DependencyObject> done)
      {
         if (v == null)
            return;
         if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(v)) return;
         
			// True only for the outermost call, which receives a null or empty set. It controls
			// the extra layout updates on the parent and window in the finally block.
			bool firstWalkCall = done == null || done.Count == 0;

         try
         {
            // The finally block also runs for these early returns. An element that was already
            // visited or carries an IgnoreToken therefore still gets the false notification and a
            // layout update, without the matching true notification.
            if (done == null)
               done = new HashSet<DependencyObject>();
            else if (done.Contains(v))
               return;

            // Returning before the element is added and before any child is examined means the
            // whole subtree below an IgnoreToken element is skipped on this path.
            if ((v is FrameworkElement) && (v as FrameworkElement).Tag is IgnoreToken) return;
				
				// Marking the element first stops cycles: content, headers and items can lead back
				// to it, and the recursive call then returns at once.
				done.Add(v);

				if (OnVisualTreeConfiguratorWalk != null)
					OnVisualTreeConfiguratorWalk(v, true);

            if (v is ContentControl)
            {
               var o = v as ContentControl;
               // Only non-empty string content is translated, and a null translation leaves the
               // original text.
               if (o.Content is string)
               {
                  var s = o.Content as string;
                  if (s != null && s.Length > 0)
                  {
                     string translated = ConfigBase.Translation[s];
                     if (translated != null)
                        o.Content = translated;
                  }
               }
            }

            // The split button's context menu is not a visual child, so it is walked explicitly to
            // translate its entries.
            if (v is DentalGUIHelper.SplitButton)
            {
               Walk((v as DentalGUIHelper.SplitButton).ContextMenu, done);
            }


            if (v is HeaderedContentControl)
            {
               var o = (HeaderedContentControl)v;
               var s = o.Header as string;
               if (!string.IsNullOrEmpty(s))
               {
                  s = ConfigBase.Translation[s];
                  if (s != null)
                  {
                     // Uppercasing applies only when the translation lookup returned a value.
                     // Example: with SuppressUppercaseConversion and
                     // SuppressUppercaseConversionForTabs both false, a TabItem header translated
                     // to "Patient" becomes "PATIENT". GroupBox and Expander headers follow the
                     // ForGroups setting instead, and other headered controls keep the translated
                     // case.
                     if (!ConfigBase.ApplicationSettings.SuppressUppercaseConversion)
                     {
                        /// headers of TabItem can be uppercase
                        if ((v is TabItem) && !ConfigBase.ApplicationSettings.SuppressUppercaseConversionForTabs)
                           s = s.ToUpper();

                        /// headers of GroupBoxes or Expandes can be uppercase
                        if (v is GroupBox || v is Expander)
                        {
                           if (!ConfigBase.ApplicationSettings.SuppressUppercaseConversionForGroups)
                              s = s.ToUpper();
                        }
                     }

                     o.Header = s;
                  }
                  done.Add(v);
               }
            }

            // Content that is itself an element, such as a panel placed directly into a button, is
            // walked even when it is not yet part of the visual tree.
            if (v is ContentControl)
            {
               Walk((v as ContentControl).Content as DependencyObject, done);
            }

            // Only Visual and Visual3D objects have visual children. Other dependency objects
            // reached through content or headers get a count of zero and receive only the per-type
            // handling for themselves.
            int n = ((v is System.Windows.Media.Visual || v is System.Windows.Media.Media3D.Visual3D) ? System.Windows.Media.VisualTreeHelper.GetChildrenCount(v) : 0);

            // Starting at -1 runs the element itself through the same per-type handling as its
            // children. The recursive Walk on it returns immediately because it is already
            // visited, while each real child is walked fully before its own per-type handling runs
            // here.
            for (int i = -1; i < n; i++)
            {
               var child = i < 0 ? v : System.Windows.Media.VisualTreeHelper.GetChild(v, i);

               if (child != null)
               {
                  Walk(child, done);

                  // Items may be plain data objects from ItemsSource; the cast then gives null and
                  // Walk returns without effect.
                  if (child is System.Windows.Controls.ItemsControl)
                  {
                     var o = child as System.Windows.Controls.ItemsControl;
                     foreach (var coli in o.Items)
                     {
                        Walk(coli as DependencyObject, done);
                     }
                  }

                  if (child is System.Windows.Controls.HeaderedItemsControl)
                  {
                     var o = child as System.Windows.Controls.HeaderedItemsControl;
                     // String headers of items controls such as menu items are replaced with their
                     // translation, and element headers are walked.
                     if (o.Header is string)
                        o.Header = ConfigBase.Translation[o.Header as string];
                     Walk(o.Header as DependencyObject, done);
                  }


                  if (child is System.Windows.Controls.HeaderedContentControl)
                  {
                     var o = child as System.Windows.Controls.HeaderedContentControl;
                     Walk(o.Header as DependencyObject, done);
                     Walk(o.Content as DependencyObject, done);
                  }


                  // A DataGrid column header takes its text from the column definition, so the
                  // column's Header object is walked as well as the presented content.
                  if (child is System.Windows.Controls.Primitives.DataGridColumnHeader)
                  {
                     var o = child as System.Windows.Controls.Primitives.DataGridColumnHeader;
                     if (o.Column != null)
                        Walk(o.Column.Header as DependencyObject, done);
                     Walk(o.Content as DependencyObject, done);
                  }

                  if (child is System.Windows.Controls.Primitives.DataGridRowHeader)
                  {
                     var o = child as System.Windows.Controls.Primitives.DataGridRowHeader;
                     Walk(o.Content as DependencyObject, done);
                  }

                  if (child is System.Windows.Controls.TextBlock)
                  {
                     var o = child as System.Windows.Controls.TextBlock;

                     if (o.Text != null && o.Text != null && o.Text != "")
                     {
                        bool forceTranslate = o.Tag != null && (o.Tag is string) && "ForceTranslate".Equals(o.Tag.ToString());

                        //// if a data context is set OR a binding is applied
                        //// but the option forceenabled is true
                        //// translate the data context

                        var b = System.Windows.Data.BindingOperations.GetBinding(o, System.Windows.Controls.TextBlock.TextProperty);

                        // Text is translated when the Tag is the string "ForceTranslate", or when
                        // the Text property has no binding and DataContext is null. Because
                        // DataContext is inherited, a data context set on any ancestor also
                        // prevents translation unless forced.
                        if (forceTranslate || ((b == null) && (o.DataContext == null)))
                        {
                           var text = o.Text;
                           o.Text = ConfigBase.Translation[text];
                        }
                     }
                  }

                  // A string tooltip is replaced by its translation, and an element tooltip is
                  // walked so its contents get translated.
                  if (child is FrameworkElement)
                  {
                     var o = child as FrameworkElement;
                     if (o.ToolTip != null)
                        if (o.ToolTip is DependencyObject)
                           Walk(o.ToolTip as DependencyObject, done);
                        else if (o.ToolTip is string)
                           o.ToolTip = ConfigBase.Translation[o.ToolTip as string];
                  }


                  if (child is TabControl)
                  {
                     var o = child as TabControl;
                     if (o.Items != null && o.Items.Count > 0)
                     {
                        foreach (object tabEntry in o.Items)
                        {
                           // items may be data objects (ItemsSource); only visual items are walked
                           var item = tabEntry as DependencyObject;
                           Walk(item, done);
                           var tabItem = item as TabItem;
                           if (tabItem != null)
                           {
                              Walk(tabItem.Header as DependencyObject, done);
                              var fe = tabItem.Content as FrameworkElement;
                              if (fe != null)
                              {
                                 // When AutoStyleTabControlText is set and a brush named
                                 // BlackBrush is defined, that brush becomes the inherited text
                                 // foreground of each tab's content element. The content is then
                                 // walked like any other element.
                                 var blackBrush = Application.Current.TryFindResource("BlackBrush") as System.Windows.Media.Brush;

                                 if (blackBrush != null && ConfigBase.ApplicationSettings.AutoStyleTabControlText)
                                 {
                                    System.Windows.Documents.TextElement.SetForeground(fe, blackBrush);
                                 }
                              }
                              Walk(tabItem.Content as DependencyObject, done);
                           }
                        }
                     }
                  }

                  if (child is Image)
                  {
                     var img = child as Image;
                     // Only named images receive icons, because the name serves as the icon key. A
                     // string Tag of "VisualTreeConfigurator.Ignore" keeps the current source.
                     if (img.Name != null && img.Name.Length > 0)
                     {
                        if (img.Tag == null || !(img.Tag is string) || img.Tag.ToString() != "VisualTreeConfigurator.Ignore")
                           CreateAndConfigureImageSource(img);
                     }
                  }

                  if (child is System.Windows.Controls.Primitives.Popup)
                  {               
                     var p = child as System.Windows.Controls.Primitives.Popup;
                     // Popup content lives in a separate visual tree, so the popup's Child is
                     // walked explicitly.
                     Walk(p.Child, done);
                  }

                  if (child is ContentControl)
                  {
                     Walk((child as ContentControl).Content as DependencyObject, done);
                  }

                  if (child is ContentPresenter)
                  {
                     // Content handed to a ContentPresenter is walked directly when it is an
                     // element.
                     Walk((child as ContentPresenter).Content as DependencyObject, done);
                  }
               }
            }
         }
         finally
         {
				if (OnVisualTreeConfiguratorWalk != null)
					OnVisualTreeConfiguratorWalk(v, false);            

				var thisAsFrameworkElement = v as FrameworkElement ;

				if (thisAsFrameworkElement != null)
				{
					try
					{
						// Layout is refreshed so size changes from translated or uppercased text
						// take effect. Exceptions here are reported and swallowed so they cannot
						// escape the finally block.
						thisAsFrameworkElement.UpdateLayout();

						// Only the outermost call also updates the parent and the containing
						// window, since text changes deep in the tree can change their measured
						// size.
						if (firstWalkCall)
						{						
							var fw = thisAsFrameworkElement.Parent as FrameworkElement;
							if (fw != null)
								fw.UpdateLayout();

							var window = System.Windows.Window.GetWindow(thisAsFrameworkElement);
							if (window != null)
								window.UpdateLayout();
						}               
					}
					catch (Exception ex)
					{
                  ErrorReporting.HandleException(ex, true);
					}
				}				
         }
      }

      static void CreateAndConfigureImageSource(Image image)
      {
         // A name like "Save__2" splits into "Save" and "2". Since "2" parses as a whole number,
         // the icon key is "Save", letting several images share one icon while keeping unique
         // names. Names like "Save__x" or "a__b__1" do not have this shape and use the full name
         // as the key.
         if (image.Name.Contains("__"))
         {
            var name = image.Name;
            var sarr = name.Split(new string[] { "__" }, StringSplitOptions.RemoveEmptyEntries);
            if ((sarr.Length == 2))
            {
               long lngVariant = 0;
               if (long.TryParse(sarr[1], out lngVariant))
               {
                  CreateAndConfigureImageSource(image, sarr[0]);
                  return;
               }
            }
         }
         CreateAndConfigureImageSource(image, image.Name);
      }

      public static void CreateAndConfigureImageSource(Image img, string imageSourceKey, bool useGrayScaleEffect)
      {
         // ConfigBase.Icon maps the key to a bitmap. A null result leads to the collapse rules in
         // the else branch.
         System.Windows.Media.Imaging.BitmapSource src = ConfigBase.Icon[imageSourceKey];
         if (src != null)
         {
            img.Source = src;

            // Looks at most four parent levels up for an enclosing button. The gray-scale mask and
            // the fading style are applied only when one is found and the flag asks for it.
            var pb = FindAncestor<System.Windows.Controls.Primitives.ButtonBase>(img, 4);
            if (useGrayScaleEffect && pb != null)
            {
               // The opacity mask is a Gray8 conversion of a clone of the source. The image also
               // gets the shared ImageButtonStyle, whose trigger fades it while the button is
               // disabled.
               System.Windows.Media.Imaging.BitmapSource s = src.Clone();
               System.Windows.Media.Imaging.FormatConvertedBitmap fcb = new System.Windows.Media.Imaging.FormatConvertedBitmap();
               fcb.BeginInit();
               fcb.DestinationFormat = System.Windows.Media.PixelFormats.Gray8;
               fcb.Source = s;
               fcb.EndInit();
               img.OpacityMask = new System.Windows.Media.ImageBrush(fcb);
               img.Style = imageButtonStyle;
            }

            img.SnapsToDevicePixels = true;
         }
         else
         {
            // Collapse rules for an icon with no bitmap. With IconsThatAreMissingAreCollapsed set,
            // any string Tag other than "DontCollapseImageWhenSourceIsMissing" collapses the
            // image; otherwise only the Tag "CollapseImageWhenSourceIsMissing" does. Example:
            // setting on with Tag "x" collapses, setting on with Tag null stays visible, and
            // setting off with Tag "CollapseImageWhenSourceIsMissing" collapses.
            bool isIgnore = (ConfigBase.ApplicationSettings.IconsThatAreMissingAreCollapsed && img.Tag != null && (img.Tag is string) && (string)img.Tag != "DontCollapseImageWhenSourceIsMissing");
            if (isIgnore)
            {
               img.Visibility = Visibility.Collapsed;
            }
            else
               if (img.Tag != null && (img.Tag is string) && (string)img.Tag == "CollapseImageWhenSourceIsMissing")
               {
                  img.Visibility = Visibility.Collapsed;
               }
         }
      }

      /// <summary>
      /// Walks logical parents: the loop tests levels 1 to maxDepth-1 and the final cast covers
      /// level maxDepth. With maxDepth 4, up to four parents are checked, and the result is null
      /// when none of them is a T or the logical chain ends first.
      /// </summary>
      static T FindAncestor<T>(FrameworkElement child, int maxDepth) where T : FrameworkElement
      {
         var parent = child.Parent as FrameworkElement;
         for (int i = 1; parent != null && i < maxDepth; parent = parent.Parent as FrameworkElement, i++)
         {
            if (parent is T) break;
         }
         return parent as T;
      }

      public static void CreateAndConfigureImageSource(Image img, string imageSource)
      {
         // Gray-scale handling follows the GrayOutIconOnDisabledButton application setting.
         CreateAndConfigureImageSource(img, imageSource, ConfigBase.ApplicationSettings.GrayOutIconOnDisabledButton);
      }


      static T CreateObjectFromXamlString<T>(string templateString)
           where T : System.Windows.Threading.DispatcherObject
      {
         // Registers the WPF presentation namespace as the default and the XAML namespace under
         // prefix x, so short strings such as the button style need no xmlns declarations.
         System.Windows.Markup.ParserContext pc = new System.Windows.Markup.ParserContext();
         pc.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
         pc.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");

         return CreateObjectFromXamlString<T>(templateString, pc);
      }

      public static T CreateObjectFromXamlString<T>(string xamlString, System.Windows.Markup.ParserContext pc)
              where T : System.Windows.Threading.DispatcherObject
      {
         var o = default(T);

         try
         {
            // The string is encoded as ASCII, so characters outside ASCII do not reach the parser
            // intact. Any parse error, or a root of another type, is swallowed and gives
            // default(T), which is null for these reference types.
            o = (T)System.Windows.Markup.XamlReader.Load(new System.IO.MemoryStream(System.Text.Encoding.ASCII.GetBytes(xamlString)), pc);
         }
         catch
         {
         }

         return o;
      }


      public static ConverterBooleanToCursorPen ConverterBooleanToCursorPen;
      public static ConverterBooleanToVisibilityHidden ConverterBooleanToVisibilityHidden;
      public static ConvertDateToTwoLineCompactString ConvertDateToTwoLineCompactString;
      public static ConverterRoundFloats ConverterRoundFloats;

      public static FrameworkElement GetParentOfType(FrameworkElement fe, List<Type> allowedTypes, int maxUpIteration)
      {
         // Returns null for a null element, a null type list or an empty one.
         if (fe == null || allowedTypes == null || allowedTypes.Count == 0)
            return null;

         try
         {
            int iterator = 0;
            while (fe != null)
            {
               // Matching is by exact runtime type, so subclasses of an allowed type are not
               // accepted.
               if (allowedTypes.Contains(fe.GetType()))
                  return fe;

               // When the logical parent is null, as for elements created from a template, the
               // climb continues through the templated parent.
               var newOne = fe.Parent as FrameworkElement;

               if (newOne == null)
                  fe = fe.TemplatedParent as FrameworkElement;
               else
                  fe = newOne;

               iterator++;
               // The starting element plus at most maxUpIteration ancestors are tested. With
               // maxUpIteration 2, the element and two ancestors are checked, and the third step
               // returns null. Any exception also yields null.
               if (iterator > maxUpIteration)
                  return null;
            }

            return null;
         }
         catch (Exception)
         {
            return null;
         }
      }

      /// <summary>
      /// removes mouse effects from an element
      /// </summary>
      public static void UnattachMouseEffects(FrameworkElement attachOn)
      {
         if (attachOn == null)
            return;

         try
         {
            lock (m_AttachedImages)
            {
               try
               {
                  // Before removal the target is reset through UpdateAttachedImage with no mouse
                  // state. That shows the disabled image for a disabled element and the normal
                  // image otherwise. Errors are ignored so the unhooking below always proceeds.
                  UpdateAttachedImage(attachOn, null, false);
               }
               catch (Exception)
               {

               }

               // Removing a handler that was never added has no effect, so elements without
               // effects can be passed here too.
               attachOn.MouseDown -= attachOn_MouseDown;
               attachOn.MouseEnter -= attachOn_MouseEnter;
               attachOn.MouseLeave -= attachOn_MouseLeave;
               attachOn.MouseUp -= attachOn_MouseUp;

               attachOn.Unloaded -= attachOn_Unloaded;
               attachOn.IsEnabledChanged -= attachOn_IsEnabledChanged;
               attachOn.PreviewMouseLeftButtonDown -= attachOn_PreviewMouseLeftButtonDown;
               attachOn.PreviewMouseLeftButtonUp -= attachOn_PreviewMouseLeftButtonUp;

               // Removing the entry drops the dictionary's strong reference to the element.
               m_AttachedImages.Remove(attachOn);
            }
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// adds mouse effects to an element
      /// </summary>
      public static void AttachMouseEffects(FrameworkElement attachOn, FrameworkElement targetImage, System.Windows.Media.Imaging.BitmapSource normalImage, System.Windows.Media.Imaging.BitmapSource disabledImage, System.Windows.Media.Imaging.BitmapSource hoverImage, System.Windows.Media.Imaging.BitmapSource pressedImage)
      {
         if (attachOn == null)
            return;

			// Any previous registration is removed first, so calling again replaces the image set.
			// A null normal image therefore only removes the effects.
			UnattachMouseEffects(attachOn);

         // Without a separate target, the element itself shows the images.
         if (targetImage == null)
            targetImage = attachOn;

			if (normalImage == null)
	        return;

         lock (m_AttachedImages)
         {
            // Each handler is removed before being added, so repeated calls do not subscribe it
            // twice.
            attachOn.MouseDown -= attachOn_MouseDown;
            attachOn.MouseEnter -= attachOn_MouseEnter;
            attachOn.MouseLeave -= attachOn_MouseLeave;
            attachOn.MouseUp -= attachOn_MouseUp;

            attachOn.MouseDown += attachOn_MouseDown;
            attachOn.MouseEnter += attachOn_MouseEnter;
            attachOn.MouseLeave += attachOn_MouseLeave;
            attachOn.MouseUp += attachOn_MouseUp;

            attachOn.Unloaded -= attachOn_Unloaded;
            // Unloaded removes the effects automatically, releasing the dictionary entry when the
            // element leaves the tree.
            attachOn.Unloaded += attachOn_Unloaded;


            attachOn.IsEnabledChanged -= attachOn_IsEnabledChanged;
            attachOn.IsEnabledChanged += attachOn_IsEnabledChanged;

            attachOn.PreviewMouseLeftButtonDown -= attachOn_PreviewMouseLeftButtonDown;
            attachOn.PreviewMouseLeftButtonUp -= attachOn_PreviewMouseLeftButtonUp;
            
            attachOn.PreviewMouseLeftButtonDown += attachOn_PreviewMouseLeftButtonDown;
            attachOn.PreviewMouseLeftButtonUp += attachOn_PreviewMouseLeftButtonUp;

            var ai = new AttachedImages();
            ai.normalImage = normalImage;
            ai.disabledImage = disabledImage;
            ai.hoverImage = hoverImage;
            ai.pressedImage = pressedImage;
            // The target is held weakly, so the registration does not keep the displayed element
            // alive, and UpdateAttachedImage stops once it has been collected. The key element, by
            // contrast, is held strongly until unattached.
            ai.targetImageRef = new WeakReference(targetImage);
            m_AttachedImages[attachOn] = ai;
         }
      }

      /// <summary>
      /// Button down and up, in both the preview and bubbling phases, count as the mouse being
      /// inside. The pressed image is then chosen while the left button is held.
      /// </summary>
      static void attachOn_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
         UpdateAttachedImage(sender as FrameworkElement, e, true);
      }

      static void attachOn_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
         UpdateAttachedImage(sender as FrameworkElement, e, true);
      }

      static void attachOn_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         // Enabling or disabling switches between the disabled and normal image, ignoring hover
         // state.
         UpdateAttachedImage(sender as FrameworkElement, null, false);
      }

      static void attachOn_Unloaded(object sender, RoutedEventArgs e)
      {
         UnattachMouseEffects(sender as FrameworkElement);         
      }      

      private static void UpdateAttachedImage(FrameworkElement v, EventArgs e, bool mouseSeemsToBeInsideElement)
      {
         // Chooses the image for element v. Disabled gives disabledImage. Enabled with the mouse
         // inside gives, for button events, pressedImage while the left button is held and
         // normalImage otherwise; other mouse events such as MouseEnter give hoverImage. Mouse
         // outside or no event gives normalImage, and any null choice falls back to normalImage.
         if (v == null)
            return;

         System.Windows.Media.ImageSource selectedImageSource;
             
         try
         {
            lock (m_AttachedImages)
            {
               if (!m_AttachedImages.ContainsKey(v))
                  return;


               var aio = m_AttachedImages[v];
               if (aio.targetImageRef == null)
                  return;
               var ai = aio.targetImageRef.Target as FrameworkElement;
               if (ai == null)
                  return;

               selectedImageSource = null;

               if (!v.IsEnabled)
               {
                  selectedImageSource = aio.disabledImage;
               }
               else
               {
                  if (mouseSeemsToBeInsideElement)
                  {
                     if (e is System.Windows.Input.MouseButtonEventArgs)
                     {
                        if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                           selectedImageSource = aio.pressedImage;
                        else
                           selectedImageSource = aio.normalImage;
                     }
                     else
                     {
                        selectedImageSource = aio.hoverImage;
                     }
                  }
               }


               if (selectedImageSource == null)
                  selectedImageSource = aio.normalImage;

               if (selectedImageSource != null)
               {
                  // An Image target gets the bitmap as Source, any other Control gets it as an
                  // ImageBrush background, and other element types are left unchanged.
                  if (ai is Image)
                  {
                     var img = ai as Image;
                     img.Source = selectedImageSource;
                  }
                  else
                     if (ai is System.Windows.Controls.Control)
                     {
                        var c = ai as System.Windows.Controls.Control;
                        c.Background = new System.Windows.Media.ImageBrush(selectedImageSource);
                     }
               }
            }
         }
         catch (Exception)
         {
            ////dont care
         }
      }


      static void attachOn_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
         UpdateAttachedImage(sender as FrameworkElement, e, true);
      }

      static void attachOn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
      {
         // Leaving the element passes false, so the normal image, or the disabled one, returns.
         UpdateAttachedImage(sender as FrameworkElement, e, false);
      }

      static void attachOn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
      {
         UpdateAttachedImage(sender as FrameworkElement, e, true);
      }

      static void attachOn_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
         UpdateAttachedImage(sender as FrameworkElement, e, true);
      }
      
      [NonSerialized]
      private static object _DoWPFRedrawEventsLockObject = new object();

      [NonSerialized]
      private volatile static int _DoWPFRedrawEventsCount = 0;

      public static bool DoWPFRedrawEventsActive { get { return _DoWPFRedrawEventsCount > 0; } }

      public static void DoWPFRedrawEvents()
      {
         // Processes pending dispatcher work synchronously, but only when called on the
         // application's running UI thread. Calls from other threads return without doing
         // anything.
         if(Application.Current != null)
         { 
            bool tokenTaken = false;
            try
            {
               try
               {
                  if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                     return;
                  if (Application.Current.Dispatcher.Thread.ThreadState != System.Threading.ThreadState.Running)
                     return;
               }
               catch (Exception)
               {
                  return;
               }

               // Monitor locks are reentrant for the owning thread, so a nested call on the UI
               // thread enters at once. The 500 ms timeout only matters if another thread holds
               // the lock. Exit runs only when the lock was actually taken.
               if (tokenTaken = System.Threading.Monitor.TryEnter(_DoWPFRedrawEventsLockObject, 500))
               {
                  try
                  {
                     System.Threading.Interlocked.Increment(ref _DoWPFRedrawEventsCount);
                     try
                     {
                        // Invoking an empty delegate at Render priority from the dispatcher thread
                        // blocks until it runs, so operations queued earlier at Render priority or
                        // above are processed first.
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() => { /* dummy */ }));
                     }
                     catch (Exception)
                     {
                     }
                  }
                  finally
                  {
                     // The counter is decremented in finally, so DoWPFRedrawEventsActive returns
                     // to false even if the invoke throws.
                     System.Threading.Interlocked.Decrement(ref _DoWPFRedrawEventsCount);
                  }
               }
            }
            catch (Exception ex)
            {
               ErrorReporting.HandleException(ex, true);
               return;
            }
            finally
            {
               if (tokenTaken)
                  System.Threading.Monitor.Exit(_DoWPFRedrawEventsLockObject);
            }
         }
      }

      /// <summary>
      /// saves bitmaps and configures as mouse effects
      /// </summary>
      struct AttachedImages
      {
         /// <summary>
         /// Per-element image set read by UpdateAttachedImage. AttachMouseEffects stores an entry
         /// only with a non-null normalImage; the other three images may be null and then fall back
         /// to normalImage.
         /// </summary>
         public WeakReference targetImageRef;
				public System.Windows.Media.Imaging.BitmapSource normalImage;
				public System.Windows.Media.Imaging.BitmapSource disabledImage;
				public System.Windows.Media.Imaging.BitmapSource hoverImage;
				public System.Windows.Media.Imaging.BitmapSource pressedImage;
      }
      /// <summary>
      /// the key is the element the mouse effect is attached to
      /// </summary>
      static Dictionary<FrameworkElement, AttachedImages> m_AttachedImages = new Dictionary<FrameworkElement, AttachedImages>();



      /// <summary>
      /// finds a lgical child of a given parent
      /// </summary>
      public static T FindLogicalChildByType<T>(DependencyObject parent) where T : DependencyObject
      {
         // Depth-first search in logical-tree order that returns the first child assignable to T,
         // so subclasses match. Logical children that are not dependency objects, such as strings,
         // become null and end that branch.
         if (parent == null) return null;

         foreach (object item in System.Windows.LogicalTreeHelper.GetChildren(parent))
         {
            if (typeof(T).IsAssignableFrom(item.GetType()))
               return item as T;
            T cur = FindLogicalChildByType<T>(item as DependencyObject);
            if (cur != null)
               return cur;
         }
         return null;
      }


      /// <summary>
      /// searches visual children of an element
      /// </summary>
      public static T FindVisualChildByName<T>(DependencyObject parent, string name) where T : DependencyObject
      {
         // Searches visual descendants depth-first and returns the first whose Name equals the
         // given name by ordinal comparison. If that element is not a T, the result is null and
         // the search stops there. The parent itself is not tested.
         if (parent == null || name == null) return null;
         for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
         {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            string res = child.GetValue(FrameworkElement.NameProperty) as string;
            if (res != null && (string.Equals(res, name)))
               return child as T;
            T result = FindVisualChildByName<T>(child, name);
            if (result != null)
               return result;
         }
         return null;
      }
      public static System.Collections.ObjectModel.Collection<T> GetLogicalChildren<T>(DependencyObject current) where T : DependencyObject
      {
         // Returns null for a null start; otherwise the collection is empty when nothing matches.
         if (current == null) return null;

         var collection = new System.Collections.ObjectModel.Collection<T>();

         VisualTreeConfigurator.GetLogicalChildren(current, collection);

         return collection;
      }
      private static void GetLogicalChildren<T>(DependencyObject current, System.Collections.ObjectModel.Collection<T> children) where T : DependencyObject
      {
         if (current != null)
         {
            // Only exact type matches are collected, in pre-order, and the start element itself is
            // included when its type is T.
            if (current.GetType() == typeof(T))
            {
               children.Add((T)current);
            }

            foreach (object obj in System.Windows.LogicalTreeHelper.GetChildren(current))
            {
               VisualTreeConfigurator.GetLogicalChildren(obj as DependencyObject, children);
            }
         }
      }

      public static System.Collections.ObjectModel.Collection<T> GetVisualChildren<T>(DependencyObject current) where T : DependencyObject
      {
         if (current == null) return null;

         var collection = new System.Collections.ObjectModel.Collection<T>();

         VisualTreeConfigurator.GetVisualChildren(current, collection);

         return collection;
      }
      private static void GetVisualChildren<T>(DependencyObject current, System.Collections.ObjectModel.Collection<T> children) where T : DependencyObject
      {
         if (current != null)
         {
            // Same exact-type, pre-order rule as the logical version, but following visual
            // children.
            if (current.GetType() == typeof(T))
            {
               children.Add((T)current);
            }
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(current); i++)
            {
               VisualTreeConfigurator.GetVisualChildren(System.Windows.Media.VisualTreeHelper.GetChild(current, i), children);
            }
         }
      }



      public static bool AreMouseCoordinatesAbove(DependencyObject v, System.Windows.Point pointOnScreen)
      {
         // The decision is made at the first FrameworkElement at or above v. It is false when that
         // element is not visible, otherwise true only if the screen point lies within its
         // ActualWidth by ActualHeight box. Visuals that are not FrameworkElements are skipped
         // upward, stopping at a Window or the tree root.
         if (v == null)
            return false;

         try
         {
            while (v != null)
            {
               var fW = v as FrameworkElement;
               if (fW != null)
               {
                  if (!fW.IsVisible) return false;

                  // PointFromScreen throws when the element is not connected to a presentation
                  // source; the catch reports this and returns false.
                  var p = fW.PointFromScreen(pointOnScreen);

                  if (fW.ActualHeight > 0 && fW.ActualHeight > 0)
                  {
                     // Bounds are half-open: with ActualWidth 100, x = 0 is inside and x = 100 is
                     // outside.
                     if (p.X >= 0 && p.Y >= 0 && p.X < fW.ActualWidth && p.Y < fW.ActualHeight)
                     {
                        return true;
                     }
                     return false;
                  }
                  return false;
               }
               var newOne = v is Window ? null : System.Windows.Media.VisualTreeHelper.GetParent(v);
               if (newOne == null)
                  break;
               v = newOne;
            }
            return false;
         }
         catch (Exception ex)
         {
            ErrorReporting.HandleException(ex, true);
            return false;
         }
      }


      /// <summary>
      /// returns if a mouse coodinate is above an element
      /// the function also returns the layers opacity
      /// </summary>
      public static bool AreMouseCoordinatesAboveAndGetLayerOpacity(DependencyObject v, System.Windows.Point pointOnScreen, out double maxOpacity)
      {
         // Unlike AreMouseCoordinatesAbove, this keeps walking ancestors up to the window. The
         // window must exist, be visible and not be minimized.
         maxOpacity = 0;
         if (v == null)
            return false;

         Window w = null;

         bool found = false;
         try
         {
            w = Window.GetWindow(v);
            if (w == null)
               return false;
            if (w.Visibility != Visibility.Visible)
               return false;
            if (w.WindowState == WindowState.Minimized)
               return false;
         }
         catch (Exception)
         {
            return false;
         }
         try
         {
            // An ancestor that is not Visible makes the answer false even after a hit. Before the
            // first hit, a zero-height element or a point outside the element gives false. After
            // the first hit, ancestors that do not contain the point are passed over.
            while (v != null)
            {
               var fW = v as FrameworkElement;
               if (fW != null)
               {
                  /// Is The element visible ?
                  if (fW.Visibility != Visibility.Visible)
                     return false;
                  /// does the visual provide hit test coodinates ?
                  System.Windows.Point p = fW.PointFromScreen(pointOnScreen);

                  if (fW.ActualHeight > 0 && fW.ActualHeight > 0)
                  {
                     if (p.X >= 0 && p.Y >= 0 && p.X < fW.ActualWidth && p.Y < fW.ActualHeight)
                     {
                        found = true;

                        //// lets check the opacity of layer
                        if (w.AllowsTransparency == false)
                        {
                           maxOpacity = 1;
                           return true;
                        }
                        else
                        {
                           if (fW.Opacity > 0)
                           {
                              maxOpacity = Math.Max(maxOpacity, fW.Opacity);
                              if (maxOpacity >= 1)
                                 return true;
                           }
                        }
                     }
                     else
                     {
                        ///visual tree was one element once, but something above were not hittable
                        if (!found)
                           return false;
                     }
                  }
                  else if (!found)
                     return false;
               }
               var newOne = v is Window ? null : System.Windows.Media.VisualTreeHelper.GetParent(v);
               if (newOne == null)
                  break;
               v = newOne;
            }

         }
         catch (Exception ex)
         {
            ErrorReporting.HandleException(ex, true);
            return false;
         }

         // Hits only on elements with opacity 0 leave maxOpacity at 0 and give false.
         if (maxOpacity > 0)
            return true;

         return false;
      }
   }
}

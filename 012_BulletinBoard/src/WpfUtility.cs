/*
 * Static WPF helpers used across the board. They raise or lower an element's Z-index against its
 * siblings and resize a parent to the bounds of a panel's children after forcing layout. They also
 * walk a visual tree lazily, falling back to ContentControl content, and convert GDI+ bitmaps to
 * BitmapSource while freeing the temporary HBITMAP. Smaller helpers read Shift/Ctrl state, test
 * whether a point or the mouse is inside an element, shrink a size while keeping its aspect ratio,
 * and work out an element's effective size before layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

static class WpfUtility
{
    /// <summary>
    /// 指定した UIElement を Canvas ないで、いちばん上に表示します。
    /// </summary>
    public static void SetTop(Canvas canvas, UIElement element)
    {
        // The target rises to one above every sibling whose Z-index is at or above its own, then
        // one more. With the element at 0 and siblings at 0 and 3, z goes 1, then 4, and 5 is set.
        // Each call raises the Z-index by at least one.
        int z = Panel.GetZIndex(element);

        foreach (UIElement i in canvas.Children)
        {
            if (element != i)
            {
                int tmpZ = Panel.GetZIndex(i);
                if (z <= tmpZ)
                {
                    z = tmpZ + 1;
                }
            }
        }
        Panel.SetZIndex(element, z + 1);
    }

    /// <summary>
    /// 指定した UIElement を Grid ないで、いちばん上に表示します。
    /// </summary>
    public static void SetTop(Grid grid, UIElement element)
    {
        int z = Panel.GetZIndex(element);

        foreach (UIElement i in grid.Children)
        {
            if (element != i)
            {
                int tmpZ = Panel.GetZIndex(i);
                if (z <= tmpZ)
                {
                    z = tmpZ + 1;
                }
            }
        }
        Panel.SetZIndex(element, z + 1);
    }

    /// <summary>
    /// Mirrors SetTop downward but without the extra step. With the element at 0 and siblings at 0
    /// and -2, the result is -3. An element already below every sibling keeps its Z-index.
    /// </summary>
    public static void SetBottommost(Grid grid, UIElement element)
    {
        int z = Panel.GetZIndex(element);

        foreach (UIElement i in grid.Children)
        {
            if (element != i)
            {
                int tmpZ = Panel.GetZIndex(i);
                if (tmpZ <= z)
                {
                    z = tmpZ - 1;
                }
            }
        }
        Panel.SetZIndex(element, z);
    }


    static public void Trim(FrameworkElement parent, Panel panel, double availableWidth)
    {
        MyDebug.WriteLine("Trim [{0}]", availableWidth);
        panel.Width = availableWidth;
        // UpdateLayout is forced after the width change so TranslatePoint below sees the new
        // arrangement.
        parent.UpdateLayout();

        // Starts at the extremes so the first child sets the bounds. With no children the parent
        // size comes out as just the margins.
        double left = Double.MaxValue;
        double top = Double.MaxValue;
        if (panel.Children.Count == 0)
        {
            left = 0;
            top = 0;
        }
        // Right and bottom start at 0, so the measured extent never ends before the parent's
        // origin.
        double right = 0;
        double bottom = 0;

        // Every child must be a FrameworkElement, or the foreach cast throws. Each child's box
        // includes its margins and is translated into parent coordinates.
        foreach (FrameworkElement i in panel.Children)
        {
            Thickness thickness = i.Margin;
            Size size = i.GetSafeSize();
            Point topLeft = i.TranslatePoint(new Point(-thickness.Left, -thickness.Top), parent);
            Point bottomRight = i.TranslatePoint(new Point(size.Width + thickness.Right, size.Height + thickness.Bottom), parent);
            if (topLeft.X < left)
            {
                left = topLeft.X;
            }
            if (topLeft.Y < top)
            {
                top = topLeft.Y;
            }
            if (right < bottomRight.X)
            {
                right = bottomRight.X;
            }
            if (bottom< bottomRight.Y)
            {
                bottom = bottomRight.Y;
            }
            MyDebug.WriteLine(" Element [{0}] Size [{1}] BottomRight [{2}] right [{3}] bottom [{4}] top left[{5}]",
                                i, size, bottomRight, right, bottom, topLeft);
        }

        // The parent is sized to the union of the children's boxes plus the panel's own margins.
        // Children spanning x 10 to 110 with panel margins of 5 give a width of 110.
        parent.Width = (right - left) + panel.Margin.Right + panel.Margin.Left;
        parent.Height = (bottom - top) + panel.Margin.Bottom + panel.Margin.Top;
        MyDebug.WriteLine("Trim ({0}, {1})", parent.Width, parent.Height);
    }

    /// <summary>
    /// DependencyObject を親とした子孫の DependencyObjectの IEnumerable を返す。
    /// </summary>
    public static IEnumerable<DependencyObject> Descendants(DependencyObject obj)
    {
        // Depth-first and lazy: each child is yielded before its own descendants, and obj itself
        // is never yielded. With no visual children, for example before a template is applied, a
        // ContentControl's DependencyObject content is walked instead.
        MyDebug.WriteLine("Descendants [{0}] children [{1}]", obj, VisualTreeHelper.GetChildrenCount(obj));
        if(VisualTreeHelper.GetChildrenCount(obj) == 0)
        {
            if (obj is ContentControl)
            {
                ContentControl cc = (ContentControl)obj;
                if(cc.Content is DependencyObject)
                {
                    DependencyObject content = (DependencyObject)cc.Content;
                    MyDebug.WriteLine(" content [{0}]", content);
                    yield return cc.Content as DependencyObject;
                    foreach (var child in Descendants(content))
                    {
                        yield return child;
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                MyDebug.WriteLine(" child [{0}]", child);
                yield return child;
                foreach (var item in Descendants(child))
                {
                    yield return item;
                }
            }
        }
    }

    public static bool IsShiftKeyDown()
    {
        // Reads the current keyboard state and accepts either the left or the right key.
        return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
    }
    public static bool IsCtrlKeyDown()
    {
        return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
    }

    /// <summary>
    /// GetHbitmap creates a GDI object owned by the caller. It is deleted once WPF has made its
    /// BitmapSource, and the using block disposes the GDI+ bitmap.
    /// </summary>
    public static BitmapSource CreateBitmapSoruceFromFile(string path)
    {
        BitmapSource bitmapSource = null;
        using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(path))
        {
            IntPtr bmp = bitmap.GetHbitmap();
            bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(bmp, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            Interop.DeleteObject(bmp);
        }
        return bitmapSource;
    }

    /// <summary>
    /// Same conversion as the file version. The stream is only read here and is not disposed.
    /// </summary>
    public static BitmapSource CreateBitmapSoruceFromStream(System.IO.Stream stream)
    {
        BitmapSource bitmapSource = null;
        using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream))
        {
            IntPtr bmp = bitmap.GetHbitmap();
            bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(bmp, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            Interop.DeleteObject(bmp);
        }
        return bitmapSource;
    }

    public static bool PointOnElement(this FrameworkElement element, Point pt)
    {
        // The point must be in the element's own coordinates. The test is strict, so a point
        // exactly on an edge, such as X == 0, counts as outside.
        if (pt.X > 0 && pt.X < element.ActualWidth && pt.Y > 0 && pt.Y < element.ActualHeight)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Width is fitted first, then height, keeping the aspect ratio and never enlarging. Fitting
    /// 400x300 into 200x200 gives 200x150.
    /// </summary>
    public static Size ShrinkToFit(Size size, Size maxSize)
    {
        double w = size.Width;
        double h = size.Height;
        if(maxSize.Width < w)
        {
            h = h * maxSize.Width / w;
            w = maxSize.Width;
        }
        if(maxSize.Height < h)
        {
            w = w * maxSize.Height / h;
            h = maxSize.Height;
        }
        return new Size(w, h);
    }

    public static bool IsMouseOnElement(this FrameworkElement element, MouseEventArgs e)
    {
        // Uses the same strict bounds as PointOnElement, measured against the mouse position
        // relative to the element.
        Point pt = e.GetPosition(element);
        if(0 < pt.X && 0 < pt.Y && pt.X < element.ActualWidth && pt.Y < element.ActualHeight)
        {
            return true;
        }
        return false;
    }

    public static Size GetSafeSize(this FrameworkElement elm)
    {
        // Starts from the actual size, which is 0 before layout. A positive explicit Width or
        // Height overrides it, then positive minimums raise it. With ActualWidth 0, Width NaN and
        // MinWidth 50, the width is 50.
        Size size = new Size(elm.ActualWidth, elm.ActualHeight);

        if (!Double.IsNaN(elm.Width) && 0 < elm.Width)
        {
            size.Width = elm.Width;
        }
        if (!Double.IsNaN(elm.Height) && 0 < elm.Height)
        {
            size.Height = elm.Height;
        }
        if (Utility.IsPositive(elm.MinWidth))
        {
            size.Width = Math.Max(size.Width, elm.MinWidth);
        }
        if (Utility.IsPositive(elm.MinHeight))
        {
            size.Height = Math.Max(size.Height, elm.MinHeight);
        }
        return size;
    }
}

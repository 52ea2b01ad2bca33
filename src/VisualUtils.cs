/*
 * WPF helper extensions. They cover depth-first searches of the logical and visual trees for a
 * given element type, opening a context menu below its element, and detecting width changes that
 * cross a threshold with a margin. They also check whether an element lies inside a container, and
 * measure text with fixed defaults.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using System.Collections.Generic;

namespace Melbevex
{
  public static class VisualUtils
  {
    // Search for an element of a certain type in the logical parents
    public static T FindLogicalParent<T>(this DependencyObject child) where T : DependencyObject
    {  
        // Get parent item
        var parentObject = LogicalTreeHelper.GetParent(child);
    
        // we’ve reached the end of the tree
        if (parentObject == null) return null;
    
        // check if the parent matches the type we’re looking for
        if (parentObject is T parent) return parent;
        else return FindLogicalParent<T>(parentObject);
    }

    /// <summary>
    /// Depth-first: each match is yielded before its descendants, and the search still descends
    /// into matches, so nested matches are found too. Logical children that are not
    /// DependencyObjects, such as plain strings, are skipped. Nothing is yielded for null, and the
    /// parent itself is never yielded.
    /// </summary>
    public static IEnumerable<T> FindLogicalChildren<T>(this DependencyObject parent) where T : DependencyObject
    {
      if (parent != null)
      {
        foreach (var child in LogicalTreeHelper.GetChildren(parent))
        {
          if (child is DependencyObject element)
          {
            if (element is T typedChild)
            {
              yield return typedChild;
            }

            foreach (T childOfChild in FindLogicalChildren<T>(element)) 
            { 
              yield return childOfChild;
            }
          }
        }
      }
    }

    /// <summary>
    /// Same order and rules over the visual tree.
    /// </summary>
    public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
    {
      if (parent != null)
      {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
          var child = VisualTreeHelper.GetChild(parent, i);

          if (child is T typedChild)
          {
            yield return typedChild;
          }    

          foreach (T childOfChild in FindVisualChildren<T>(child))
          {
            yield return childOfChild;
          }
        }
      }
    }

    /// <summary>
    /// Throws if the element has no ContextMenu. The menu is made at least as wide as the element.
    /// </summary>
    public static void ShowContextMenu(this FrameworkElement parent)
    {
      parent.ContextMenu.PlacementTarget = parent;
      parent.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
      parent.ContextMenu.MinWidth = parent.ActualWidth;
      parent.ContextMenu.IsOpen = true;
    }

    /// <summary>
    /// Uses a band of 10 on each side of the threshold so small changes near it do not toggle. With
    /// threshold 200: 205 to 215 returns true with increase, 205 to 185 returns true without it,
    /// and 195 to 205 returns false. A first layout from width 0 always returns true, with increase
    /// only if the new width is at least 210.
    /// </summary>
    public static bool WidthChangedOverThreshold(this SizeChangedInfo sizeInfo, double threshold, out bool increase)
    {
      increase = false;

      if (sizeInfo.WidthChanged)
      {
        if (sizeInfo.PreviousSize.Width == 0)
        {
          increase = (sizeInfo.NewSize.Width >= threshold + 10);
          return true;
        }
        else if (sizeInfo.PreviousSize.Width < threshold + 10)
        {
          if (sizeInfo.NewSize.Width >= threshold + 10)
          {
            increase = true;
            return true;
          }
        }

        if (sizeInfo.PreviousSize.Width > threshold - 10)
        {
          if (sizeInfo.NewSize.Width <= threshold - 10)
          {
            increase = false;
            return true;
          }
        }
      }

      return false;
    }

    public static bool IsVisibleForUser(FrameworkElement element, FrameworkElement container)
    {
      if (element.IsVisible)
      {
        Rect bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight));
        Rect rect = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
        // One corner inside the container is enough, so a partly shown element counts as visible.
        // The container must be a visual ancestor of the element, or TransformToAncestor throws.
        return rect.Contains(bounds.TopLeft) || rect.Contains(bounds.BottomRight);      
      }

      return false;
    }

    public static FormattedText FormatText(Visual visual, string text, Typeface font, double size)
    {
      return new FormattedText(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, font, size, Brushes.Black, VisualTreeHelper.GetDpi(visual).PixelsPerDip);
    }

    public static FormattedText FormatText(Visual visual, string text, Typeface font)
    {
      return FormatText(visual, text, font, 13);
    }  

    public static FormattedText FormatText(this Visual visual, string text)
    {
      return FormatText(visual, text, new Typeface("Calibri"));
    }  
  }
}

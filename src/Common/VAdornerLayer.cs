using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZalveLix.Controls;

namespace ZalveLix.Common
{
    /// <summary>
    /// Static helpers that add, remove, hide and look up adorners on V.MainWindow.Content or
    /// V.MainWindow.xMainGrid. Lookups match on the adorner's Name and act on the first match, so
    /// each name should be unique per element.
    /// </summary>
    public class VAdornerLayer
    {
        /// <summary>
        /// Add a Adorner to the UIElement
        /// </summary>
        /// <param name="element"></param>
        /// <param name="content"></param>
        public static void AddLayer(UIElement element, Adorner content)
        {
            // GetAdornerLayer returns null when no AdornerDecorator lies above the element, and
            // this call does not check for that, so the element must already sit under one.
            AdornerLayer.GetAdornerLayer(element).Add(content);
        }
        public static void AddMainWindowLayer(Adorner content)
        {
            // Content must be a UIElement; the null-forgiving operator only silences the compiler
            // and does not convert anything.
            AddLayer((V.MainWindow.Content as UIElement)!, content);
        }
        /// <summary>
        /// Add a Adorner to the content
        /// </summary>
        /// <param name="content"></param>
        public static void AddMainContentLayer(Adorner content)
        {
            AddLayer(V.MainWindow.xMainGrid, content);
        }
        /// <summary>
        /// Remove a Adorner from the UIElement
        /// </summary>
        /// <param name="element"></param>
        /// <param name="adorner"></param>
        public static void RemoveLayer(UIElement element, Adorner adorner)
        {
            var layer = AdornerLayer.GetAdornerLayer(element);
            var adorners = layer.GetAdorners(element);
            // Removal is only attempted when the element carries at least one adorner, since
            // GetAdorners returns null for an element with none.
            if (adorners != null && adorners.Length != 0)
                layer.Remove(adorner);
        }
        /// <summary>
        /// Remove a Adorner from the UIElement
        /// </summary>
        /// <param name="element"></param>
        /// <param name="adornerName"></param>
        public static void RemoveLayer(UIElement element, string adornerName)
        {
            var layer = AdornerLayer.GetAdornerLayer(element);

            // Unlike the overload above, a missing adorner layer is tolerated here and the call
            // does nothing.
            if (layer == null)
            {
                return;
            }

            var adorners = layer.GetAdorners(element);
            if (adorners != null && adorners.Length != 0)
            {
                // Only the first adorner with this name is removed; any others with the same name
                // stay.
                var adorner = adorners.FirstOrDefault(x => x.Name == adornerName);
                if (adorner != null)
                    layer.Remove(adorner);
            }
        }
        /// <summary>
        /// 设置指定的Adorner 的显示隐藏
        /// </summary>
        /// <param name="element"></param>
        /// <param name="adornerName"></param>
        /// <param name="visibility"></param>
        public static void VisibilityLayer(UIElement element, string adornerName, Visibility visibility)
        {
            var layer = AdornerLayer.GetAdornerLayer(element);
            var adorners = layer.GetAdorners(element);
            if (adorners != null && adorners.Length != 0)
            {
                var adorner = adorners.FirstOrDefault(x => x.Name == adornerName);
                // Hiding keeps the adorner in the layer, so the Contains methods below still
                // report it.
                if (adorner != null)
                    adorner.Visibility = visibility;
            }
        }
        /// <summary>
        /// remove Adorner from MainWindow
        /// </summary>
        /// <param name="adorner"></param>
        public static void RemoveMainWindowLayer(Adorner adorner)
        {
            RemoveLayer((V.MainWindow.Content as UIElement)!, adorner);
        }
        /// <summary>
        /// remove Adorner from MainWindow
        /// </summary>
        /// <param name="adornerName"></param>
        public static void RemoveMainWindowLayer(string adornerName)
        {
            RemoveLayer((V.MainWindow.Content as UIElement)!, adornerName);
        }
        /// <summary>
        /// remove Adorner from Content
        /// </summary>
        /// <param name="adorner"></param>
        public static void RemoveMainContentLayer(Adorner adorner)
        {
            RemoveLayer(V.MainWindow.xMainGrid, adorner);
        }
        /// <summary>
        /// remove Adorner from Content
        /// </summary>
        /// <param name="adornerName"></param>
        public static void RemoveMainContentLayer(string adornerName)
        {
            RemoveLayer(V.MainWindow.xMainGrid, adornerName);
        }
        /// <summary>
        /// remove all Adorner for Content
        /// </summary>
        public static void RemoveMainContentAllLayer()
        {
            var layer = AdornerLayer.GetAdornerLayer(V.MainWindow.xMainGrid);
            var adorners = layer.GetAdorners(V.MainWindow.xMainGrid);
            if (adorners != null && adorners.Length != 0)
            {
                // Removes every adorner on xMainGrid, last-added first, whatever its name.
                for (var index = adorners.Length - 1; index >= 0; index--)
                    layer.Remove(adorners[index]);
            }
        }
        /// <summary>
        /// 移除主窗口所有的Adorner
        /// </summary>
        public static void RemoveMainWindowAllLayer()
        {
            var ui = (V.MainWindow.Content as UIElement)!;
            var layer = AdornerLayer.GetAdornerLayer(ui);
            if (layer == null)
            {
                return;
            }

            var adorners = layer.GetAdorners(ui);
            if (adorners != null && adorners.Length != 0)
            {
                for (var index = adorners.Length - 1; index >= 0; index--)
                    layer.Remove(adorners[index]);
            }
        }
        /// <summary>
        /// Add a blank Adorner to the Content
        /// </summary>
        /// <param name="adornerName">layer name</param>
        /// <param name="content">content</param>
        /// <param name="backgroundOpacity">Background opacity</param>
        public static void AddMainContentBlankAdorner(string adornerName, UIElement content, double? backgroundOpacity = 0.3)
        {
            // The default opacity is 0.3 here, while the window-level variant below defaults to
            // null; BlankAdorner decides what null means.
            AddLayer(V.MainWindow.xMainGrid, new BlankAdorner(V.MainWindow.xMainGrid, content, backgroundOpacity) { Name = adornerName });
        }
        /// <summary>
        /// Add a blank Adorner to the Content
        /// </summary>
        /// <param name="adornerName">layer name</param>
        /// <param name="content">content</param>
        /// <param name="backgroundOpacity">Background opacity</param>
        public static void AddMainWindowBlankAdorner(string adornerName, UIElement content, double? backgroundOpacity = null)
        {
            var ui = (V.MainWindow.Content as UIElement)!;
            // The adorner is built on and added to the same element, so removal by name must
            // target that element too.
            AddLayer(ui, new BlankAdorner(ui, content, backgroundOpacity) { Name = adornerName });
        }
        /// <summary>
        /// Whether to include the specified Adorner layer in the current layer
        /// </summary>
        /// <param name="adornerName">layer name</param>
        /// <returns></returns>
        public static bool MainContentContainsLayer(string adornerName)
        {
            var layout = V.MainWindow.xMainGrid;
            var layer = AdornerLayer.GetAdornerLayer(layout);
            var adorners = layer.GetAdorners(layout);
            // True if any adorner on the grid has the given name, whether it is visible or hidden.
            return (adorners != null && adorners.Length != 0 && adorners.Count(x => x.Name == adornerName) > 0);
        }
        /// <summary>
        /// Whether to include the specified Adorner layer in the current layer
        /// </summary>
        /// <param name="adornerName">layer name</param>
        /// <returns></returns>
        public static bool MainWindowContainsLayer(string adornerName)
        {
            var ui = (V.MainWindow.Content as UIElement)!;
            var layer = AdornerLayer.GetAdornerLayer(ui);
            var adorners = layer.GetAdorners(ui);
            return (adorners != null && adorners.Length != 0 && adorners.Count(x => x.Name == adornerName) > 0);
        }
        /// <summary>
        /// 设置指定的全窗口模糊背景
        /// </summary>
        /// <param name="adornerName"></param>
        /// <param name="visibility"></param>
        public static void VisibilityMainWindowBlankAdorner(string adornerName, Visibility visibility)
        {
            VisibilityLayer((V.MainWindow.Content as UIElement)!, adornerName, visibility);
        }
    }
}

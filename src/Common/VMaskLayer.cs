/*
 * Keeps a static map from id to mask entry, so a mask shown over an element can later be closed or
 * checked by its id alone. Show first closes any entry with the same id, then records the
 * element's adorner layer and the optional Closed callback and adds a VVisualMaskLayer that holds
 * the content. Close and CloseAll run the callback, remove only that adorner and drop the entries.
 * Contains also prunes masks that it finds hidden.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZalveLix.Controls;

namespace ZalveLix.Common
{
    /// <summary>
    /// 遮罩层实类
    /// </summary>
    public class VMaskLayer
    {
        private static Dictionary<string, VMaskLayer> VMaskLayers;

        static VMaskLayer()
        {
            VMaskLayers = Singleton<Dictionary<string, VMaskLayer>>.Instance;
        }
        public static void Show(string id, UIElement visual, UIElement content, Action<object>? closed = null)
        {
            VMaskLayer vMaskLayer = null;
            //如果打开页面已经存在则1先关闭
            if (VMaskLayers.ContainsKey(id))
            {
                Close(id);
            }

            // Dictionary.Add throws on a duplicate key, which is why an existing id is closed
            // first.
            VMaskLayers.Add(id, vMaskLayer = new VMaskLayer());
            // visual needs an adorner layer above it in the visual tree; otherwise GetAdornerLayer
            // returns null.
            vMaskLayer.Layer = AdornerLayer.GetAdornerLayer(visual);
            vMaskLayer.Closed = closed;

            // Any Page, however deeply derived, is wrapped in a Frame, since a Page can only be
            // hosted by a Window or a Frame.
            if (content is Page)
            {
                content = new Frame() { Content = content };
            }
            vMaskLayer.VisualMaskLayer = new VVisualMaskLayer(visual, content);
            vMaskLayer.Layer.Add(vMaskLayer.VisualMaskLayer);
        }
        public static void Show(string id, UIElement content, Action<object>? closed = null)
        {
            // Covers V.MainWindow.xMainGrid, whereas ShowMainWindow covers the whole window
            // content.
            Show(id, V.MainWindow.xMainGrid, content, closed);
        }
        public static void ShowMainWindow(string id, UIElement content, Action<object>? closed = null)
        {
            // The window content must be a UIElement, or this cast throws.
            Show(id, (UIElement)V.MainWindow.Content, content, closed);
        }
        /// <summary>
        /// 关闭遮罩层
        /// </summary>
        /// <param name="id">视图id</param>
        public static void Close(string id)
        {
            if (!VMaskLayers.ContainsKey(id))
            {
                return;
            }
            var maskLayer = VMaskLayers[id];
            if (maskLayer.VisualMaskLayer == null)
            {
                return;
            }
            // The callback gets this entry as its argument and runs while the mask is still on
            // screen.
            maskLayer.Closed?.Invoke(maskLayer);
            // The layer is looked up again from the mask's UIElementVisual instead of being read
            // from the stored Layer field.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer((UIElement)maskLayer.VisualMaskLayer.UIElementVisual);
            Adorner[] adorners = layer.GetAdorners((UIElement)maskLayer.VisualMaskLayer.UIElementVisual);
            if (adorners != null && adorners.Length != 0)
            {
                foreach (Adorner adorner in adorners)
                {
                    if (adorner == maskLayer.VisualMaskLayer)
                    {
                        layer.Remove(adorner);
                    }
                }
            }
            maskLayer.VisualMaskLayer = null;
            VMaskLayers.Remove(id);
        }
        public static void CloseAll()
        {
            if (VMaskLayers.Count == 0)
            {
                return;
            }
            foreach (var id in VMaskLayers.Keys)
            {
                var maskLayer = VMaskLayers[id];
                if (maskLayer.VisualMaskLayer == null)
                {
                    return;
                }
                maskLayer.Closed?.Invoke(maskLayer);
                AdornerLayer layer = AdornerLayer.GetAdornerLayer((UIElement)maskLayer.VisualMaskLayer.UIElementVisual);
                Adorner[] adorners = layer.GetAdorners((UIElement)maskLayer.VisualMaskLayer.UIElementVisual);
                if (adorners != null && adorners.Length != 0)
                {
                    foreach (Adorner adorner in adorners)
                    {
                        // As in Close, only the mask is removed; other adorners stay.
                        if (adorner == maskLayer.VisualMaskLayer)
                        {
                            layer.Remove(adorner);
                        }
                    }
                }
                maskLayer.VisualMaskLayer = null;
            }
            // Entries are cleared in one step after the loop, because removing keys while
            // enumerating Keys would throw.
            VMaskLayers.Clear();
        }
        /// <summary>
        /// Returns true only when the mask for key is still in its adorner layer and is Visible. A
        /// mask found Hidden or Collapsed is removed from the layer and the map without running
        /// Closed, and false is returned. An id whose mask is no longer in the layer also gives
        /// false but keeps its entry.
        /// </summary>
        public static bool Contains(string key)
        {
            if (VMaskLayers.ContainsKey(key))
            {
                var maskLayer = VMaskLayers[key];
                AdornerLayer layer = AdornerLayer.GetAdornerLayer((UIElement)maskLayer.VisualMaskLayer.UIElementVisual);
                Adorner[] adorners = layer.GetAdorners((UIElement)maskLayer.VisualMaskLayer.UIElementVisual);
                if (adorners != null && adorners.Length != 0)
                {
                    foreach (Adorner adorner in adorners)
                    {
                        if (adorner == maskLayer.VisualMaskLayer)
                        {
                            if (adorner.Visibility == Visibility.Visible)
                            {
                                return true;
                            }
                            else
                            {
                                layer.Remove(adorner);
                                VMaskLayers.Remove(key);
                                return false;
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 关闭事件
        /// </summary>
        public Action<object>? Closed;
        /// <summary>
        /// Set by Show to the adorner layer that the mask was added to.
        /// </summary>
        private AdornerLayer Layer;
        /// <summary>
        /// Non-null from Show until Close or CloseAll clears it; Close does nothing for an entry
        /// whose reference is null.
        /// </summary>
        private VVisualMaskLayer VisualMaskLayer;
    }
}

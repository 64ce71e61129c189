/*
 * Maps each device id to the Image now bound to it: the DeviceId attached property's change
 * callback keeps the map current, and GetImage reads it. Entries are weak references, so the map
 * does not keep a discarded Image alive.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;

namespace ValdeTec.Helpers
{
    /// <summary>
    /// 设备缩略图 Image 的登记：在条目模板的 Image 上设置附加属性
    /// ImageBindingHelper.DeviceId="{Binding DeviceId}"，即可按设备 id 找到正在显示它的 Image
    /// （条目容器复用时随绑定值改登记）
    /// </summary>
    public static class ImageBindingHelper
    {
        private static readonly ConcurrentDictionary<string, WeakReference<Image>> images = new();

        public static readonly DependencyProperty DeviceIdProperty = DependencyProperty.RegisterAttached(
            "DeviceId", typeof(string), typeof(ImageBindingHelper), new PropertyMetadata(null, OnDeviceIdChanged));

        public static string GetDeviceId(DependencyObject obj)
        {
            return (string)obj.GetValue(DeviceIdProperty);
        }

        public static void SetDeviceId(DependencyObject obj, string value)
        {
            obj.SetValue(DeviceIdProperty, value);
        }

        private static void OnDeviceIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Image image)
            {
                return;
            }
            // Removes the old id only while it still points at this Image, so a reused container
            // does not drop an entry that another Image has since taken.
            if (e.OldValue is string oldId && images.TryGetValue(oldId, out var old) && old.TryGetTarget(out var oldImage) && oldImage == image)
            {
                images.TryRemove(oldId, out _);
            }
            // A null or empty id leaves the Image unregistered.
            if (e.NewValue is string newId && !string.IsNullOrEmpty(newId))
            {
                images[newId] = new WeakReference<Image>(image);
            }
        }

        /// <summary>
        /// 正在显示该设备的 Image；没有登记时返回 null
        /// </summary>
        public static Image GetImage(string deviceId)
        {
            // An Image whose DeviceId has changed since it registered counts as unregistered.
            if (deviceId != null && images.TryGetValue(deviceId, out var reference) && reference.TryGetTarget(out var image)
                && GetDeviceId(image) == deviceId)
            {
                return image;
            }
            return null;
        }
    }
}

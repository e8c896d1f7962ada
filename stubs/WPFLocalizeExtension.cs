/*
 * Stand-in for the WPFLocalizeExtension library: the two extensions the program uses, reading
 * strings and bitmaps from the resources of a named assembly for the current UI culture.
 * Keys have the form "Assembly:Dictionary:Key", e.g. "ResourceAssembly:ResTexts:resSearch".
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://wpflocalizeextension.codeplex.com", "WPFLocalizeExtension.Extensions")]
[assembly: XmlnsDefinition("http://schemas.root-project.org/xaml/presentation", "WPFLocalizeExtension.Extensions")]

namespace WPFLocalizeExtension.Extensions
{
    /// <summary>Looks up a string resource. Touches no WPF type, so it runs on any thread.</summary>
    public class LocTextExtension
    {
        private readonly string key;

        public LocTextExtension(string key)
        {
            this.key = key;
        }

        public bool ResolveLocalizedValue(out string value)
        {
            value = LocResource.Get(key) as string;
            return value != null;
        }
    }

    /// <summary>Provides a bitmap resource as a WPF image source.</summary>
    public class LocImageExtension : MarkupExtension
    {
        private readonly string key;

        public LocImageExtension(string key)
        {
            this.key = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            Bitmap bitmap = LocResource.Get(key) as Bitmap;
            if (bitmap == null)
                return null;
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
        }

        public void SetBinding(DependencyObject target, DependencyProperty property)
        {
            target.SetValue(property, ProvideValue(null));
        }
    }

    internal static class LocResource
    {
        /// <summary>The resource named by "Assembly:Dictionary:Key", or null when there is none.</summary>
        internal static object Get(string key)
        {
            string[] parts = (key ?? "").Split(':');
            if (parts.Length != 3)
                return null;
            try
            {
                Assembly assembly = Assembly.Load(parts[0]);
                ResourceManager manager = new ResourceManager(parts[0] + "." + parts[1], assembly);
                return manager.GetObject(parts[2], CultureInfo.CurrentUICulture);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

/*
 * A XAML markup extension that turns a key into a one-way reflection binding on the indexer of
 * Localizer.Instance, so the bound value follows whatever that indexer returns.
 */
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using System;
using Briredex.Updater.HelperCore.Services;

namespace Briredex.Updater.HelperCore.Extensions
{
    public class LocalizeExtension : MarkupExtension
    {
        public LocalizeExtension(string key)
        {
            Key = key;
        }
        
        public string Key { get; set; }
        public string Context { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var key = Key;
            // A non-blank Context is prepended to the key. Context "Menu" with Key "Save" gives
            // the path "[Menu/Save]", and a blank Context gives "[Save]".
            if(String.IsNullOrWhiteSpace(Context) == false)
            {
                key = Context + "/" + Key;
            }

            var indexerExtension = new ReflectionBindingExtension($"[{key}]")
            {
                Mode = BindingMode.OneWay,
                Source = Localizer.Instance
            };

            return indexerExtension.ProvideValue(serviceProvider);
        }
    }
}

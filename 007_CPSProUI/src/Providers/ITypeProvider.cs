/*
 * Combines enumeration and WPF value conversion with lookups between values and localized strings.
 * Each item points back to its provider.
 */
namespace CPSProUI.Providers
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows.Data;

    public interface ITypeProvider : IEnumerable, IValueConverter
    {
        string GetI18n(string value);

        ITypeProviderItem FromI18n(string value);
    }

    public interface ITypeProviderItem
    {
        ITypeProvider Provider { get; }

        string Value { get; }
    }
}

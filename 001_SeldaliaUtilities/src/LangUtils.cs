/*
 * Switches the current thread's formatting culture to Romanian and returns a handle whose disposal
 * restores the earlier culture, so callers wrap culture-sensitive work in a using block. Only
 * CurrentCulture changes, not CurrentUICulture.
 */
namespace Seldalia.Utilities;

using System;
using System.Globalization;
using System.Threading;

public static class LangUtils
{
    private class CultureSwitcher : IDisposable
    {
        private readonly CultureInfo _oldCulture;

        public CultureSwitcher(string culture)
        {
            _oldCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
        }

        public void Dispose() => Thread.CurrentThread.CurrentCulture = _oldCulture;
    }

    public static IDisposable UseRomanianCulture() => new CultureSwitcher("ro-RO");
}

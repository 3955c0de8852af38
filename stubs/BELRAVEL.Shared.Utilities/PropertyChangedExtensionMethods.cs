// Stand-in for the maker's shared utilities library (BELRAVEL.Shared.Utilities), which can't be had.
using System.ComponentModel;

namespace BELRAVEL.Shared.Utilities
{
    public static class PropertyChangedExtensionMethods
    {
        /// <summary>
        /// Raises the handler, when it has one, with the sender that it is given.
        /// </summary>
        public static void Notify(this PropertyChangedEventHandler handler, object sender, string propertyName)
        {
            if (handler != null)
            {
                handler(sender, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

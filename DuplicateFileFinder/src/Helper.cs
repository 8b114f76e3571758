using System;
using System.Windows;
using System.Windows.Threading;

namespace DuplicateFileFinder
{
    public static class Helper
    {
        /// <summary>
        /// Lets a long loop on the UI thread show its progress: the element's dispatcher runs
        /// everything pending down to render priority before the empty call returns.
        /// </summary>
        public static void Refresh(UIElement element)
        {
            element.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
        }
    }
}

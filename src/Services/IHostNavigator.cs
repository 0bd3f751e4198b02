/*
 * Contract for moving a shared page frame to a page type and back.
 */
using ModernWpf.Controls;
using System;

namespace wpfcoretest
{
    public interface IHostNavigator
    {
        Frame AppFrame { get; set; }
        void NavigateTo(Type page);

        void GoBack();
    }
}

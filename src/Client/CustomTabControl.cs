/*
 * Tab control that wraps every item it generates in a new Room instead of the default container.
 */
using System.Windows.Controls;
using System.Windows;
namespace Client
{
    public class CustomTabControl : TabControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new Room(); // custom container, i.e. ContentControl
        }
    }
}

/*
 * Declares opening a virtual keyboard for a given WPF TextBox.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;


namespace LANROTEC.ControlLibrary.UI.OSK
{
    public interface IVirtualKeyboard
    {
        void Open(TextBox textbox);
    }
}

// Stand-in for FocusVMLib's MoveFocusEventArgs: names the view-model property whose
// control should receive the focus.
using System;

namespace FocusVMLib
{
    public class MoveFocusEventArgs : EventArgs
    {
        public MoveFocusEventArgs(string focusedProperty)
        {
            FocusedProperty = focusedProperty;
        }

        public string FocusedProperty { get; private set; }
    }
}

using System.Windows.Forms;

using System.Drawing;
using System;

namespace evranex.com.magic.WindowFormAndBrowser
{
    /// <summary>
    /// Contains the default attributes for all dialog boxes
    /// </summary>   
    public abstract class BaseDialog : Form
    {
        public abstract void Open(String strURL);

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseDialog"/> class.
        /// </summary>
        public BaseDialog()
        {
            // Every derived dialog cannot be minimized and cannot be resized below 900 by 675
            // pixels.
            MinimizeBox = false;
            this.MinimumSize = new Size(900, 675); 
        }
    }
}

/*
 * Code-behind for the TeacherAndSAView user control, whose constructor only loads its XAML-defined
 * content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using evranex.com.magic.config;
using evranex.com.magic.vm;
using evranex.com.magic.enums;
using evranex.com.utils;
using evranex.Properties;
namespace evranex.com.magic.view
{
    public partial class TeacherAndSAView : UserControl
    {
        public TeacherAndSAView()
        {
            InitializeComponent();

            
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using evranex.com.magic.config;
using evranex.domain.vo;
using evranex.com.magic.vm;
using evranex.com.magic.enums;
using evranex.com.magic.event_args;
using evranex.com.utils;
using evranex.Properties;
using evranex.localdb;
using evranex.core.intf;
using evranex.com.magic.protocol;
namespace evranex.com.magic.view
{
    public partial class TeacherAndSAView : UserControl
    {
        /// <summary>
        /// This view has no code-behind logic; its XAML is an empty grid.
        /// </summary>
        public TeacherAndSAView()
        {
            InitializeComponent();

            
        }
    }
}

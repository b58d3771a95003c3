using evranex.com.magic.config;
using evranex.Properties;
using evranex.com.utils;
using evranex.com.magic.model;
using evranex.com.magic.vo;
using System.Windows.Threading;
using System.Windows;
using evranex.com.magic.vm.assignments;
using evranex.com.magic.vm.Analytics;

namespace evranex.com.magic.vm
{
    public partial class ProductResourcesManager
    {
    }
}
